// Stand-in for the maker's common library GALRIRIX.Common: StringUtil.ParseDate, reading a date
// written as dd.MM.yyyy (as ExcelTableExporter writes dates).
using System;
using System.Globalization;

namespace GALRIRIX.Common
{
    public static class StringUtil
    {
        /// <summary>
        /// Parses "dd.MM.yyyy" (one-digit day and month are accepted too); throws FormatException
        /// (ArgumentNullException for null) when the text is not such a date.
        /// </summary>
        public static DateTime ParseDate(string text)
        {
            return DateTime.ParseExact(text.Trim(), new string[] { "dd.MM.yyyy", "d.M.yyyy" },
                CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
