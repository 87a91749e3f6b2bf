/*
 * Reads an Excel file through ExcelHelper and returns its card table as rows of string cells.
 */
using CPW;
using CPW.API;
using CPW.Extra;
using CPW.Kernel.CustomFilter;

namespace meo
{
    public static class ExcelReadHelper
    {
        public static string[][] ReadFromFile(string excel_file_path)
        {
            ExcelHelper excel = new ExcelHelper();


            excel.ReadFromFile(excel_file_path);
            return excel.GetCardsTableValues();
        }
    }

}
