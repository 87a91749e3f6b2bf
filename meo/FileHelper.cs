/*
 * Static helpers behind the program's file commands: they ask the user for paths through the
 * standard open and save dialogs, keep the recent-files list and the autosave flag as values under
 * one registry key of the current user, and move content between the document model and exchange
 * files, cost-estimate lists, workbook imports and the upload path. Export, cost-list export and
 * upload all pass CanExport first, which shows a warning and stops them when the model is
 * incomplete. A cancelled dialog gives null, and the command then ends quietly without changing
 * anything. Read errors from the helper classes are not caught here, except in the workbook
 * import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using log4net;
using Microsoft.Win32;
using meo.Forms;

namespace meo
{
    /// <summary>
    /// Файловые команды АРМ: выбор файлов, недавние файлы, экспорт и импорт
    /// (.mee, .mec, Excel) и загрузка в КриптоВеб.
    /// Недавние файлы и признак автосохранения хранятся в реестре под Base.RegistryKeyName.
    /// В пространстве имён meo: его вызывают и Content, и формы.
    /// </summary>
    public class FileHelper
    {
        /// <summary>
        /// Shared by all the static methods; it records checksum failures and workbook read errors.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(FileHelper));

        /// <summary>
        /// These are value names under Base.RegistryKeyName. The recent list is written as a string
        /// array, so the registry stores it as a multi-string value.
        /// </summary>
        const string RecentFilesValueName = "recent_files";
        const string SaveAutomaticallyValueName = "save_automatically";
        /// <summary>
        /// Only this many paths are written back; the in-memory list that the caller passes in is
        /// not trimmed.
        /// </summary>
        const int MaxRecentFiles = 10;

        /// <summary>
        /// Filter strings for the file dialogs, in the "description|pattern" form the dialogs
        /// expect; the workbook filter lists two patterns separated by a semicolon.
        /// </summary>
        const string MeoFilter = "Файлы АРМ Медосмотр (*.meo)|*.meo";
        const string MeeFilter = "Файлы обмена (*.mee)|*.mee";
        const string MecFilter = "Файлы для оценки стоимости (*.mec)|*.mec";
        const string ExcelFilter = "Книги Excel (*.xls;*.xlsx)|*.xls;*.xlsx";

        #region REGISTRY

        /// <summary>
        /// Пока признак не записан, автосохранение включено (как пункт меню в дизайнере).
        /// </summary>
        public static bool SaveAutomatically
        {
            // Any stored value other than "0", including no value at all, reads as on; the setter
            // always writes "1" or "0" as text.
            get { return "0" != Convert.ToString(ReadValue(SaveAutomaticallyValueName)); }
            set { WriteValue(SaveAutomaticallyValueName, value ? "1" : "0"); }
        }

        /// <summary>
        /// Недавние файлы, последний открытый первым.
        /// </summary>
        public static List<string> LoadRecent()
        {
            // A missing value, or one of another type, fails the cast to string[] and gives an
            // empty list.
            string[] files = ReadValue(RecentFilesValueName) as string[];
            return files != null ? files.ToList() : new List<string>();
        }

        /// <summary>
        /// Moves filename to the front of the caller's list, first dropping entries that differ
        /// from it only in letter case, then saves the first MaxRecentFiles. Example: [a.meo,
        /// B.meo, c.meo] plus b.meo gives [b.meo, a.meo, c.meo]. The caller's list is changed in
        /// place and keeps every entry.
        /// </summary>
        public static void AddAndSaveRecent(List<string> recent, string filename)
        {
            recent.RemoveAll(f => string.Equals(f, filename, StringComparison.OrdinalIgnoreCase));
            recent.Insert(0, filename);
            WriteValue(RecentFilesValueName, recent.Take(MaxRecentFiles).ToArray());
        }

        static object ReadValue(string name)
        {
            // CreateSubKey opens the key, or creates it when it is missing, so a first read on a
            // new profile returns null instead of failing; the key is closed after each access.
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(Base.RegistryKeyName))
            {
                return rk.GetValue(name);
            }
        }

        static void WriteValue(string name, object value)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(Base.RegistryKeyName))
            {
                rk.SetValue(name, value);
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the submenu from scratch with one item per path. The full path is the item's
        /// text and on_click its handler, and the menu is disabled when the list is empty.
        /// </summary>
        public static void PrepareRecentFilesMenu(List<string> recent, ToolStripMenuItem menu, EventHandler on_click)
        {
            menu.DropDownItems.Clear();
            foreach (string file in recent)
            {
                menu.DropDownItems.Add(new ToolStripMenuItem(file, null, on_click));
            }
            menu.Enabled = recent.Count > 0;
        }

        #region DIALOGS

        /// <summary>
        /// Asks a Yes/No/Cancel question. A null or empty filename means the content has never been
        /// saved, so the text asks about a new file.
        /// </summary>
        public static DialogResult ShowSaveProposal(IWin32Window owner, string filename)
        {
            string text = string.IsNullOrEmpty(filename)
                ? "Сохранить изменения в новом файле?"
                : string.Format("Сохранить изменения в файле \"{0}\"?", filename);
            return MessageBox.Show(owner, text, Application.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }

        public static string ChooseMeoFileToOpen(IWin32Window owner)
        {
            return ChooseFileToOpen(owner, MeoFilter);
        }

        public static string ChooseMeoFileToSave(IWin32Window owner, string default_filename)
        {
            return ChooseFileToSave(owner, MeoFilter, default_filename);
        }

        /// <summary>
        /// Имя файла (без папки) для сохранения: имя текущего файла или имя, предложенное страницей.
        /// </summary>
        public static string BuildFileName(IModel content)
        {
            // Example: a current file C:\work\plant.meo gives plant.meo. With no current file, a
            // page name A:B gives A_B.meo, because ':' is among the invalid file-name characters
            // on Windows.
            if (!string.IsNullOrEmpty(content.CurrentFileName))
                return Path.GetFileName(content.CurrentFileName);
            // The page may offer no name; the fixed fallback keeps the save dialog from starting
            // with a bare extension.
            string name = content.getDefaultFileName();
            if (string.IsNullOrEmpty(name))
                name = "meo";
            // Символы, недопустимые в имени файла, заменяются подчёркиванием.
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name + ".meo";
        }

        /// <summary>
        /// Вернёт имя выбранного файла или null при отмене.
        /// </summary>
        static string ChooseFileToOpen(IWin32Window owner, string filter)
        {
            using (System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog())
            {
                dlg.Filter = filter;
                // Only OK gives a path; Cancel or closing the dialog gives null, which the
                // commands here treat as nothing to do.
                return DialogResult.OK == dlg.ShowDialog(owner) ? dlg.FileName : null;
            }
        }

        static string ChooseFileToSave(IWin32Window owner, string filter, string default_filename)
        {
            using (System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog())
            {
                dlg.Filter = filter;
                dlg.FileName = default_filename;
                // The dialog itself asks before replacing an existing file, so the callers write
                // without any further check.
                dlg.OverwritePrompt = true;
                return DialogResult.OK == dlg.ShowDialog(owner) ? dlg.FileName : null;
            }
        }

        #endregion

        #region EXPORT / IMPORT

        /// <summary>
        /// Файл обмена .mee: содержимое и его контрольная сумма.
        /// </summary>
        public static void ExportToMee(IWin32Window owner, IModel content)
        {
            // Validation runs before the dialog, so the user is never asked for a path for content
            // that cannot be exported.
            if (!CanExport(owner, content))
                return;
            // The suggested name is the .meo name with its extension swapped; for example,
            // plant.meo becomes plant.mee.
            string filename = ChooseFileToSave(owner, MeeFilter, Path.ChangeExtension(BuildFileName(content), ".mee"));
            if (string.IsNullOrEmpty(filename))
                return;
            // The tag "mee" is passed to the model here and again on import, so both directions
            // use the same form of the content.
            MeoDataHelper.WriteMee(content.getContentText("mee"), filename);
            MessageBox.Show(owner, string.Format("Файл обмена сохранён:\r\n\"{0}\"", filename), Application.ProductName);
        }

        public static void ImportFromMee(IWin32Window owner, IModel content)
        {
            // Cancel ends here. The three-argument overload also serves callers that already have
            // a path.
            string filename = ChooseFileToOpen(owner, MeeFilter);
            if (!string.IsNullOrEmpty(filename))
                ImportFromMee(owner, content, filename);
        }

        /// <summary>
        /// Содержимое файла с неверной контрольной суммой (файл изменён вне АРМ) не загружается.
        /// </summary>
        public static void ImportFromMee(IWin32Window owner, IModel content, string filename)
        {
            // Starts false, so a read that never sets the flag counts as a failed check; the
            // content is applied only when the flag comes back true.
            bool checksum_ok = false;
            string meo_content = MeoDataHelper.ReadMee(filename, ref checksum_ok);
            if (!checksum_ok)
            {
                log.ErrorFormat("wrong checksum of \"{0}\"", filename);
                MessageBox.Show(owner, string.Format("Файл \"{0}\" повреждён или изменён: контрольная сумма не совпадает.\r\nФайл не загружен.", filename),
                    Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Reached only with a matching checksum; the "mee" tag tells the model which kind of
            // import this is.
            content.setContentText(meo_content, "mee");
        }

        /// <summary>
        /// Список контингента .mec для оценки стоимости осмотра.
        /// </summary>
        public static void ExportToMec(IWin32Window owner, IModel content)
        {
            if (!CanExport(owner, content))
                return;
            string filename = ChooseFileToSave(owner, MecFilter, Path.ChangeExtension(BuildFileName(content), ".mec"));
            if (string.IsNullOrEmpty(filename))
                return;
            // The list is built from the model's "meo" content through the upload portion, the
            // same conversion that Upload uses.
            UploadPortion portion = MeoDataHelper.GetToUpload(content.getContentText("meo"));
            СписокКонтингента mec = new СписокКонтингента();
            mec.LoadFrom(portion);
            MecDataHelper.WriteMec(mec, filename);
            MessageBox.Show(owner, string.Format("Список контингента сохранён:\r\n\"{0}\"", filename), Application.ProductName);
        }

        public static void ImportFromMec(IWin32Window owner, IModel content)
        {
            string filename = ChooseFileToOpen(owner, MecFilter);
            if (!string.IsNullOrEmpty(filename))
                ImportFromMec(owner, content, filename);
        }

        /// <summary>
        /// Организация и сотрудники списка становятся новым содержимым (data meo-файла).
        /// </summary>
        public static void ImportFromMec(IWin32Window owner, IModel content, string filename)
        {
            // Exceptions from reading the file are not caught here; they reach the caller.
            СписокКонтингента mec = MecDataHelper.ReadMec(filename);
            // InsertMec fills this empty dictionary. It is then serialized to JSON and handed to
            // the model with the tag "mec".
            var meo_ojson = new Dictionary<string, object>();
            MeoDataHelper.InsertMec(mec, meo_ojson);
            content.setContentText(JsonHelper.CreateSerializer().Serialize(meo_ojson), "mec");
        }

        /// <summary>
        /// Cancel ends here; otherwise the chosen path goes to the overload that reads the
        /// workbook.
        /// </summary>
        public static void ImportFromExcel(IWin32Window owner, HtmlDocument doc, IModel content)
        {
            string filename = ChooseFileToOpen(owner, ExcelFilter);
            if (!string.IsNullOrEmpty(filename))
                ImportFromExcel(owner, doc, filename);
        }

        /// <summary>
        /// Строки карт (первая строка ["order29"] для формы 29н), организация (ячейки C2:C4 листа
        /// карт) и сводка СВОДКА_ВСЕГО (null, если её нет) из книги Excel передаются странице.
        /// </summary>
        public static void ImportFromExcel(IWin32Window owner, HtmlDocument doc, string filename)
        {
            // While the workbook and its two tables are read, only MeoException is caught: it ends
            // the import and its message is shown. Any other exception reaches the caller.
            var excel = new ExcelHelper();
            string[][] rows, summary;
            try
            {
                excel.ReadFromFile(filename);
                rows = excel.GetCardsTableValues();
                summary = excel.GetSummaryTableValues();
            }
            catch (MeoException e)
            {
                log.Error("can not read excel file", e);
                MessageBox.Show(owner, e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Stays null when the organization cells cannot be read. It is then serialized as JSON
            // null, so the page still gets the cards.
            Organization_fields organization = null;
            try
            {
                organization = excel.GetOgranizationValues();
            }
            catch (Exception e)
            {
                // нет строк или ячеек C2:C4, или в них не текст: карты загружаются без организации
                log.Error("can not read the organization from excel file", e);
            }
            // The page script receives three separate JSON strings in the order cards,
            // organization, summary; a missing summary is passed as null.
            var serializer = JsonHelper.CreateSerializer();
            doc.InvokeScript("cpw_meo_arm_ImportCardsFromExcel",
                new object[] { serializer.Serialize(rows), serializer.Serialize(organization), serializer.Serialize(summary) });
        }

        #endregion

        /// <summary>
        /// Загрузка содержимого в КриптоВеб через выбор заказчика и осмотра.
        /// </summary>
        public static void Upload(IWin32Window owner, IModel content)
        {
            // Progress.Start opens or reuses the single progress window before
            // SelectCustomer.Upload is called, so the card count is its first line.
            if (!CanExport(owner, content))
                return;
            UploadPortion portion = MeoDataHelper.GetToUpload(content.getContentText("meo"));
            Progress.Start(owner, "Загрузка в КриптоВеб", string.Format("Карт к загрузке: {0}", portion.records.Count));
            SelectCustomer.Upload(owner, portion);
        }

        /// <summary>
        /// Выгружать можно заполненную организацию и хотя бы одну карту, все карты заполнены верно.
        /// </summary>
        static bool CanExport(IWin32Window owner, IModel content)
        {
            // Checks run in order and only the first failure is reported: the organization, then
            // at least one card, then the invalid cards. Example: a valid organization with 5
            // cards, 2 of them invalid, gives the message with 2. invalid_count is assigned only
            // when the first two checks pass.
            string problem = null;
            int invalid_count;
            if (!content.isOgranizationValid())
                problem = "Не заполнены или неверно заполнены сведения об организации.";
            else if (0 == content.getRecordsCount())
                problem = "Нет ни одной карты сотрудника.";
            else if (0 != (invalid_count = content.getInvalidRecordsCount()))
                problem = string.Format("Неверно заполненных карт: {0}. Исправьте их.", invalid_count);
            if (problem == null)
                return true;
            MessageBox.Show(owner, problem, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
    }
}
