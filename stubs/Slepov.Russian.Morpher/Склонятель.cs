// Stand-in for the Russian declension library Slepov.Russian.Morpher: Склонятель.Проанализировать
// puts a person's name ("Иванов Иван Иванович") or a noun phrase such as a job title
// ("главный бухгалтер", "начальник отдела кадров") into the genitive and accusative cases by the
// common endings of Russian nouns, adjectives, first names, patronymics and surnames. Text it
// cannot analyse (empty, not Cyrillic) gives null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Slepov.Russian.Morpher
{
    /// <summary>
    /// A hint for the analysis: the gender of the person named.
    /// </summary>
    public enum Признак
    {
        Мужской,
        Женский
    }

    public interface IСклоняемое
    {
        string Родительный { get; }
        string Винительный { get; }
    }

    public class Склонятель
    {
        private class Склоняемое : IСклоняемое
        {
            public string Родительный { get; set; }
            public string Винительный { get; set; }
        }

        /// <summary>Genitive and accusative of one word.</summary>
        private struct Формы
        {
            public string Р;
            public string В;
            public Формы(string р, string в) { Р = р; В = в; }
        }

        private enum Род { Мужской, Женский, Средний }

        private const string Гласные = "аеёиоуыэюя";
        private const string Шипящие = "жшчщ";
        private static readonly string[] МужскиеИменаНаА = { "никита", "илья", "кузьма", "фома", "лука", "савва", "данила", "гаврила", "миша", "гоша", "паша", "петя", "ваня", "вова", "дима", "коля", "лёша", "алёша" };
        private static readonly Dictionary<string, string> БеглыеОсновыИмён = new Dictionary<string, string> { { "павел", "павл" }, { "лев", "льв" }, { "пётр", "петр" } };
        private static readonly string[] ЕцБезБеглого = { "кузнец", "жрец", "жнец", "мудрец", "чтец" };

        /// <summary>
        /// Declines the text. Two or three capitalised words (or a surname with initials) are taken
        /// as a person's name; anything else as a noun phrase whose leading adjectives and first
        /// noun are declined (the words after that noun already depend on it and stay). Masculine
        /// nouns are taken as naming people (accusative = genitive).
        /// </summary>
        public IСклоняемое Проанализировать(string текст, params Признак[] признаки)
        {
            if (string.IsNullOrWhiteSpace(текст))
                return null;

            // Words at the even places, the whitespace between them at the odd ones.
            string[] части = Regex.Split(текст, @"(\s+)");
            List<int> слова = new List<int>();
            for (int i = 0; i < части.Length; i += 2)
                if (части[i].Length > 0) слова.Add(i);

            if (!ЭтоКириллица(части[слова[0]]))
                return null;

            string[] р = (string[])части.Clone();
            string[] в = (string[])части.Clone();

            if (ЭтоИмяЧеловека(части, слова))
                СклонитьИмя(части, слова, признаки, р, в);
            else
                СклонитьСловосочетание(части, слова, признаки, р, в);

            return new Склоняемое { Родительный = string.Concat(р), Винительный = string.Concat(в) };
        }

        #region Имя человека

        private enum Роль { Фамилия, Имя, Отчество, Инициалы }

        private static bool ЭтоИмяЧеловека(string[] части, List<int> слова)
        {
            if (слова.Count < 2 || слова.Count > 3)
                return false;
            foreach (int i in слова)
            {
                string w = части[i];
                if (!ЭтоКириллица(w) || !char.IsUpper(w[0]))
                    return false;
            }
            return true;
        }

        private static bool ЭтоИнициалы(string w)
        {
            return Regex.IsMatch(w, @"^([А-ЯЁ]\.)+$");
        }

        private static bool ПохожеНаОтчество(string w)
        {
            string l = w.ToLower();
            return l.EndsWith("ич") || l.EndsWith("вна") || l.EndsWith("чна");
        }

        private static void СклонитьИмя(string[] части, List<int> слова, Признак[] признаки, string[] р, string[] в)
        {
            // Roles: without initials the order is "Фамилия Имя [Отчество]", or "Имя Отчество
            // [Фамилия]" when the second word is a patronymic.
            List<int> полные = слова.Where(i => !ЭтоИнициалы(части[i])).ToList();
            Dictionary<int, Роль> роли = new Dictionary<int, Роль>();
            foreach (int i in слова) роли[i] = Роль.Инициалы;
            if (полные.Count == 1)
                роли[полные[0]] = Роль.Фамилия;
            else if (полные.Count >= 2 && ПохожеНаОтчество(части[полные[1]]) && (полные.Count == 2 || !ПохожеНаОтчество(части[полные[2]])))
            {
                роли[полные[0]] = Роль.Имя;
                роли[полные[1]] = Роль.Отчество;
                if (полные.Count == 3) роли[полные[2]] = Роль.Фамилия;
            }
            else
            {
                роли[полные[0]] = Роль.Фамилия;
                роли[полные[1]] = Роль.Имя;
                if (полные.Count == 3) роли[полные[2]] = Роль.Отчество;
            }

            bool женщина = ЖенскоеИмя(части, роли, признаки);

            foreach (int i in слова)
            {
                Формы f;
                switch (роли[i])
                {
                    case Роль.Фамилия: f = ПоЧастям(части[i], w => Фамилия(w, женщина)); break;
                    case Роль.Имя: f = ПоЧастям(части[i], w => ЛичноеИмя(w, женщина)); break;
                    case Роль.Отчество: f = Отчество(части[i], женщина); break;
                    default: f = new Формы(части[i], части[i]); break;
                }
                р[i] = f.Р;
                в[i] = f.В;
            }
        }

        /// <summary>
        /// The gender: from the hint, else the patronymic, else the surname, else the first name.
        /// </summary>
        private static bool ЖенскоеИмя(string[] части, Dictionary<int, Роль> роли, Признак[] признаки)
        {
            if (признаки != null)
            {
                if (признаки.Contains(Признак.Женский)) return true;
                if (признаки.Contains(Признак.Мужской)) return false;
            }
            foreach (var роль in роли)
                if (роль.Value == Роль.Отчество)
                    return части[роль.Key].ToLower().EndsWith("на");
            foreach (var роль in роли)
                if (роль.Value == Роль.Фамилия)
                {
                    string l = части[роль.Key].ToLower();
                    if (ОканчиваетсяНа(l, "ова", "ева", "ёва", "ина", "ына", "ая", "яя")) return true;
                    if (ОканчиваетсяНа(l, "ов", "ев", "ёв", "ин", "ын", "ий", "ый", "ой")) return false;
                }
            foreach (var роль in роли)
                if (роль.Value == Роль.Имя)
                {
                    string l = части[роль.Key].ToLower();
                    return ОканчиваетсяНа(l, "а", "я") && !МужскиеИменаНаА.Contains(l);
                }
            return false;
        }

        private static Формы Фамилия(string w, bool женщина)
        {
            string l = w.ToLower();
            if (женщина)
            {
                if (ОканчиваетсяНа(l, "ова", "ева", "ёва", "ина", "ына"))
                    return new Формы(Заменить(w, 1, "ой"), Заменить(w, 1, "у"));
                if (l.EndsWith("ая") || l.EndsWith("яя"))
                    return Прилагательное(w);
                if (ОканчиваетсяНа(l, "а", "я"))
                    return ПервоеСклонение(w);
                return new Формы(w, w);
            }
            if (ОканчиваетсяНа(l, "ых", "их"))
                return new Формы(w, w);
            if (ОканчиваетсяНа(l, "ый", "ой", "ий"))
                return Прилагательное(w);
            if (ОканчиваетсяНа(l, "а", "я"))
                return ПервоеСклонение(w);
            if (ОканчиваетсяНа(l, "й", "ь"))
                return new Формы(Заменить(w, 1, "я"), Заменить(w, 1, "я"));
            if (ЭтоСогласная(l[l.Length - 1]))
                return new Формы(Заменить(w, 0, "а"), Заменить(w, 0, "а"));
            return new Формы(w, w);
        }

        private static Формы ЛичноеИмя(string w, bool женщина)
        {
            string l = w.ToLower();
            if (ОканчиваетсяНа(l, "а", "я"))
                return ПервоеСклонение(w);
            if (женщина)
            {
                if (l.EndsWith("ь"))
                    return new Формы(Заменить(w, 1, "и"), w);
                return new Формы(w, w);
            }
            if (ОканчиваетсяНа(l, "й", "ь"))
                return new Формы(Заменить(w, 1, "я"), Заменить(w, 1, "я"));
            if (ЭтоСогласная(l[l.Length - 1]))
            {
                string основа;
                if (БеглыеОсновыИмён.TryGetValue(l, out основа))
                {
                    // "Павел" - "Павла": the stem loses its vowel.
                    string форма = ВсеЗаглавные(w) ? (основа + "а").ToUpper()
                        : char.ToUpper(основа[0]) + основа.Substring(1) + "а";
                    return new Формы(форма, форма);
                }
                return new Формы(Заменить(w, 0, "а"), Заменить(w, 0, "а"));
            }
            return new Формы(w, w);
        }

        private static Формы Отчество(string w, bool женщина)
        {
            string l = w.ToLower();
            if (l.EndsWith("на"))
                return ПервоеСклонение(w);
            if (ЭтоСогласная(l[l.Length - 1]))
                return new Формы(Заменить(w, 0, "а"), Заменить(w, 0, "а"));
            return new Формы(w, w);
        }

        #endregion

        #region Словосочетание

        private static void СклонитьСловосочетание(string[] части, List<int> слова, Признак[] признаки, string[] р, string[] в)
        {
            // The feminine hint matters only for nouns in -ь (masculine "учитель", feminine "мать").
            Род родСловаНаЬ = (признаки != null && признаки.Contains(Признак.Женский)) ? Род.Женский : Род.Мужской;
            foreach (int i in слова)
            {
                string w = части[i];
                if (!ЭтоКириллица(w))
                    break;
                bool прилагательное = ЭтоПрилагательное(ПоследняяЧасть(w));
                if (прилагательное)
                {
                    string l = w.ToLower();
                    if (l.EndsWith("ая") || l.EndsWith("яя")) родСловаНаЬ = Род.Женский;
                    else if (l.EndsWith("ое") || l.EndsWith("ее")) родСловаНаЬ = Род.Средний;
                    else родСловаНаЬ = Род.Мужской;
                }
                Род род = родСловаНаЬ;
                Формы f = ПоЧастям(w, часть => ЭтоПрилагательное(часть) ? Прилагательное(часть) : Существительное(часть, род));
                р[i] = f.Р;
                в[i] = f.В;
                if (!прилагательное)
                    break; // the first noun is the head of the phrase
            }
        }

        private static bool ЭтоПрилагательное(string w)
        {
            string l = w.ToLower();
            if (l.Length < 4)
                return false;
            if (ОканчиваетсяНа(l, "ый", "ой", "ая", "яя", "ое", "ее"))
                return true;
            if (l.EndsWith("ий"))
            {
                // "русский", "старший", "рабочий", "средний" are adjectives; "гений", "Юрий" are not.
                char c = l[l.Length - 3];
                return "гкхжшщчц".IndexOf(c) >= 0 || (c == 'н' && ЭтоСогласная(l[l.Length - 4]));
            }
            return false;
        }

        private static Формы Прилагательное(string w)
        {
            string l = w.ToLower();
            char перед = l.Length > 2 ? l[l.Length - 3] : ' ';
            if (l.EndsWith("ый") || l.EndsWith("ой"))
                return new Формы(Заменить(w, 2, "ого"), Заменить(w, 2, "ого"));
            if (l.EndsWith("ий"))
            {
                string окончание = ("гкх".IndexOf(перед) >= 0) ? "ого" : "его";
                return new Формы(Заменить(w, 2, окончание), Заменить(w, 2, окончание));
            }
            if (l.EndsWith("ая"))
                return new Формы(Заменить(w, 2, Шипящие.IndexOf(перед) >= 0 ? "ей" : "ой"), Заменить(w, 2, "ую"));
            if (l.EndsWith("яя"))
                return new Формы(Заменить(w, 2, "ей"), Заменить(w, 2, "юю"));
            if (l.EndsWith("ое"))
                return new Формы(Заменить(w, 2, "ого"), w);
            if (l.EndsWith("ее"))
                return new Формы(Заменить(w, 2, "его"), w);
            return new Формы(w, w);
        }

        private static Формы Существительное(string w, Род род)
        {
            string l = w.ToLower();
            char last = l[l.Length - 1];
            switch (last)
            {
                case 'а':
                case 'я':
                    return ПервоеСклонение(w);
                case 'ь':
                    if (род == Род.Женский)
                        return new Формы(Заменить(w, 1, "и"), w);
                    return new Формы(Заменить(w, 1, "я"), Заменить(w, 1, "я"));
                case 'й':
                    return new Формы(Заменить(w, 1, "я"), Заменить(w, 1, "я"));
                case 'о':
                    return new Формы(Заменить(w, 1, "а"), w);
                case 'е':
                    if (l.EndsWith("ые"))
                        return new Формы(w, w); // a plural adjective
                    char перед = l.Length > 1 ? l[l.Length - 2] : ' ';
                    return new Формы(Заменить(w, 1, ("цжшчщ".IndexOf(перед) >= 0) ? "а" : "я"), w);
            }
            if (!ЭтоСогласная(last))
                return new Формы(w, w);
            if (l.EndsWith("ец") && l.Length > 3 && !ЕцБезБеглого.Contains(l))
            {
                // "продавец" - "продавца", "боец" - "бойца": the vowel of -ец drops.
                string окончание = (Гласные.IndexOf(l[l.Length - 3]) >= 0) ? "йца" : "ца";
                return new Формы(Заменить(w, 2, окончание), Заменить(w, 2, окончание));
            }
            // Every masculine noun here gets an accusative equal to its genitive, as for a person
            // ("бухгалтер" - "бухгалтера"). The Morpher library tells inanimate nouns apart by its
            // dictionary and leaves their accusative like the nominative ("стол" - "стол").
            return new Формы(Заменить(w, 0, "а"), Заменить(w, 0, "а"));
        }

        #endregion

        #region Общее

        private static bool ЭтоКириллица(string w)
        {
            bool буква = false;
            foreach (char c in w)
            {
                if ((c >= 'А' && c <= 'я') || c == 'ё' || c == 'Ё')
                    буква = true;
                else if (c != '-' && c != '.')
                    return false;
            }
            return буква;
        }

        private static bool ЭтоСогласная(char c)
        {
            return c >= 'а' && c <= 'я' && Гласные.IndexOf(c) < 0 && c != 'ь' && c != 'ъ' && c != 'й';
        }

        private static bool ОканчиваетсяНа(string l, params string[] окончания)
        {
            return окончания.Any(o => l.EndsWith(o));
        }

        /// <summary>
        /// "А" for the first declension: "бухгалтерия" - "бухгалтерии"/"бухгалтерию", "Анна" -
        /// "Анны"/"Анну", "Ольга" - "Ольги"/"Ольгу".
        /// </summary>
        private static Формы ПервоеСклонение(string w)
        {
            string l = w.ToLower();
            if (l.EndsWith("я"))
                return new Формы(Заменить(w, 1, "и"), Заменить(w, 1, "ю"));
            char перед = l.Length > 1 ? l[l.Length - 2] : ' ';
            return new Формы(Заменить(w, 1, ("гкхжшчщ".IndexOf(перед) >= 0) ? "и" : "ы"), Заменить(w, 1, "у"));
        }

        private static string ПоследняяЧасть(string w)
        {
            int k = w.LastIndexOf('-');
            return k < 0 ? w : w.Substring(k + 1);
        }

        /// <summary>
        /// A hyphenated word is declined part by part ("слесарь-ремонтник", "Петров-Водкин"); a
        /// part in -о/-е before the hyphen is the first half of a compound adjective and stays
        /// ("научно-исследовательский"). Empty parts and initials stay.
        /// </summary>
        private static Формы ПоЧастям(string w, Func<string, Формы> склонить)
        {
            string[] части = w.Split('-');
            string[] р = new string[части.Length];
            string[] в = new string[части.Length];
            for (int k = 0; k < части.Length; k++)
            {
                string часть = части[k];
                string l = часть.ToLower();
                bool оставить = часть.Length == 0 || часть.Contains('.')
                    || (k < части.Length - 1 && ОканчиваетсяНа(l, "о", "е"));
                Формы f = оставить ? new Формы(часть, часть) : склонить(часть);
                р[k] = f.Р;
                в[k] = f.В;
            }
            return new Формы(string.Join("-", р), string.Join("-", в));
        }

        private static bool ВсеЗаглавные(string w)
        {
            return w.Length > 1 && w == w.ToUpper() && w != w.ToLower();
        }

        /// <summary>
        /// Drops the last cut letters and adds the ending, in capitals when the word is.
        /// </summary>
        private static string Заменить(string w, int cut, string окончание)
        {
            return w.Substring(0, w.Length - cut) + (ВсеЗаглавные(w) ? окончание.ToUpper() : окончание);
        }

        #endregion
    }
}
