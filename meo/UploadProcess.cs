/*
 * Uploads one portion of inspection records to the server through an authenticated Connection,
 * reporting progress through calls that can each ask to stop. Do checks the certificate, then runs
 * a chain of steps: authenticate, register or update the customer, register the inspection and
 * optionally rebuild name indexes. Each step returns true to stop, and the || chain short-circuits
 * on the first true. Records are then visited in descending FIO order, turned into Rows in
 * rows_portion and flushed to the server as batch processes whenever the portion fills or the last
 * record is reached. Progress figures are derived from prepared_records_count and the portion
 * limits, which LoadStaticOptions can read from the application configuration.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CPW.API;
using CPW.API.Domain.Base;
using CPW.Extra;
using CPW.Indexation;
using GALRIRIX.Common;
using System.Collections.Specialized;
using System.Net;

namespace meo
{
    public class UploadProcess : AuthorizationProcess
    {

        /// <summary>
        /// Taken from the UploadPortion. The one inspection is shared by all records and is
        /// assigned to each record only while its row is built.
        /// </summary>
        private List<Record> records;
        private Inspection inspection;

        /// <summary>
        /// Number of records turned into rows so far, including records matched to an existing one.
        /// Skipped records are not counted. It drives both progress overloads and the final count.
        /// </summary>
        public int prepared_records_count;

        private UploadOptions options;

        public UploadProcess(X509Certificate2 cert, Connection _connection, UploadPortion portion)
            : base(cert, _connection)
        {
            certificate = cert;
            connection = _connection;
            records = portion.records;
            inspection = portion.inspection;
            options = portion.options;
        }

        /// <summary>
        /// Overrides the static defaults from the appSettings keys upload.max_portion,
        /// upload.max_reindex and upload.max_unindex. Missing or non-integer values keep the
        /// defaults. Instances copy these statics when they are constructed, so this must run
        /// before an UploadProcess is created for the values to apply to it.
        /// </summary>
        static public void LoadStaticOptions()
        {
            NameValueCollection settings = System.Configuration.ConfigurationManager.AppSettings;

            string read;
            int v;

            read = settings["upload.max_portion"];
            if (!String.IsNullOrEmpty(read) && Int32.TryParse(read, out v))
            {
                s_maxPortionSizeToExecute = v;
                log.ErrorFormat("read s_maxPortionSizeToExecute={0}", s_maxPortionSizeToExecute);
            }

            read = settings["upload.max_reindex"];
            if (!String.IsNullOrEmpty(read) && Int32.TryParse(read, out v))
            {
                s_maxChangePortion = v;
                log.ErrorFormat("read s_maxChangePortion={0}", s_maxChangePortion);
            }

            read = settings["upload.max_unindex"];
            if (!String.IsNullOrEmpty(read) && Int32.TryParse(read, out v))
            {
                s_max_portion_to_save = v;
                log.ErrorFormat("read s_max_portion_to_save={0}", s_max_portion_to_save);
            }
        }

        /// <summary>
        /// Rows waiting to be sent. Store_RecordsPortion_DoStop sends them as one batch and clears
        /// them only after that batch finishes.
        /// </summary>
        RowSet rows_portion = new RowSet();

        void Do_for_not_null_certificate()
        {
            
            ProcessProgress_Start(records.Count, Msg("\r\nИмпорт данных об осмотре на {0} участников\r\n", records.Count));
            try
            {
                // Each step reports and returns true on failure or a stop request, so the empty
                // branch means stop and the record loop is skipped.
                if (
                        Authentificate_DoStop() ||
                        Prep_Customer_DoStop() ||
                        Prep_Inspection_DoStop() ||
                        Prep_RecordIndexes_DoStop() ||
                        ProcessProgress_DoStop(Msg("\r\nНачинаем сохранение данных об участниках осмотра"))
                    )
                { }
                else
                {
                    using (connection.SearchIndexCaching()) //мигает, что отключаем реиндексацию таблицы и быстрее идет
                    {
                        // Records are processed in descending FIO order. The source list itself is
                        // not reordered.
                        Record[] records_sorted = records.OrderByDescending(r => r.FIO).ToArray();

                        for (int i = 0; i < records_sorted.Count(); i++)
                        {
                            if (Prep_Record_DoStop(i,records_sorted[i]))
                            {
                                break;
                            }

                            // Flushes when the portion reaches max_portion_to_save or at the last
                            // record, even if that record added no row. For example, with 2500
                            // records, a limit of 1000 and no skips, flushes happen after i = 999,
                            // 1999 and 2499, the last one with 500 rows. Index caching is stopped
                            // around each flush and restarted before the next records.
                            if (rows_portion.Count >= max_portion_to_save || (i >= records_sorted.Count() - 1))
                            {
                                connection.StopSearchIndexCaching();
                                if (Store_RecordsPortion_DoStop())
                                {
                                    break;
                                }
                                connection.StartSearchIndexCaching(); 
                            }
                        }
                    }                          
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps or the loop is logged and reported instead of
                // propagating, and the finish message below still runs.
                ProcessException(ex);
            }

            ProcessProgress_Finish(records.Count, prepared_records_count, 
                Msg("Добавлено {0} участников осмотра из {1} ", prepared_records_count, records.Count)
                );
        }

        /// <summary>
        /// s_max_portion_to_save is how many rows accumulate before a flush, and the other two are
        /// passed to each BatchInsertUpdateProcess. upload.max_portion sets
        /// s_maxPortionSizeToExecute, upload.max_reindex sets s_maxChangePortion, and
        /// upload.max_unindex sets s_max_portion_to_save.
        /// </summary>
        public static int s_maxChangePortion = 500;
        public static int s_maxPortionSizeToExecute = 200;
        public static int s_max_portion_to_save = 1000;

        public int maxChangePortion = s_maxChangePortion;
        public int maxPortionSizeToExecute = s_maxPortionSizeToExecute;
        public int max_portion_to_save = s_max_portion_to_save;
        /// <summary>
        /// Progress weights per record: one unit for preparing and four for writing, so the total
        /// is records.Count × 5.
        /// </summary>
        const int partPortionRead = 1;
        const int partPortionWrite = 4;

        /// <summary>
        /// Without a certificate nothing is sent, and progress finishes at 1 of 1 with an
        /// explanatory message.
        /// </summary>
        public override void Do()
        {
            if (certificate == null)
            {
                ProcessProgress_Finish(1, 1, Msg("Сертификат для авторизации на сервере не задан, импорт невозможен!"));
                return;
            }
            
            Do_for_not_null_certificate();
        }

        /// <summary>
        /// A stop request before authenticating, or a failed Authenticate, ends the chain. A
        /// failure is reported as an error with the current counts.
        /// </summary>
        bool Authentificate_DoStop()
        {
            if (ProcessProgress_DoStop(Msg("{ Авторизуемся на сервере сертификатом\r\n" + certificate.Subject)))
            {
                return true;
            }

            if (connection.Authenticate(certificate))
            {
                return ProcessProgress_DoStop(Msg("} Авторизация прошла успешно!"));
            }
            else
            {
                ProcessProgress_Error(records.Count, prepared_records_count, Msg("} Неудачная авторизация!"));
                return true;
            }
        }

        /// <summary>
        /// A customer without id_Customer is inserted, and success is judged by whether Insert
        /// filled in the id. An existing customer is updated only when options.UpdateCustomer is
        /// set; otherwise the step returns false and the chain continues. Any failure or stop
        /// request falls through to the final return true.
        /// </summary>
        bool Prep_Customer_DoStop()
        {
            Customer cust = inspection.Customer;
            if (!ProcessProgress_DoStop(Msg(cust.ToReadableText("Организация-заказчик "))))
            {
                if (String.IsNullOrEmpty(cust.id_Customer))
                {
                    if (!ProcessProgress_DoStop(Msg("{ Регистрируем организацию-заказчик на сервере..")))
                    {
                        cust.Insert(connection);
                        
                        if (!String.IsNullOrEmpty(cust.id_Customer))
                        {
                            return ProcessProgress_DoStop(Msg("} Организация-заказчик зарегистрирована с id_MedicalCustomer=" + cust.id_Customer));
                        }
                        else
                        {
                            ProcessProgress_Error(records.Count, prepared_records_count, Msg("} Неудачное сохранение данных об организации-заказчике!"));
                        }
                    }
                }
                else
                {
                    if (!ProcessProgress_DoStop(Msg("Используем организацию-заказчика, уже зарегистрированую с id_MedicalCustomer=" + cust.id_Customer)))
                    {
                        if (!options.UpdateCustomer) return false;

                        if (!ProcessProgress_DoStop(Msg("{ Обновляем поля организации-заказчика на сервере..")))
                        {
                            if (cust.Update(connection))
                            {
                                return ProcessProgress_DoStop(Msg("} Организация-заказчик обновлена"));
                            }
                            else
                            {
                                ProcessProgress_Error(records.Count, prepared_records_count, Msg("} Неудачное обновление данных об организации-заказчике!"));
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Follows the customer pattern but has no update path. An inspection that already has an
        /// id is reused as is; otherwise Insert must set id_Inspection.
        /// </summary>
        bool Prep_Inspection_DoStop()
        {
            if (!ProcessProgress_DoStop(Msg("Осмотр \"{0}\"", inspection.Name)))
            {
                if (!String.IsNullOrEmpty(inspection.id_Inspection))
                {
                    return ProcessProgress_DoStop(Msg("Используем осмотр, уже зарегистрированый с id_MedicaInspection=" + inspection.id_Inspection));
                }
                else if (!ProcessProgress_DoStop(Msg("{ Регистрируем осмотр на сервере..")))
                {
                    inspection.Insert(connection);

                    if (!String.IsNullOrEmpty(inspection.id_Inspection))
                    {
                        return ProcessProgress_DoStop(Msg("} Осмотр зарегистрирован с id_MedicalInspection=" + inspection.id_Inspection));
                    }
                    else
                    {
                        ProcessProgress_Error(records.Count, prepared_records_count, Msg("} Неудачная сохранение данных об осмотре."));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Starts a server-side UpdateBeforeUsingIndexProcess for one field of the Record table and
        /// drives it with repeated PerformPortionOfTheProcess calls until IsFinished, reporting its
        /// log each round. The process is disposed in finally, whether it finished, a stop was
        /// requested or a call threw.
        /// </summary>
        bool Prep_RecordIndex_DoStop(String name)
        {
            UpdateBeforeUsingIndexProcess update =
                new UpdateBeforeUsingIndexProcess(connection.CreateTableIdentity(Record.TableName), name);

            ProcessInfo pi = connection.StartProcess(update);
            try
            {
                while (!(pi.IsFinished))
                {
                    pi = connection.PerformPortionOfTheProcess(pi.id_Process);

                    if (ProcessProgress_DoStop(Msg(ProcessBatchInsertLogText(pi)), pi.CurrentMilestounNumber, pi.FinalMilestounNumber))
                    {                        
                        return true;
                    }
                }                
            }
            finally
            {
                connection.DisposeProcess(pi.id_Process);
            }
            return false;
        }

        bool Prep_RecordIndexes_DoStop()
        {
            // The whole index step is skipped when options.CheckExistedRecords is off, the same
            // flag that enables the duplicate search in Prep_Record_DoStop.
            if (!options.CheckExistedRecords) return false;
            
            if (ProcessProgress_DoStop(Msg("Обновляем индексы для поиска совпадающих карт {"))) return true;

            // A stop requested while one index rebuilds ends that index and skips the rest.
            if (Prep_RecordIndex_DoStop("FirstName")) return true;
            if (Prep_RecordIndex_DoStop("MiddleName")) return true;
            if (Prep_RecordIndex_DoStop("LastName")) return true;
            
            return ProcessProgress_DoStop(Msg("Обновили индексы для поиска совпадающих карт  }"));
        }

        bool Prep_RecordPreStore_DoStop(int i, Record record, Record duplicate)
        {
            // Counts the record first, then builds its Row with the shared inspection temporarily
            // swapped in. The record's own inspection is restored in finally even if ToRow throws.
            // A duplicate passes its id to the record and row and marks the row as an update;
            // otherwise the row is new. Always returns false, because the stop results of the
            // progress calls here are ignored.
            prepared_records_count++;
            Row row;

            Inspection inspection_old = record.inspection;
            record.inspection = inspection;

            try
            {
                record.userId = connection.m_Permissions.id_User;
                if (duplicate != null) record.id = duplicate.id;
                row = record.ToRow();

                if (duplicate == null)
                {
                    row.isNew = true;
                }
                else
                {
                    row.id_Row = duplicate.id;
                    row.isNew = false;
                }                
            }
            finally
            {
                record.inspection = inspection_old;
            }

            if (duplicate != null)
            {
                ProcessProgress_DoStop(Msg("           данные добавлены в пакет импорта (id_Row={0})", row.id_Row));
            }
            else if (options.CheckExistedRecords)
            {
                ProcessProgress_DoStop(Msg("           данные добавлены в пакет импорта"));
            }

            rows_portion.Add(row);
            
            return false;
        }

        bool Prep_Record_DoStop(int i, Record record)
        {         
            // Without duplicate checking, the record becomes a new row. With checking: no matches
            // gives a new row; exactly one match with UpdateExistedRecords gives an update of that
            // record; matches with updates off are skipped silently; two or more matches are
            // skipped with a message. Skipped records add no row and are not counted.
            if (ProcessProgress_DoStop(Msg("{0}) {1}", 
                ((i + 1).ToString().PadLeft(4, ' ')),//i в 4 разряда с ведущими пробелами 
                record.FIO)
                )
                )
            {
                return true;
            }
                        
            if (options.CheckExistedRecords)
            {
                if (ProcessProgress_DoStop(Msg("     < ищем базе записи с таким же ФИО..")))
                {
                    return true;
                }

                List<Record> duplicates = Record.FindDuplicates(connection, record, inspection);

                if (ProcessProgress_DoStop(Msg("     > количество записей с таким же ФИО: {0}", (duplicates == null ? 0 : duplicates.Count))))
                {
                    return true;
                }

                if ((duplicates != null) && (duplicates.Count != 0))
                {
                    if (!options.UpdateExistedRecords) return false;

                    if (1 != duplicates.Count)
                    {
                        return (ProcessProgress_DoStop(Msg("   не могу понять что обновить")));
                    }
                    else
                    {
                        return Prep_RecordPreStore_DoStop(i, record, duplicates.First());
                    }
                }
            }

            return Prep_RecordPreStore_DoStop(i, record, null);
        }

        bool Store_RecordsPortion_DoStop()
        {
            // An empty portion only reports. Otherwise the batch is created for the table of the
            // first row, started and reported, then driven portion by portion until IsFinished and
            // disposed in finally. rows_portion is cleared only after completion.
            int count_portion = rows_portion.Count;

            if (0 == count_portion)
            {
                return ProcessProgress_DoStop(Msg("Не осталось записей для добавления.."));
            }                
            else 
            {
                if (ProcessProgress_DoStop(Msg("\r\nНачинаем добавление порции из {0} записей ..", count_portion)))
                {
                    return true;
                }
                
                using (BatchInsertUpdateProcess update =
                    new BatchInsertUpdateProcess(
                        connection.CreateTableIdentity(
                            rows_portion[0].Table
                        )
                        , rows_portion))
                {
                    update.maxChangePortion = maxChangePortion;
                    update.maxPortionSizeToExecute = maxPortionSizeToExecute;
                    ProcessInfo pi = connection.StartProcess(update);
                    try
                    {                        
                        if (ProcessProgress_DoStop(Msg(ProcessBatchInsertLogText(pi)), pi.CurrentMilestounNumber, pi.FinalMilestounNumber))
                        {
                            return true;
                        }

                        while (!(pi.IsFinished))
                        {
                            pi = connection.PerformPortionOfTheProcess(pi.id_Process);

                            if (ProcessProgress_DoStop(Msg(ProcessBatchInsertLogText(pi)), pi.CurrentMilestounNumber, pi.FinalMilestounNumber))
                            {
                                return true;
                            }
                        }                                                                                                                                    
                    }
                    finally
                    {
                        connection.DisposeProcess(pi.id_Process);
                    }
                }

                rows_portion.Clear();
                // Passing 10 of 10 makes pc1/pcm equal 1, so the write share of the current
                // portion counts as complete.
                return ProcessProgress_DoStop(Msg("\r\nДобавление порции из {0} записей завершено..", count_portion), 10, 10);
            }        
        }

        String ProcessBatchInsertLogText(ProcessInfo pi)
        {
            // The first log description gets the prefix " - " and the rest get three spaces, with
            // line breaks between items but none after the last. Items A and B give " - A", a
            // newline, then "   B". An empty log gives an empty string.
            StringBuilder result = new StringBuilder();
            int l = 0;
            foreach (LogItem li in pi.Log)
            {
                result.Append((l == 0) ? " - " : "   ");
                result.Append(li.Description);
                if (l != (pi.Log.Count - 1)) result.AppendLine();
                l++;
            }

            return result.ToString();
        }

        void ProcessException(Exception ex)
        {
            // Logs the exception, the connection info and the service URL, then reports a generic
            // error and the full exception text. It adds a hint about the URL and proxy for
            // UriFormatException, and about the proxy or service address for WebException protocol
            // errors whose message text contains 407 or 404.
            string errmess = "Ошибка при импорте";
            
            log.Error(errmess, ex);
            log.Debug("GetInfo() = " + connection.GetInfo());

            CPW.WEB.Kernel kernel = connection.kernel as CPW.WEB.Kernel;
            log.ErrorFormat("url=\"{0}\"", (kernel == null) ? "" : kernel.service.Url);

            ProcessProgress_Error(records.Count, prepared_records_count, Msg(errmess));
            ProcessProgress_Error(records.Count, prepared_records_count, Msg(ex.ToString()));

            if (ex is UriFormatException)
            {
                ProcessProgress_Error(records.Count, prepared_records_count, Msg("Проверьте правильность адреса web-сервиса и настройки прокси!"));
            }

            WebException wex = ex as WebException;
            if (wex != null)
            {
                log.ErrorFormat("e.Status=\"{0}\", e.Message=\"{1}\"", wex.Status, wex.Message);
                if ((wex.Status == WebExceptionStatus.ProtocolError) && wex.Message.Contains("407"))
                {
                    ProcessProgress_Error(records.Count, prepared_records_count, Msg("ошибка 407. Проверьте настройки прокси!"));
                    return;
                }
                if ((wex.Status == WebExceptionStatus.ProtocolError) && wex.Message.Contains("404"))
                {
                    ProcessProgress_Error(records.Count, prepared_records_count, Msg("ошибка 404. Проверьте правильность адреса web-сервиса"));
                    return;
                }
            }
        }

        public bool ProcessProgress_DoStop(IMessageBuilder mess, long pc1, long pcm)
        {
            long parts, partsm, c, cm;

            // Completed portions count all five units per record. The current portion counts its
            // preparing unit per record plus the write share scaled by pc1/pcm. For example, with
            // 2500 records, a limit of 1000, 1500 prepared and pc1/pcm = 3/6: parts is 1, partsm
            // is 500, cm is 12500, and c = 1000 + 4000 + 500 + 1000 = 6500. pcm must be non-zero,
            // because integer division by zero throws.
            parts = prepared_records_count / max_portion_to_save;
            partsm = prepared_records_count % max_portion_to_save;

            cm = (records.Count * (partPortionRead + partPortionWrite));
            c = (parts * max_portion_to_save) +
                (parts * max_portion_to_save * partPortionWrite) +
                (partsm) +
                (((partsm * partPortionWrite) * pc1) / pcm);

            FixMaxCurrent(ref cm, ref c);
            return base.ProcessProgress_DoStop(cm, c, mess);
        }

        void FixMaxCurrent(ref long new_max, ref long new_current)
        {
            // Clamps both values to be non-negative and keeps current at or below max before they
            // reach the base class.
            if (new_max < 0) new_max = 0;
            if (new_current < 0) new_current = 0;
            if (new_current > new_max) new_current = new_max;
        }

        public bool ProcessProgress_DoStop(IMessageBuilder mess)
        {
            long parts, partsm, c, cm;

            // Uses the same computation without the write share of the current portion. For
            // example, 1500 prepared of 2500 with a limit of 1000 gives 5500 of 12500.
            parts = prepared_records_count / max_portion_to_save;
            partsm = prepared_records_count % max_portion_to_save;

            cm = (records.Count * (partPortionRead + partPortionWrite));
            c = (parts * max_portion_to_save) +
                (parts * max_portion_to_save * partPortionWrite) +
                (partsm);

            FixMaxCurrent(ref cm, ref c);
            return base.ProcessProgress_DoStop(cm, c, mess);
        }        
    }
}
