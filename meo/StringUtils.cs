using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace meo
{
    /// <summary>
    /// Contains utility methods for frequently used string operations.
    /// </summary>
    public class StringUtils
    {
        /// <summary>
        /// Matches ASCII and other Unicode decimal digits, one or more, across the whole string.
        /// </summary>
        private static Regex rxNums = new Regex(@"^\d+\z");
        private static char[] listSeparators = new char[] { ',', ';' };

        /// <summary>
        /// Проверка, начинается ли одна строка с другой (без учета регистра)
        /// </summary>
        /// <param name="str">Строка, которую проверяют</param>
        /// <param name="prefix">Подстрока, с которой должна начинаться строка str</param>
        public static bool startsWith(string str, string prefix)
        {
            // A null or empty string never has a prefix, even an empty one. A null prefix with a
            // non-empty string makes StartsWith throw.
            if (isBlank(str))
            {
                return false;
            }

            return str.StartsWith(prefix, true, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Возвращает true в случае, если string.IsNullOrEmpty
        /// </summary>
        public static bool isBlank(string str)
        {
            return string.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Сравниваем строки не обращая внимания на регистр
        /// </summary>
        public static bool equalsIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Проверяет, состоит ли строка только из цифр
        /// </summary>
        /// <param name="str">Строка, для которой нужно проверить, составлена ли она только из цифр</param>
        public static bool isNumeric(string str)
        {
            if (isBlank(str))
            {
                return false;
            }

            return rxNums.IsMatch(str);
        }

        /// <summary>
        /// Удаляет все пробелы в строке
        /// </summary>
        public static string deleteWhitespaces(string str)
        {
            // Null gives an empty string.
            if (isBlank(str))
            {
                return string.Empty;
            }

            StringBuilder result = new StringBuilder();
            foreach (char c in str)
            {
                if (!char.IsWhiteSpace(c))
                {
                    result.Append(c);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Удаляет из строки все символы, которые не являются цифрами 
        /// </summary>
        public static string deleteNotNumberSymbols(string str)
        {
            if (isBlank(str))
            {
                return string.Empty;
            }

            StringBuilder result = new StringBuilder();
            foreach (char c in str)
            {
                // Char.IsDigit also accepts non-ASCII decimal digits.
                if (Char.IsDigit(c))
                {
                    result.Append(c);
                }                
            }

            return result.ToString();
        }

        /// <summary>
        /// Разбивка строки по типам символов
        /// </summary>
        public static List<string> splitByCharacterTypes(string input)
        {
            return splitByCharacterTypesToEnumerable(input).ToList();
        }

        /// <summary>
        /// Разбивка строки по типам символов
        /// </summary>
        public static IEnumerable<string> splitByCharacterTypesToEnumerable(string input)
        {
            // Throws for an empty string as well as for null, because the first character seeds
            // the first segment.
            if (String.IsNullOrEmpty(input))
            {
                throw new ArgumentNullException("input");
            }

            StringBuilder segment = new StringBuilder();
            segment.Append(input[0]);
            UnicodeCategory currentType = Char.GetUnicodeCategory(input[0]);

            for (int i = 1; i < input.Length; i++)
            {
                UnicodeCategory tc = Char.GetUnicodeCategory(input[i]);

                // Each change in Unicode category starts a new segment. For example "ab12" gives
                // "ab" and "12".
                if (tc == currentType)
                {
                    segment.Append(input[i]);
                }
                else
                {
                    yield return segment.ToString();
                    segment.Length = 0;
                    segment.Append(input[i]);
                    currentType = tc;
                }
            }

            yield return segment.ToString();
        }

        /// <summary>
        /// Разбивка общей строки по вхождениям типа ',' ';'
        /// </summary>
        public static string[] splitList(string s)
        {
            // Empty entries are kept, so "a,,b" gives three items. Null throws.
            return s.Split(listSeparators);
        }
    }
}
