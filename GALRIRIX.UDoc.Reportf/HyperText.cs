using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GALRIRIX.UDoc.Reportf
{
    /// <summary>
    /// Базоваый класс Writer - осуществляет запись в поток
    /// </summary>
    public abstract class BaseWriter
    {
        #region Writer

        /// <summary>
        /// Записать символ в поток хранения
        /// </summary>
        /// <param name="charOfStream">Указатель на символ</param>
        public virtual void PushToStream(ref char charOfStream)
        {
        }

        /// <summary>
        /// Идентификация режимов cеанса записи
        /// </summary>
        public virtual TypeWriter Identifier { get { return TypeWriter.NULL; } }


        /// <summary>
        /// Событие начала сеанса записи
        /// </summary>
        public virtual void OnStart()
        {
        }

        /// <summary>
        /// Событие конца сеанса записи
        /// </summary>
        public virtual void OnEnd()
        {
        }

        /// <summary>
        /// Событие переключения режима записи
        /// </summary>
        /// <param name="nextWriter">Режим записи</param>
        public virtual void ChangeToWriter(BaseWriter nextWriter)
        {
        }
        #endregion
    }

    /// <summary>
    /// Класс Writer - пустой режим записи
    /// </summary>
    public class NullWriter : BaseWriter
    {
        /// <summary>
        /// Записать символ в поток хранения
        /// </summary>
        /// <param name="charOfStream">Указатель на символ</param>
        public override void PushToStream(ref char charOfStream)
        {
        }

        /// <summary>
        /// Идентификация режимов cеанса записи
        /// </summary>
        public override TypeWriter Identifier
        {
            get { return TypeWriter.NULL; }
        }
    }

    /// <summary>
    /// Класс Writer - реализация режима записи обычного текста в поток хранения
    /// </summary>
    public class TextWriter : BaseWriter
    {
        #region Private Fields
        /// <summary>
        /// Поток записи отчетов
        /// </summary>
        private Stream StreamReport;

        /// <summary>
        /// Буфер хранения перед сбросом в поток stream
        /// </summary>
        private StringBuilder buffer = new StringBuilder();
        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        /// <param name="writer">Поток записи отчетов</param>
        public TextWriter(Stream writer)
        {
            StreamReport = writer;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Записать символ в поток хранения
        /// </summary>
        /// <param name="charOfStream">Указатель на символ</param>
        public override void PushToStream(ref char charOfStream)
        {
            // When the stream is not writable, both the buffer and the character are kept out of
            // the output, and the buffer is not cleared.
            if (StreamReport.CanWrite)
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    // Chars are written as their low byte, which relies on callers pushing
                    // byte-valued chars, as ChangeToText and FunctionWriter do after encoding to
                    // code page 1251.
                    StreamReport.WriteByte((byte)buffer[i]);
                }

                StreamReport.WriteByte((byte)charOfStream);

                buffer.Length = 0;
            }
        }

        /// <summary>
        /// Идентификация режимов cеанса записи
        /// </summary>
        public override TypeWriter Identifier
        {
            get { return TypeWriter.TEXT; }
        }
        #endregion
    }

    /// <summary>
    /// Класс Writer - реализация режима записи таблиц в поток хранения
    /// </summary>
    public class TableWriter : BaseWriter
    {
        #region Private Fields
        /// <summary>
        /// Корень вывода таблицы
        /// </summary>
        public ICollectionParameter CurrentRoot { get; set; }

        /// <summary>
        /// Поток записи отчетов
        /// </summary>
        private Stream StreamReport;

        private StringBuilder StreamTable = new StringBuilder();
        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        /// <param name="writer">Поток записи отчетов</param>
        public TableWriter(Stream writer)
        {
            StreamReport = writer;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Записать символ в поток хранения
        /// </summary>
        /// <param name="charOfStream">Указатель на символ</param>
        public override void PushToStream(ref char charOfStream)
        {
            // Table content is only collected here; it is rendered when the writer switches away.
            this.StreamTable.Append(charOfStream);
        }

        /// <summary>
        /// Переключить Writer
        /// </summary>
        /// <param name="nextWriter">Переключить обработчик потока</param>
        public override void ChangeToWriter(BaseWriter nextWriter)
        {
            String content = StreamTable.ToString();

            int index = content.IndexOf("\\par");
            if (index >= 0) content = content.Remove(index, 5);

            // Each char holds one template byte; Latin-1 gives the same bytes back.
            Encoding encoding = Encoding.GetEncoding(28591);
            if (CurrentRoot != null)
            {
                // The collected table section is rendered once for each row of the current
                // collection, each time with a fresh Store built from that row.
                for (int i = 0; i < CurrentRoot.Count; i++)
                {
                    IObjectParameter tbl = CurrentRoot[i] as IObjectParameter;

                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Write Table");
                    Console.ForegroundColor = ConsoleColor.Gray;

                    // Every row is read from a new stream over the same bytes, so each pass starts
                    // at the beginning of the section.
                    MemoryStream sc = new MemoryStream(encoding.GetBytes(content));
                    Store store = new Store(tbl);

                    // Registered user functions are copied into every row's store so that
                    // functions keep working inside table rows.
                    if (Engine.StoreFunctions != null)
                    {
                        foreach (IFunctions func in Engine.StoreFunctions)
                        {
                            store.AddFunctions(func);
                        }
                    }

                    // The last argument is true only for the final row; FunctionWriter receives it
                    // as IsLast, which lets IfNotLast skip its output on that row.
                    Engine.Do(sc, new Context(store), StreamReport, i == CurrentRoot.Count - 1);
                }
            }

            // Clearing the buffer means the next table section starts empty.
            StreamTable.Length = 0;
        }

        /// <summary>
        /// Идентификация режимов cеанса записи
        /// </summary>
        public override TypeWriter Identifier
        {
            get { return TypeWriter.TABLE; }
        }
        #endregion
    }

    /// <summary>
    /// Класс Writer - реализация режима записи параметров в поток хранения
    /// </summary>
    public class ParamWriter : BaseWriter
    {
        #region Private Fields
        /// <summary>
        /// Потоковый буфер для хранения
        /// </summary>
        private StringBuilder StreamParam = new StringBuilder();

        /// <summary>
        /// Буфер вывода
        /// </summary>
        private List<byte> Buffer = new List<byte>();

        /// <summary>
        /// Идентификатор текущего символа
        /// </summary>
        private bool IsKeyWord = false;

        /// <summary>
        /// Флаг слова
        /// </summary>
        private bool OneQuote = false;

        /// <summary>
        /// Получить контекст
        /// </summary>
        private IContext context;
        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        /// <param name="context">Конекст инициализации параметров</param>
        public ParamWriter(IContext context)
        {
            this.context = context;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Записать символ в поток хранения
        /// </summary>
        /// <param name="charOfStream">Указатель на символ</param>
        public override void PushToStream(ref char charOfStream)
        {
            // These characters end or delimit a token, so they are never copied into the parameter
            // name or the hex buffer.
            var lastChar = (charOfStream == ' ' || charOfStream == '\r' || charOfStream == '\n' ||
                charOfStream == '{' || charOfStream == '\'' || charOfStream == '\\' || charOfStream == '}');

            // A backslash opens a control sequence; everything up to the next space is treated as
            // markup rather than as part of the parameter name.
            if (!IsKeyWord && charOfStream == '\\')
            {
                IsKeyWord = true;
                OneQuote = false;
            }
            else if (IsKeyWord)
            {
                if (charOfStream == ' ')
                {
                    IsKeyWord = false;
                }
                else if (charOfStream == '\'')
                {
                    // A quote after the backslash marks a \'xx escape, so the next two ordinary
                    // characters are gathered as hex digits instead of being dropped.
                    OneQuote = true;
                }
            }

            if (!lastChar)
            {
                if (!IsKeyWord)
                {
                    StreamParam.Append(charOfStream);
                }
                else if (IsKeyWord && OneQuote && Buffer.Count < 2)
                {
                    Buffer.Add((byte)charOfStream);
                }
            }

            if (Buffer.Count == 2)
            {
                Encoding encoding = Encoding.GetEncoding(1251);
                // The two buffered characters are read as one hexadecimal byte, so "e0" gives 0xE0
                // (224), which is then decoded through code page 1251 into a single character.
                var convert = Convert.ToInt32(String.Format("{0}{1}", (char)Buffer[0], (char)Buffer[1]), 16);

                StreamParam.Append(encoding.GetString(new byte[] { (byte)convert })[0]);

                Buffer.Clear();
                // The escape ends here, so later letters and digits belong to the name and are not
                // taken as more hex digits.
                OneQuote = false;
                IsKeyWord = false;
            }
        }

        /// <summary>
        /// Переключить Writer
        /// </summary>
        /// <param name="nextWriter">Переключить обработчик потока</param>
        public override void ChangeToWriter(BaseWriter nextWriter)
        {
            String ParamInTokenFile = StreamParam.ToString();
            StreamParam.Length = 0;

            // The collected name is resolved through the context; an unknown name yields null and
            // is logged with an empty value.
            IParameter tbParameter = context.InputToken(ParamInTokenFile);
            if (tbParameter == null)
            {
                GALRIRIX.UDoc.Reportf.Log.LogUtils.LogInsertingEmptyParameters.Add(new KeyValuePair<KeyValuePair<String, String>, bool>(
                    new KeyValuePair<String, String>(ParamInTokenFile, String.Empty), false));
                return;
            }
            else
            {
                // A parameter is only written when its kind matches the writer being switched to:
                // strings go to text, collections go to tables. Any other pairing writes nothing
                // and is not logged.
                if (nextWriter.Identifier == TypeWriter.TEXT && tbParameter is IStringParameter)
                {
                    IStringParameter param = tbParameter as IStringParameter;
                    ChangeToText(param, nextWriter);
                    GALRIRIX.UDoc.Reportf.Log.LogUtils.LogInsertingEmptyParameters.Add(new KeyValuePair<KeyValuePair<String, String>, bool>(
                        new KeyValuePair<String, String>(ParamInTokenFile, param.Value), false));
                }
                else if (nextWriter.Identifier == TypeWriter.TABLE && tbParameter is ICollectionParameter)
                {
                    ICollectionParameter param = tbParameter as ICollectionParameter;
                    ChangeToTable(param, nextWriter);
                }
            }
        }

        /// <summary>
        /// Преобразовать потоковый параметр в текст
        /// </summary>
        /// <param name="branch">Параметр заданного типа</param>
        public void ChangeToText(IStringParameter branch, BaseWriter NextWriter)
        {
            StringBuilder body = new StringBuilder();
            // Each inserted value is prefixed with a font-select control word built from
            // Engine.Font.Number, followed by a space that ends the control word.
            body.Append(@"\f");
            body.Append(Engine.Font.Number);
            body.Append(" ");
            body.Append(branch.Value);
            // The "|EOL:" marker inside a value becomes a paragraph break, so multi-line values
            // keep their line breaks in the output.
            body = body.Replace("|EOL:", @"\par" + Environment.NewLine);
            if (body.Length > 0)
            {
                Encoding encoding = Encoding.GetEncoding(1251);
                // The text is encoded as code page 1251 and each byte is pushed as a char with the
                // same numeric value, so the receiving writer sees one char per output byte.
                foreach (var charSymbol in encoding.GetBytes(body.ToString()))
                {
                    var c = (Char)charSymbol;
                    NextWriter.PushToStream(ref c);
                }
            }
        }

        /// <summary>
        /// Преобразовать потоковый параметр в таблицу
        /// </summary>
        /// <param name="branch">Параметр заданного типа</param>        
        public void ChangeToTable(ICollectionParameter branch, BaseWriter writer)
        {
            // Only an exact TableWriter receives the collection; for any other writer type the
            // call does nothing.
            if (writer.GetType() == typeof(TableWriter))
            {
                (writer as TableWriter).CurrentRoot = branch;
            }
        }

        /// <summary>
        /// Идентификация режимов cеанса записи
        /// </summary>
        public override TypeWriter Identifier { get { return TypeWriter.PARAM; } }
        #endregion
    }

    /// <summary>
    /// Класс Writer - реализация режима записи пользовательских функций в поток хранения
    /// </summary>
    public class FunctionWriter : BaseWriter
    {
        #region Поля
        /// <summary>
        /// Потоковый буфер для хранения
        /// </summary>
        private StringBuilder buffer = new StringBuilder();

        /// <summary>
        /// Получить контекст
        /// </summary>
        private IContext context;

        /// <summary>
        /// Определить является ли строка последней
        /// </summary>
        private bool IsLast;
        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        /// <param name="context">Контекст инициализации параметров</param>
        public FunctionWriter(IContext context, bool IsLastOrNot)
        {
            this.context = context;
            this.IsLast = IsLastOrNot;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Парсинг функции
        /// </summary>
        /// <param name="f">Входящая строка</param>
        /// <returns>Распарсенный параметр</returns>
        private IFunctionParameter ParseFunction(string f)
        {
            IFunctionParameter function;

            //Если есть ".", значит это свойство в пользовательской функции
            //Например: форма.свойство
            if (f.IndexOf('.') > 0)
            {
                int endFuncInd = f.IndexOf('(');
                if (endFuncInd < 0) endFuncInd = f.Length;
                string funcName = f.Substring(0, endFuncInd).Replace(" ", "");

                f = funcName + f.Substring(endFuncInd);

                //Удалим символы токена: $
                function = context.InputToken(Regex.Replace(f, @"\$", string.Empty).Trim()) as IFunctionParameter;
            }
            else
            {
                // Without a dot, the name is taken from the first "$name(" match, with "$", "("
                // and braces removed.
                Match m = Regex.Match(f, @"\$(( )|\w)+\(");
                string result = string.Empty;

                for (int i = 0; i < m.Value.Length; i++)
                {
                    if (m.Value[i] != '$' && m.Value[i] != '(' &&
                        m.Value[i] != '{' && m.Value[i] != '}')
                        result += m.Value[i];
                }

                function = context.InputToken(result.Trim()) as IFunctionParameter;
            }

            if (function != null)
            {
                // Arguments from a previous call are cleared, because the same function object can
                // be returned for every call.
                function.Arg.Clear();
            }

            // A missing closing parenthesis is added so that the argument regex below still
            // matches.
            if (f[(f.Length - 1)] != ')' && f[(f.Length - 1)] != ' ')
            {
                f += ')';
            }

            // The match is greedy, so nested calls stay inside the outer argument text; for
            // example "$A($B(x), y)" gives "$B(x), y".
            Match regFunc = Regex.Match(f, @"\(.+\)");
            string funcArguments = regFunc.Value;

            int start = funcArguments.IndexOf('(') + 1;
            int end = funcArguments.LastIndexOf(')');

            string args;
            if (start != 0)
                args = funcArguments.Substring(start, (end - start)).Trim();
            else
                args = string.Empty;

            // A single argument is assumed when there is no comma, or when the first comma sits
            // between quotes as in "a","b".
            if (args.IndexOf(',') < 0 ||
                (args.IndexOf(',') > 0 &&
                        args.Substring((args.IndexOf(',') - 1), 1) == @"""" &&
                        args.Substring((args.IndexOf(',') + 1), 1) == @"""" ||
                    (args.IndexOf(',') > 0 &&
                        args.Substring((args.IndexOf(',') - 1), 1) == "“" &&
                        args.Substring((args.IndexOf(',') + 1), 1) == "”")))
            {
                IStringParameter p = null;

                // An argument starting with "$" is a nested call; it is evaluated now and its
                // result is stored as plain text with quotes removed. A name that is no function
                // gives no argument.
                if (args.IndexOf('$') == 0)
                {
                    IFunctionParameter fn = ParseFunction(args);
                    p = fn == null ? null : new StringParameter(
                            (fn.Invoke().Replace(@"""", string.Empty)
                                .Replace(@"“", string.Empty)
                                .Replace(@"”", string.Empty)).Trim());
                }
                else if (args.IndexOf('#') == 0)
                    p = context.InputToken(args.Replace("#", string.Empty).Trim()) as IStringParameter;
                else
                    p = new StringParameter(
                                (args.Replace(@"""", string.Empty)
                                    .Replace(@"“", string.Empty)
                                    .Replace(@"”", string.Empty)).Trim());

                if (p != null && function != null)
                {
                    function.Arg.Add(p);
                }
            }
            else
            {
                StringBuilder Arg = new StringBuilder();
                bool exclude = false;
                int Count = 0;

                for (int i = 0; i < args.Length; i++)
                {
                    // While inside parentheses, commas belong to a nested call and do not split
                    // arguments.
                    if (args[i] == '(')
                    {
                        exclude = true;
                    }
                    else if (args[i] == ')')
                    {
                        exclude = false;
                    }

                    // This counts quote characters. A count of 1 means the scan is inside a quoted
                    // string, so commas there are kept as text. The count switches between 1 and 2
                    // so that each new opening quote re-enters string mode.
                    if (args[i] == '"' || args[i] == '“' || args[i] == '”')
                    {
                        if (Count == 2)
                        {
                            Count = 1;
                        }
                        else
                        {
                            Count++;
                        }
                    }

                    // Separator commas are not copied into the argument; commas inside parentheses
                    // or quotes are.
                    if ((args[i] != ',' || exclude == true) || (args[i] == ',' && Count == 1))
                    {
                        Arg.Append(args[i]);
                    }

                    // An argument ends at a separating comma or at the last character, which has
                    // been appended above.
                    if ((args[i] == ',' && exclude == false && (Count > 1 || Count == 0))
                        || ((i + 1) == args.Length))
                    {
                        IStringParameter p = null;
                        string strCurrArg = Arg.ToString().Trim();

                        //Если есть"$", то параметр является вложенный функцяией
                        //Парсинг аргумента
                        if (strCurrArg.IndexOf('$') == 0)
                        {
                            IFunctionParameter fn = ParseFunction(strCurrArg);
                            p = fn == null ? null : new StringParameter(
                                (fn.Invoke().Replace(@"""", string.Empty)
                                            .Replace(@"“", string.Empty)
                                            .Replace(@"”", string.Empty)).Trim());
                        }
                        else if (strCurrArg.IndexOf('#') == 0)
                        {
                            p = context.InputToken(strCurrArg.Replace("#", string.Empty).Trim()) as IStringParameter;
                        }
                        else
                        {
                            p = new StringParameter(
                                    (Arg.Replace(@"""", string.Empty)
                                        .Replace(@"“", string.Empty)
                                        .Replace(@"”", string.Empty)).ToString().Trim());
                        }

                        if (function != null && p != null)
                        {
                            function.Arg.Add(p);
                        }

                        Arg.Length = 0;
                    }
                }
            }

            return function;
        }

        private IFunctionParameter HandlingText(string str)
        {
            // Line breaks, tabs and braces are stripped first, so the function text is split only
            // on spaces.
            str = Regex.Replace(str, @"(\r|\n|\t|{|})+", string.Empty);

            string[] result = str.Split(' ');

            int begin = 0;
            string groupWord = string.Empty;
            bool isChange = false;

            // Word 0 is skipped. Later words that are not \'xx escapes are merged into a group
            // starting at the first of them, and characters after a bare backslash are dropped,
            // which removes control words that split the function text.
            for (int i = 1; i < result.Length; i++)
            {
                if ((result[i] == string.Empty) || result[i][0] != '\'' || ((result[i].Length > 1) && result[i][1] == '\''))
                {
                    if (isChange == false)
                    {
                        begin = i;
                        isChange = true;
                    }

                    bool IsRemovedBackSlash = false;

                    if (result[i] == string.Empty)
                    {
                        IsRemovedBackSlash = false;
                    }
                    else
                    {
                        for (int b = 0; b < result[i].Length; b++)
                        {
                            if (result[i][b] != '\\' || (result[i][b] == '\\' && result[i].Length > 1 && result[i][b + 1] == '\''))
                            {
                                if (IsRemovedBackSlash == false)
                                {
                                    groupWord += result[i][b];
                                    continue;
                                }
                            }

                            IsRemovedBackSlash = true;
                        }
                    }

                    result[i] = string.Empty;

                    if (IsRemovedBackSlash == false || i == result.Length - 1)
                    {
                        if (begin > 0)
                        {
                            result[begin] = @" " + groupWord;
                        }
                        else
                        {
                            result[begin] = groupWord;
                        }

                        groupWord = string.Empty;
                        isChange = false;
                    }
                }
            }

            str = string.Empty;

            for (int i = 0; i < result.Length; i++)
            {
                str += result[i].TrimEnd();
            }

            // Remaining control words such as \b0 or \fs24 are removed before \'xx escapes are
            // decoded.
            str = Regex.Replace(str, @"\\[a-z]+\d*", string.Empty);

            // Each \'xx escape is decoded as a code page 1251 byte and converted to UTF-16 before
            // replacement, whatever the system code page.
            var matches = Regex.Matches(str, @"\\'([a-z]{2}|[a-z][0-9]|[0-9]{2}|[0-9][a-z])");
            foreach (Match m in matches)
            {
                var num = m.Value.Replace(@"\'", "");

                byte eng_char;
                if (byte.TryParse(num, System.Globalization.NumberStyles.HexNumber, null, out eng_char))
                {
                    Encoding srcEncoding = Encoding.GetEncoding(1251);
                    Encoding dstEncoding = Encoding.Unicode;
                    byte[] srcbytes = { eng_char };
                    var res = Encoding.Convert(srcEncoding, dstEncoding, srcbytes);
                    str = str.Replace(m.Value, dstEncoding.GetString(res));
                }
            }

            return ParseFunction(str);
        }

        /// <summary>
        /// Записать символ в поток хранения
        /// </summary>
        /// <param name="charOfStream">Указатель на символ</param>
        public override void PushToStream(ref char charOfStream)
        {
            buffer.Append(charOfStream);
        }

        /// <summary>
        /// Идентификация режимов cеанса записи
        /// </summary>
        public override TypeWriter Identifier
        {
            get { return TypeWriter.FUNCTION; }
        }

        /// <summary>
        /// Событие начала сеанса записи
        /// </summary>
        public override void OnStart()
        {
            // The buffer is cleared at the start of each session, so text from an earlier function
            // call is not carried over.
            buffer.Length = 0;
        }

        /// <summary>
        /// Событие конца сеанса записи
        /// </summary>
        public override void OnEnd()
        {
        }

        /// <summary>
        /// Переключить Writer
        /// </summary>
        /// <param name="nextWriter">Переключить обработчик потока</param>
        public override void ChangeToWriter(BaseWriter nextWriter)
        {
            if (nextWriter is TextWriter)
            {
                // The function text is parsed and run only when the switch goes to a text writer;
                // for any other writer the buffer is ignored.
                IFunctionParameter fn = HandlingText(buffer.ToString().Trim());

                // IfNotLast produces output on every row except the last one; every other function
                // always runs.
                if (fn != null && fn.Name != "IfNotLast" || (fn != null && fn.Name == "IfNotLast" && !IsLast))
                {
                    StringBuilder body = new StringBuilder();
                    body.Append(@"\f");
                    body.Append(Engine.Font.Number);
                    body.Append(" ");
                    String invokeVal = fn.Invoke();
                    body.Append(invokeVal);
                    StringBuilder DbgBody = new StringBuilder();
                    DbgBody.Append(fn.Name);
                    foreach (var item in fn.Arg)
                    {
                        DbgBody.AppendLine();
                        DbgBody.Append("  аргумент: ");
                        var itemStr = item.ToString();
                        if (itemStr == null)
                        {
                            DbgBody.Append("  аргумент: null");
                        }
                        else
                        {
                            DbgBody.AppendFormat("  аргумент: \"{0}\"", itemStr);
                        }
                    }
                    // The call, its arguments and its result are logged with each insertion, so
                    // the inserted values can be traced afterwards.
                    GALRIRIX.UDoc.Reportf.Log.LogUtils.LogInsertingEmptyParameters.Add(new KeyValuePair<KeyValuePair<String, String>, bool>(
                        new KeyValuePair<String, String>(DbgBody.ToString(), invokeVal), false));

                    Encoding encoding = Encoding.GetEncoding(1251);
                    foreach (var charSymbol in encoding.GetBytes(body.ToString()))
                    {
                        var c = (Char)charSymbol;
                        nextWriter.PushToStream(ref c);
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Cвойство пользовательских функций
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class Property : Attribute
    {
        /// <summary>
        /// Наименование свойства, которое отображается во входном файле WORD
        /// </summary>
        public String NameToReplace { get; private set; }

        /// <summary>
        /// Обязательное свойство
        /// </summary>
        public String ReadebleName { get; private set; }

        /// <summary>
        /// Описание свойства
        /// </summary>
        public String About { get; private set; }

        /// <summary>
        /// Конструктор по умочанию
        /// </summary>
        /// <param name="NameToReplace">Наименование свойства, которое отображается во входном файле WORD</param>
        /// <param name="ReadebleName">Обязательное свойство</param>
        /// <param name="About">Описание свойства</param>
        public Property(String NameToReplace, String ReadebleName, String About)
        {
            this.NameToReplace = NameToReplace;
            this.ReadebleName = ReadebleName;
            this.About = About;
        }
    }

    /// <summary>
    /// Groups several Property entries under one name, description and readable name of their own.
    /// </summary>
    public class PropertyCollection : Property
    {
        private System.Collections.Generic.IList<Property> _Items = new System.Collections.Generic.List<Property>();

        public PropertyCollection(String NameToReplace, String ReadebleName, String About)
            : base(NameToReplace, ReadebleName, About)
        {
        }

        public PropertyCollection(Property p)
            : base(p.NameToReplace, p.ReadebleName, p.About)
        {
        }

        public System.Collections.Generic.IList<Property> Items { get { return _Items; } }
    }
}
