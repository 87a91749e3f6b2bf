// Stands in for the КриптоВеб client library (CPW): what the server tells about the signed-in user,
// and the long processes the server runs one portion per request (batch insert/update of rows,
// building a search index).
using System;
using System.Collections.Generic;
using System.Linq;
using CPW.API.Domain.Base;
using CPW.Extra;
using CPW.WEB;

namespace CPW.API.Domain.Base
{
    public class Client
    {
        public string Name { get; set; }
    }

    public class User
    {
        public string id_User { get; set; }
        public string Name { get; set; }
        public Client Client { get; set; }
    }

    public class Permissions
    {
        public string id_User { get; set; }
    }

    public class LogItem
    {
        public string Description { get; set; }
    }

    /// <summary>
    /// The state of a process after a request; Log holds the lines of that request.
    /// </summary>
    public class ProcessInfo
    {
        public string id_Process { get; set; }
        public bool IsFinished { get; set; }
        public int CurrentMilestounNumber { get; set; }
        public int FinalMilestounNumber { get; set; }
        public List<LogItem> Log { get; set; }
    }

    /// <summary>
    /// A process the server runs: Begin when started, then one Step per request until finished.
    /// </summary>
    public abstract class Process
    {
        internal int Current;
        internal int Final;
        internal bool Finished;

        internal abstract void Begin(Store store, List<LogItem> log);

        internal abstract void Step(Store store, List<LogItem> log);

        internal static void Write(List<LogItem> log, string format, params object[] args)
        {
            log.Add(new LogItem { Description = string.Format(format, args) });
        }
    }
}

namespace CPW.Extra
{
    /// <summary>
    /// Inserts the new rows and updates the others (by id_Row), maxPortionSizeToExecute rows a
    /// step. A batch larger than maxChangePortion drops the table's search indexes instead of
    /// keeping them up to date row by row.
    /// </summary>
    public class BatchInsertUpdateProcess : Process, IDisposable
    {
        public int maxChangePortion = 500;
        public int maxPortionSizeToExecute = 200;

        private readonly TableIdentity table;
        private List<Row> rows;
        private int done;

        public BatchInsertUpdateProcess(TableIdentity table, RowSet rows)
        {
            this.table = table;
            this.rows = new List<Row>(rows);
        }

        private int Portion
        {
            get { return Math.Max(1, maxPortionSizeToExecute); }
        }

        internal override void Begin(Store store, List<LogItem> log)
        {
            StoreTable t = store.Table(table.Name);
            Final = Math.Max(1, (rows.Count + Portion - 1) / Portion);
            Write(log, "Пакет из {0} строк для таблицы {1}, порциями по {2}", rows.Count, t.Name, Portion);
            if (rows.Count > maxChangePortion && t.Indexes.Count > 0)
            {
                t.Indexes.Clear();
                Write(log, "Строк больше {0}: поисковые индексы таблицы сброшены, их надо построить заново", maxChangePortion);
            }
            Finished = rows.Count == 0;
        }

        internal override void Step(Store store, List<LogItem> log)
        {
            StoreTable t = store.Table(table.Name);
            int inserted = 0, updated = 0;
            int end = Math.Min(rows.Count, done + Portion);
            for (int i = done; i < end; i++)
            {
                Row row = rows[i];
                if (row.isNew)
                {
                    t.Insert(row.Fields);
                    inserted++;
                }
                else if (t.Update(row.id_Row, row.Fields))
                {
                    updated++;
                }
                else
                {
                    Write(log, "Строка id_Row={0} не найдена, не обновлена", row.id_Row);
                }
            }
            Write(log, "Строки {0}-{1} из {2}: добавлено {3}, обновлено {4}", done + 1, end, rows.Count, inserted, updated);
            done = end;
            Current = Math.Min(Current + 1, Final);
            Finished = done >= rows.Count;
        }

        public void Dispose()
        {
            rows = new List<Row>();
        }
    }
}

namespace CPW.Indexation
{
    /// <summary>
    /// Builds the search index of one column of a table (unless it is up to date), a portion of
    /// rows a step; the index is put in place when all rows are read.
    /// </summary>
    public class UpdateBeforeUsingIndexProcess : Process
    {
        private const int Portion = 500;

        private readonly TableIdentity table;
        private readonly string column;
        private Dictionary<string, SortedSet<long>> building;
        private long lastId;
        private int count;

        public UpdateBeforeUsingIndexProcess(TableIdentity table, string column)
        {
            this.table = table;
            this.column = column;
        }

        internal override void Begin(Store store, List<LogItem> log)
        {
            StoreTable t = store.Table(table.Name);
            if (t.Indexes.ContainsKey(column))
            {
                Write(log, "Индекс по полю {0} таблицы {1} актуален", column, t.Name);
                Current = Final = 1;
                Finished = true;
                return;
            }
            building = new Dictionary<string, SortedSet<long>>();
            Final = Math.Max(1, (t.Rows.Count + Portion - 1) / Portion);
            Write(log, "Строим индекс по полю {0} таблицы {1} ({2} строк)", column, t.Name, t.Rows.Count);
        }

        internal override void Step(Store store, List<LogItem> log)
        {
            StoreTable t = store.Table(table.Name);
            List<long> ids = t.Rows.Keys.Where(id => id > lastId).Take(Portion).ToList();
            foreach (long id in ids)
            {
                StoreTable.AddToIndex(building, t.Rows[id], column, id);
                lastId = id;
            }
            count += ids.Count;
            Current = Math.Min(Current + 1, Final);
            if (ids.Count < Portion)
            {
                t.Indexes[column] = building;
                Current = Final;
                Finished = true;
                Write(log, "Индекс по полю {0} построен: {1} строк, {2} значений", column, count, building.Count);
            }
            else
            {
                Write(log, "Проиндексировано {0} строк по полю {1}", count, column);
            }
        }
    }
}
