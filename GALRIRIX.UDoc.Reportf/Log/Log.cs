using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GALRIRIX.UDoc.Reportf.Log
{
    /// <summary>
    /// Форма Лога: вставленные параметры (имя и значение)
    /// </summary>
    public class Log : Form
    {
        private static Log _instance = null;

        /// <summary>
        /// Текущая форма Лога; после Dispose создается новая
        /// </summary>
        public static Log Instance
        {
            get
            {
                if (_instance == null || _instance.IsDisposed) _instance = new Log();
                return _instance;
            }
        }

        private ListView listView = new ListView();

        /// <summary>
        /// Родительская форма (владелец окна Лога)
        /// </summary>
        public Form LogParentForm { get; set; }

        public Log()
        {
            Text = "Лог вставки параметров";
            Width = 500;
            Height = 400;
            ShowInTaskbar = false;

            listView.Dock = DockStyle.Fill;
            listView.View = View.Details;
            listView.FullRowSelect = true;
            listView.Columns.Add("Параметр", 220);
            listView.Columns.Add("Значение", 250);
            Controls.Add(listView);
        }

        /// <summary>
        /// Загрузить список вставок и показать форму
        /// </summary>
        /// <param name="list">Пары (имя, значение)</param>
        public void DataLoadAndRunForm(List<KeyValuePair<KeyValuePair<string, string>, bool>> list)
        {
            listView.Items.Clear();
            if (list != null)
            {
                foreach (var item in list)
                {
                    listView.Items.Add(new ListViewItem(new string[] { item.Key.Key, item.Key.Value ?? string.Empty }));
                }
            }

            if (Visible) return;
            if (LogParentForm != null) Show(LogParentForm);
            else Show();
        }
    }
}
