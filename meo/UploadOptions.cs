/*
 * Holds the flags that control an upload of cards; the derived class adds the target inspection
 * and composes the Russian question the user must confirm. Its text names the card count with the
 * matching plural form, the service address and user, and the customer and inspection. Each field
 * left empty marks that object as newly created, and each set flag adds its own clause.
 */
using CPW.Kernel;
using GALRIRIX.Common;
using System.Text;

namespace meo
{
  [System.Serializable]
  public class UploadOptions
  {
    public bool UpdateCustomer;
    public bool CheckExistedRecords;
    public bool UpdateExistedRecords;

    public UploadOptions()
    {
      UpdateCustomer = false;
      CheckExistedRecords = false;
      UpdateExistedRecords = false;
    }
  }

  public class UploadOptionsWithInspection : UploadOptions
  {
    public Inspection inspection { get; set; }

    /// <summary>
    /// Holds the three Russian forms of "card"; numeral(count) picks the one matching the count.
    /// </summary>
    static Russian_numeral card_numeral = new Russian_numeral("карту", "карты", "карт");

    /// <summary>
    /// The service URL is added only when the connection's kernel is a CPW.WEB.Kernel; the user
    /// name and the client name always follow.
    /// </summary>
    public static void BuildConnectionText(CPW.API.Connection connection, StringBuilder txt)
    {
      var cwk = connection.kernel as CPW.WEB.Kernel;
      if (cwk != null)
      {
        txt.AppendLine(cwk.service.Url);
      }
      var u = connection.WhereAmI();
      txt.Append("авторизовавшись пользователем \"");
      txt.Append(u.Name);
      txt.AppendLine("\",");
      txt.Append("действующим от имени абонента \"");
      txt.Append(u.Client.Name);
      txt.Append("\"");
    }

    /// <summary>
    /// Requires inspection and its Customer to be set. An empty id_Customer or id_Inspection is
    /// worded as a newly created customer or inspection, and each true flag adds its own clause
    /// before the closing "?".
    /// </summary>
    public string ToConfirmationText(int record_counts, CPW.API.Connection connection)
    {
      var builder = new StringBuilder();
      builder.Append("Вы действительно хотите загрузить ");
      builder.Append(record_counts.ToString());
      builder.Append(" ");
      builder.AppendLine(card_numeral.numeral(record_counts));
      builder.AppendLine();
      builder.Append("в систему КриптоВЕБ по адресу ");
      BuildConnectionText(connection, builder);
      builder.AppendLine();
      builder.AppendLine();
      builder.Append("для ");
      if (string.IsNullOrEmpty(inspection.Customer.id_Customer))
        builder.Append("вновь созданного ");
      builder.Append("заказчика \"");
      builder.Append(inspection.Customer.Name);
      builder.Append("\"");
      if (!string.IsNullOrEmpty(inspection.Customer.OGRN))
      {
        builder.Append(" (ОГРН:");
        builder.Append(inspection.Customer.OGRN);
        builder.Append(")");
      }
      if (UpdateCustomer)
      {
        builder.AppendLine(",");
        builder.Append("обновив поля заказчика значениями из файла");
      }
      builder.AppendLine(",");
      builder.AppendLine();
      builder.Append("в рамках ");
      if (string.IsNullOrEmpty(inspection.id_Inspection))
        builder.Append("вновь созданного ");
      builder.Append("осмотра \"");
      builder.Append(inspection.Name);
      builder.Append("\"");
      if (CheckExistedRecords)
      {
        builder.AppendLine(",");
        builder.Append("не загружая карты, для которых в осмотре уже есть карта с таким же ФИО");
      }
      if (UpdateExistedRecords)
      {
        builder.AppendLine(",");
        builder.Append("но обновляя поля найденных карт из файла");
      }
      builder.Append("?");
      return builder.ToString();
    }
  }
}
