/*
 * Finds a table in an NPOI workbook through a defined name and returns its rows as string arrays.
 * FindNames must run first: it turns the name into a sheet and into the cell below the range's
 * first cell, and stores these in public fields that GetValues then reads. GetValues walks each
 * row from that start to the sheet's last row and turns cells into text. It also recases the cells
 * whose offset from the start column falls inside the configured min/max window. A missing name,
 * range, sheet or row raises MeoException with a Russian message.
 */
using log4net;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace meo
{
    public class ExcelTableExporter
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ExcelTableExporter));

        /// <summary>
        /// Stays null until FindNames runs; GetValues returns null in that case instead of reading
        /// anything.
        /// </summary>
        public string sheetName;
        public int startColumnIndex;
        public int startRowIndex;

        public string name_to_find;
        /// <summary>
        /// Inclusive bounds on column offsets from startColumnIndex whose cells get name recasing;
        /// for example, min 0 and max 2 recase the first three extracted columns.
        /// </summary>
        public int min_name_pos_diff, max_name_pos_diff;
            
        public void SetParams(string n, int min, int max)
        {
            name_to_find = n;
            min_name_pos_diff = min;
            max_name_pos_diff = max;
        }

        public ExcelTableExporter(string n, int min, int max)
        {
            SetParams(n, min, max);
        }

        public void FindNames(IWorkbook workbook)
        {
            IName name = workbook.GetName(name_to_find);

            if (name == null)
            {
                throw new MeoException(String.Format("Именованного диапазона не существует {0}.", name_to_find));
            }

            sheetName = name.SheetName;

            ICell cell = getFirstCellByNamedRange(workbook, name);
            // The +1 starts data on the row beneath the named cell, so the named cell's own row is
            // never extracted.
            startRowIndex = cell.RowIndex+1;
            startColumnIndex = cell.ColumnIndex;
        }

        /// <summary>
        /// Uses only the first cell of the area the name refers to, so a multi-cell range is
        /// reduced to its top-left corner.
        /// </summary>
        private ICell getFirstCellByNamedRange(IWorkbook workbook, IName name)
        {
            if (name.IsDeleted)
            {
                log.Warn("There is no range `" + name.NameName + "`");
                throw new MeoException(String.Format("Не найден диапазон {0}.", name.NameName));
            }
            NPOI.SS.Util.CellReference[] cells = new NPOI.SS.Util.AreaReference(name.RefersToFormula).GetAllReferencedCells();
            if (cells == null || cells.Length == 0)
            {
                log.Warn("There is no cells under name `" + name.NameName + "`");
                throw new MeoException(String.Format("Диапазон {0} не содержит ячеек.", name.NameName));
            }
            NPOI.SS.Util.CellReference cellRef = cells[0];

            ISheet sheet = workbook.GetSheet(cellRef.SheetName);
            if (sheet == null)
            {
                log.Warn("There is no sheet under name `" + name.NameName + "`");
                throw new MeoException("Не найден лист со списком карт");
            }

            IRow row = sheet.GetRow(cellRef.Row);

            if (row == null)
            {
                log.Warn("There is no rows under name `" + name.NameName + "`");
                throw new MeoException(String.Format("Пустой диапазон {0}.", name.NameName));
            }
            
            // CREATE_NULL_AS_BLANK gives a blank cell instead of null, so FindNames can always
            // read RowIndex and ColumnIndex.
            return row.GetCell(cellRef.Col, MissingCellPolicy.CREATE_NULL_AS_BLANK);
        }

        public string[][] GetValues(IWorkbook workbook, string[] first_row = null)
        {
            // No FindNames call yet means no sheet to read, which is reported as null rather than
            // an exception.
            if (sheetName == null)
            {
                return null;
            }

            ISheet sheet = workbook.GetSheet(sheetName);

            if (sheet == null)
            {
                throw new MeoException("Неверный формат файла, не найден лист с контингентом");
            }

            List<string[]> records = new List<string[]>();

            // An optional caller-supplied row is put ahead of the extracted rows unchanged and is
            // not recased.
            if (first_row != null)
            {
                records.Add(first_row);
            }

            // LastRowNum is the zero-based index of the last row, hence the inclusive bound.
            for (int i = startRowIndex; i <= sheet.LastRowNum; ++i)
            {
                IRow row = sheet.GetRow(i);
                // Missing rows and rows that end before the start column are skipped entirely, so
                // the result has no entry for them and its rows can differ in length.
                if (row == null || row.LastCellNum <= startColumnIndex)
                {
                    continue;
                }

                // LastCellNum is one past the last cell index; with start column 2 and LastCellNum
                // 7, the array holds 5 values, for columns 2 to 6.
                string[] rowValues = new string[row.LastCellNum - startColumnIndex];
                records.Add(rowValues);

                for (int valueIndex = 0, cellIndex = startColumnIndex; cellIndex < row.LastCellNum; ++cellIndex, ++valueIndex)
                {
                    ICell cell = row.GetCell(cellIndex);

                    rowValues[valueIndex] = extractStringValue(cell);

                    // This offset always equals valueIndex, since both advance together from the
                    // start column.
                    int nameIndex = cellIndex - startColumnIndex;
                    if (min_name_pos_diff <= nameIndex && nameIndex <= max_name_pos_diff)
                    {
                        rowValues[valueIndex] = NormalizeName(rowValues[valueIndex]);
                    }
                }
            }

            return records.ToArray();
        }

        /// <summary>
        /// Date-formatted numeric cells become dd.MM.yyyy, other numbers use Convert.ToString under
        /// the current culture, and text is returned as is; null cells and every other cell type,
        /// such as formulas or booleans, give an empty string.
        /// </summary>
        private static String extractStringValue(ICell cell)
        {
            if (cell != null)
            {
                switch (cell.CellType)
            {
                case CellType.Numeric:
                    if (NPOI.SS.UserModel.DateUtil.IsCellDateFormatted(cell))
                    {
                        return NPOI.SS.UserModel.DateUtil.GetJavaDate(cell.NumericCellValue).ToString("dd.MM.yyyy");
                    }
                    else
                    {
                        return Convert.ToString(cell.NumericCellValue);
                    }

                case CellType.String:
                        return cell.StringCellValue;
                default:
                    break;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Splits on the separator and uppercases the first letter of each part, keeping empty
        /// parts so repeated separators survive; parts equal to a listed suffix stay as they are,
        /// so "мамед оглы" becomes "Мамед оглы".
        /// </summary>
        private static String NormalizeNameParts(String name, char separator)
        {
            StringBuilder sb = new StringBuilder();
            List<String> MaleSuffixes = new List<string>() { "оглы", "улы", "уулу" };
            List<String> FemaleSuffixes = new List<string>() { "кызы", "гызы" };
            string[] words = name.Split(new char[] { separator });
            for (int i = 0; i < words.Length; ++i)
            {
                if (i != 0)
                {
                    sb.Append(separator);
                }
                String word = words[i];

                string formatted = (0 == word.Length || 
                                    (1 < word.Length && (MaleSuffixes.Contains(word) || FemaleSuffixes.Contains(word)))) 
                    ? word 
                    : word.Substring(0, 1).ToUpper() + word.Substring(1);
                
                sb.Append(formatted);
            }
            return sb.ToString();
        }

        private static String NormalizeName(String name)
        {
            // The input is lowercased first, so the suffix checks match, then capitalised after
            // spaces and after hyphens; "ИВАНОВА-ПЕТРОВА анна" becomes "Иванова-Петрова Анна".
            return NormalizeNameParts(NormalizeNameParts(name.ToLower(), ' '), '-');
        }
    }
}
