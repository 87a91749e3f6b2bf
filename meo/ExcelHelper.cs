/*
 * Loads an Excel workbook with NPOI and pulls staff-table values, summary-table values and
 * organization fields out of it through two ExcelTableExporter instances. ReadFromFile must run
 * before any getter, because it sets the shared workbook field and lets each exporter locate its
 * names in it. If the workbook defines the name in name_to_check29, the contingent exporter is
 * switched to other parameters before that lookup. An IOException while reading becomes a
 * MeoException with a user-facing message.
 */
using log4net;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.IO;

namespace meo
{
  public class ExcelHelper
  {
    private IWorkbook workbook;
    private ExcelTableExporter contingent = new ExcelTableExporter("НОМЕР_СНИЛС", 1, 3);
    private ExcelTableExporter summary = new ExcelTableExporter("СВОДКА_ВСЕГО", 0, 3);

    public string name_to_check29 = "ФАКТОРЫ_И_РАБОТЫ";

    private static ILog log = LogManager.GetLogger(typeof(ExcelHelper));
    private string[] first_row;

    public ExcelHelper() { }

    /// <summary>
    /// Reconfigures the contingent exporter and sets first_row, which GetCardsTableValues passes
    /// on; until this runs, first_row stays null.
    /// </summary>
    public void PrepareForOrder29n()
    {
      contingent.SetParams("Фамилия", 0, 2);
      first_row = new String[] { "order29" };
    }

    private void SafeCheckOrder()
    {
      var factors = workbook.GetName(name_to_check29);
      if (factors != null)
      {
        PrepareForOrder29n();
      }
    }

    private void ReadWorkbookFromFile(string fileName)
    {
      // The extension check ignores case, so ".XLSX" also opens as XSSF; every other extension is
      // read as the binary HSSF format.
      using (var fs = new FileStream(fileName, FileMode.Open))
        if (string.Compare(Path.GetExtension(fileName), ".xlsx", true) == 0)
          workbook = new XSSFWorkbook(fs);
        else
          workbook = new HSSFWorkbook(fs);
    }

    public void ReadFromFile(string fileName)
    {
      try
      {
        ReadWorkbookFromFile(fileName);
        // Needs the workbook loaded above, and must come before contingent.FindNames so the
        // exporter searches with the adjusted parameters.
        SafeCheckOrder();
        contingent.FindNames(workbook);
        // The summary table is optional: a MeoException here is only logged and loading continues.
        try
        {
          summary.FindNames(workbook);
        }
        catch (MeoException ex)
        {
          log.Error("Can not prepare to read summary", ex);
        }
      }
      catch (IOException ex)
      {
        log.Error("There is access exception when reading excel file", ex);
        throw new MeoException("Не могу открыть таблицу Excel. Пожалуйста, удостовертесь что: \r\n - файл имеет верный формат;\r\n - файл не открыт в другой программе.");
      }
    }

    public string[][] GetCardsTableValues()
    {
      return contingent.GetValues(workbook, first_row);
    }

    public string[][] GetSummaryTableValues()
    {
      return summary.GetValues(workbook, null);
    }

    /// <summary>
    /// Reads the third column (index 2) of zero-based rows 1 to 3 on the contingent exporter's
    /// sheet as Name, OGRN and OKVED.
    /// </summary>
    public Organization_fields GetOgranizationValues()
    {
      var result = new Organization_fields();
      string sheet_name = contingent.sheetName;
      var sheet = workbook.GetSheet(sheet_name);
      var cell = sheet.GetRow(1).GetCell(2);
      result.Name = cell.StringCellValue;
      cell = sheet.GetRow(2).GetCell(2);
      result.OGRN = cell.StringCellValue;
      cell = sheet.GetRow(3).GetCell(2);
      result.OKVED = cell.StringCellValue;
      return result;
    }
  }
}
