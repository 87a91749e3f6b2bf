using System;
using System.Collections.Generic;

namespace GALRIRIX.UDoc.Reportf
{
    /// <summary>
    /// Режим записи (идентификатор Writer)
    /// </summary>
    public enum TypeWriter
    {
        NULL,
        TEXT,
        TABLE,
        PARAM,
        FUNCTION
    }

    /// <summary>
    /// Вызов пользовательской функции по имени с аргументами
    /// </summary>
    public delegate string CallingFunction(string name, params string[] arg);

    /// <summary>
    /// Узел дерева данных
    /// </summary>
    public interface IParameter
    {
        /// <summary>
        /// Родительский узел (null у корня)
        /// </summary>
        IParameter Parent { get; }
    }

    /// <summary>
    /// Объект: именованные поля
    /// </summary>
    public interface IObjectParameter : IParameter
    {
        void Add(string name, IParameter value);

        bool ContainsKey(string name);

        IParameter this[string name] { get; }

        IEnumerable<string> Names { get; }

        IParameter FieldValue(string name);
    }

    /// <summary>
    /// Строковое значение
    /// </summary>
    public interface IStringParameter : IParameter
    {
        string Value { get; }
    }

    /// <summary>
    /// Коллекция (строки таблицы)
    /// </summary>
    public interface ICollectionParameter : IParameter, IEnumerable<IParameter>
    {
        int Count { get; }

        IParameter this[int index] { get; }

        void Add(IParameter item);
    }

    /// <summary>
    /// Пользовательская функция с аргументами
    /// </summary>
    public interface IFunctionParameter : IParameter
    {
        string Name { get; }

        IList<IParameter> Arg { get; }

        string Invoke();
    }

    /// <summary>
    /// Набор пользовательских функций
    /// </summary>
    public interface IFunctions
    {
        string Invoke(string name, params string[] arg);

        IList<string> FunctionNames { get; }
    }

    /// <summary>
    /// Хранилище данных отчета
    /// </summary>
    public interface IStore
    {
        IParameter Root { get; }

        IList<IFunctions> FuntionsStore { get; }
    }

    /// <summary>
    /// Контекст подстановки: разрешение токенов шаблона через хранилище
    /// </summary>
    public interface IContext
    {
        IStore Store { get; }

        IParameter InputToken(string name);
    }
}
