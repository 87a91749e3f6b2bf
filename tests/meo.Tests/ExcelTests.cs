/*
 * Tests ExcelReadHelper.ReadFromFile against small workbooks built with NPOI in a temporary folder
 * that belongs to one test instance and is removed by Dispose. CreateWorkbook writes a header
 * cell, puts data rows below it and gives dates a day-month-year format. It defines each requested
 * name to point at name_cell, and which names exist decides how the reader interprets the sheet.
 * Each test then checks the returned string rows, or the exception raised for a workbook without a
 * known name.
 */
using System;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace meo.Tests
{
    /// <summary>
    /// Card tables read from a workbook by its named ranges (ExcelHelper through ExcelReadHelper).
    /// </summary>
    public class ExcelTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test writes into its own
        /// folder and no files are shared between tests.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "meo-excel-" + Guid.NewGuid().ToString("N"));

        public ExcelTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A test may move this cell before calling CreateWorkbook, since every defined name refers
        /// to it and the reader locates the table from it.
        /// </summary>
        private string name_cell = "$A$1";

        /// <summary>
        /// A sheet "Список" with a header row 1 (the named cell name_cell) and the given rows below it.
        /// </summary>
        private string CreateWorkbook(string[] names, params object[][] rows)
        {
            var workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Список");
            sheet.CreateRow(0).CreateCell(0).SetCellValue("Заголовок");
            ICellStyle date_style = workbook.CreateCellStyle();
            date_style.DataFormat = workbook.CreateDataFormat().GetFormat("dd.mm.yyyy");
            for (int r = 0; r < rows.Length; r++)
            {
                IRow row = sheet.CreateRow(r + 1);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    ICell cell = row.CreateCell(c);
                    object value = rows[r][c];
                    // DateTime values get the date style so they are stored as numbers but shown
                    // as dates; doubles stay numeric, and any other value is cast to string.
                    if (value is DateTime)
                    {
                        cell.SetCellValue((DateTime)value);
                        cell.CellStyle = date_style;
                    }
                    else if (value is double)
                        cell.SetCellValue((double)value);
                    else
                        cell.SetCellValue((string)value);
                }
            }
            foreach (string name in names)
            {
                IName n = workbook.CreateName();
                n.NameName = name;
                // Every requested name refers to this same single cell on the sheet.
                n.RefersToFormula = "'Список'!" + name_cell;
            }
            string file = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".xlsx");
            using (var fs = new FileStream(file, FileMode.Create))
            {
                workbook.Write(fs);
            }
            return file;
        }

        [Fact]
        public void Order29n_FirstRowMarksLayout_NamesNormalised_DatesAsText()
        {
            string file = CreateWorkbook(new[] { "ФАКТОРЫ_И_РАБОТЫ", "Фамилия" },
                new object[] { "ИВАНОВ-ПЕТРОВ", "мария", "ахмед кызы", new DateTime(1980, 3, 5), 24.0 });

            string[][] rows = ExcelReadHelper.ReadFromFile(file);

            // The first row returned is a one-item layout marker. The data row follows with names
            // in title case, the date as dd.MM.yyyy text and 24.0 as 24.
            Assert.Equal(new[] { "order29" }, rows[0]);
            Assert.Equal(new[] { "Иванов-Петров", "Мария", "Ахмед кызы", "05.03.1980", "24" }, rows[1]);
            Assert.Equal(2, rows.Length);
        }

        [Fact]
        public void SnilsLayout_SnilsKeptNamesNormalised_NoteLeftOfTableSkipped()
        {
            // With the header in column C, the two blank leading cells and the note in column A of
            // the next row lie to the left of the table.
            name_cell = "$C$1";
            string file = CreateWorkbook(new[] { "НОМЕР_СНИЛС" },
                new object[] { "", "", "123-456-789 01", "сидоров", "пётр", "ильич", "сварщик" },
                new object[] { "Примечание" });

            string[][] rows = ExcelReadHelper.ReadFromFile(file);

            // No marker row comes first here. The row starts at the SNILS column, the three name
            // parts are capitalised, the last cell keeps its case, and the note row yields no row.
            Assert.Equal(new[] { "123-456-789 01", "Сидоров", "Пётр", "Ильич", "сварщик" }, rows[0]);
            Assert.Single(rows);
        }

        [Fact]
        public void MissingRange_IsReported()
        {
            string file = CreateWorkbook(new string[0], new object[] { "Иванов" });

            // With no named range defined, reading fails with a MeoException whose message names
            // the range it looked for.
            var e = Assert.Throws<MeoException>(() => ExcelReadHelper.ReadFromFile(file));
            Assert.Contains("НОМЕР_СНИЛС", e.Message);
        }
    }
}
