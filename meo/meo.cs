/*
 * Declares the meo contracts: a function interface whose methods carry Property attributes, a
 * named migration that receives meo data as a dictionary, and two serializable enums.
 */
using GALRIRIX.UDoc.Reportf;
using System;
using System.Collections.Generic;

namespace meo
{
    interface IMeoFunctions
    {
        [Property("FormatExperience", "experience", "")]
        string FormatExperience(string experience);

        [Property("PrintIf", "PrintIf", "")]
        string PrintIf(string a, string b);
    }

    interface IMigration
    {
        string Name { get; }
        void Upgrade(Dictionary<string, object> meo_data);
    }

    [System.Serializable] public enum БюджетнаяОрганизация { Нет, Да }
    [System.Serializable] public enum Пол { Мужской, Женский }
}
