using System;
using System.Collections.Generic;

namespace GALRIRIX.UDoc.Reportf
{
    /// <summary>
    /// Стандартные функции шаблона.
    /// IfNotLast(текст) - текст на каждой строке таблицы, кроме последней (на последней строке
    /// FunctionWriter функцию не вызывает).
    /// </summary>
    public class StandartFunctions : IFunctions
    {
        private IList<string> _functionNames = new List<string>() { "IfNotLast" };

        public IList<string> FunctionNames
        {
            get { return _functionNames; }
        }

        public string Invoke(string name, params string[] arg)
        {
            if ("IfNotLast".Equals(name) && arg != null)
            {
                return string.Concat(arg);
            }
            return string.Empty;
        }
    }
}
