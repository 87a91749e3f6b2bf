using System;

namespace GALRIRIX.UDoc.Reportf
{
    /// <summary>
    /// Контекст подстановки над хранилищем
    /// </summary>
    public class Context : IContext
    {
        private IStore _Store;

        public Context(IStore store)
        {
            _Store = store;
        }

        public IStore Store { get { return _Store; } }

        /// <summary>
        /// Найти параметр по имени токена: "имя" или "форма.свойство". Первое имя ищется в корне
        /// хранилища, а если его там нет - в объемлющих данных по цепочке Parent (строка таблицы
        /// видит поля своего родителя). Неизвестное имя дает null.
        /// </summary>
        /// <param name="name">Имя токена</param>
        public IParameter InputToken(string name)
        {
            if (name == null || _Store == null) return null;

            // FunctionWriter передает форма.свойство вместе с аргументами: имя - до '('
            int brace = name.IndexOf('(');
            if (brace >= 0) name = name.Substring(0, brace);

            string[] path = name.Trim().Split('.');

            IParameter found = null;
            for (IParameter node = _Store.Root; node != null && found == null; node = node.Parent)
            {
                IObjectParameter obj = node as IObjectParameter;
                if (obj != null && obj.ContainsKey(path[0])) found = obj.FieldValue(path[0]);
            }

            for (int i = 1; i < path.Length && found != null; i++)
            {
                IObjectParameter obj = found as IObjectParameter;
                found = (obj != null && obj.ContainsKey(path[i])) ? obj.FieldValue(path[i]) : null;
            }

            return found;
        }
    }
}
