/*
 * Starts the Windows Forms application as a single instance, guarded by a named system mutex.
 * Before the main form is created, it sets up log4net so the log file lands in the roaming
 * application data folder, hooks global exception handlers, and points several static paths at
 * application data, the temp folder or the executable's folder. It then hands an optional file
 * name from the command line to the main form and runs the message loop. Failures during startup,
 * on the UI thread and in the app domain all pass through ProcessException for logging before the
 * user sees them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository.Hierarchy;

using GALRIRIX.Common;

using meo.Forms;

namespace meo
{
    static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// Used only in the startup log message.
        /// </summary>
        private const string ExeFileName = "meo.exe";
        /// <summary>
        /// Another process that opens the same name gets the same kernel object, so a second
        /// instance finds it already held.
        /// </summary>
        private const string txtSingletonMutexName = "MeoSingleton";
        /// <summary>
        /// Command-line switch, matched exactly; FileNameToOpen also skips it.
        /// </summary>
        private const string with_local_html_option_name = "--debug-local";

        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // The mutex is created unowned, so this process owns it only once WaitOne succeeds.
            using (Mutex singletone_mutex = new Mutex(false, txtSingletonMutexName))
            {
                // Waits up to 300 ms. The early return happens before the try, so ReleaseMutex
                // never runs on a mutex this process does not own, which would throw.
                if (singletone_mutex.WaitOne(300) == false)
                {
                    MessageBox.Show(String.Format("Уже запущен экземпляр программы {0}.\n\nЗапуск нескольких экземпляров одновременно невозможен!", Application.ProductName));
                    return;
                }
                try
                {
                    // Runs first so that every later log call, including those from
                    // ProcessException, goes to the relocated file.
                    ConfigureLog4net();
                    log.InfoFormat("started {0}", ExeFileName);

                    try
                    {
                        // Makes HttpWebRequest send request bodies without first waiting for a
                        // 100-Continue reply.
                        ServicePointManager.Expect100Continue = false;
                        SetGlobalExceptionHandlers();

                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);

                        // If AppDataPath is empty, Path.Combine returns the second argument
                        // unchanged, so these names stay relative.
                        Settings.config_file = Path.Combine(AppDataPath, Settings.config_file);
                        NewsHelper.distr_folder = Path.Combine(AppDataPath, NewsHelper.distr_folder);
                        UploadProcess.LoadStaticOptions();

                        PrintHelper.PathToGeneratedFiles = Path.GetTempPath();
                        // Without the switch, the html and template paths point at release
                        // locations. For example, C:\App\meo.exe gives C:\App\tpl\ for templates.
                        // With the switch, both keep their defaults.
                        if (!UseLocalHtml(args))
                        {
                            UCBrowser.relative_path_to_index_html = @"html\index.html";
                            PrintHelper.PathToTemplates = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), @"tpl\");
                        }

                        var main_form = new Main();

                        // For args {"--debug-local", "a.meo"} this gives "a.meo". For no args it
                        // gives null, and the form gets nothing.
                        string file_name = FileNameToOpen(args);
                        if (!String.IsNullOrEmpty(file_name))
                        {
                            main_form.FileToOpen_OnDocumentCompleted = file_name;
                        }

                        Application.Run(main_form);
                    }
                    catch (Exception ex)
                    {
                        // Logs the error, shows it, and then falls through to the finally, which
                        // releases the mutex.
                        ProcessException(ex);
                        Alert.ShowErrorBox(null, ex);
                    }
                }
                finally
                {
                    singletone_mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>Файл первый, который не option</summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static string FileNameToOpen(string[] args)
        {
            // Any argument other than the switch counts as a file name, including other
            // option-like strings.
            return args.FirstOrDefault(s => { return s != with_local_html_option_name; });
        }

        /// <summary>Можно ли использовать локальный html (не из релизной директории со свежим html-ом)</summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static bool UseLocalHtml(string[] args)
        {
            return args.Contains(with_local_html_option_name);
        }

        /// <summary>
        /// Возвращает путь к папке С:\Users\текущий_юзер\AppData\Roaming\Selnoria\Meo. Все данные по новому должны сохраняться в эти папке
        /// </summary>
        private static string AppDataPath
        {
            get
            {
                // Computed again on every access. It yields an empty string when the folder is
                // missing or cannot be resolved.
                string appdata_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (!String.IsNullOrEmpty(appdata_path) && Directory.Exists(appdata_path))
                {
                    return Path.Combine(appdata_path, @"Selnoria\Meo");
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Destination folder for a log file is changed to new background and destination/log file name corrected 
        /// </summary>
        private static void ConfigureLog4net()
        {
            // Load configuration
            XmlConfigurator.Configure();

            // configure destination directory for a log file
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();
            // Only the first root appender is examined. If it is not a FileAppender, the
            // configured location stays.
            if (hierarchy.Root.Appenders.Count > 0)
            {
                FileAppender log_file_appender = hierarchy.Root.Appenders[0] as FileAppender;
                // Skips the move when AppDataPath is empty or the log already lies under it, so repeated starts
                // do not re-activate the appender.
                if (log_file_appender != null && !String.IsNullOrEmpty(AppDataPath) &&
                    !Path.GetFullPath(log_file_appender.File).StartsWith(Path.GetFullPath(AppDataPath))) 
                {
                    string log_directory = AppDataPath;
                    if (!Directory.Exists(log_directory))
                    {
                        Directory.CreateDirectory(log_directory);
                    }

                    // Keeps just the file name, so logs\meo.log becomes <AppDataPath>\meo.log.
                    string log_file = Path.Combine(log_directory, Path.GetFileName(log_file_appender.File));
                    log_file_appender.File = log_file;
                    // Changing File has no effect until ActivateOptions reopens the appender on
                    // the new path.
                    log_file_appender.ActivateOptions();
                }
            }
        }

        #region Global exception handlers from scratch

        private static void SetGlobalExceptionHandlers()
        {
            // Application.ThreadException covers exceptions on the UI thread.
            // AppDomain.UnhandledException covers the rest.
            Application.ThreadException += new ThreadExceptionEventHandler(OnThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
        }

        private static void OnThreadException(object sender, ThreadExceptionEventArgs thread_ex_args) 
        {
            try
            {
                Exception ex = thread_ex_args.Exception;
                ProcessException(ex);

                // An inner ArgumentException that mentions maxJsonLength gets a dedicated size
                // message. Everything else gets the generic error box.
                if (ex.InnerException is ArgumentException && ex.InnerException.Message.Contains("maxJsonLength"))
                {
                    Alert.Error(null, "Размер ваших данных превысил допустимый размер для данной программы!", ex.InnerException);
                }
                else
                {
                    Alert.ShowErrorBox(null, ex);
                }
            }
            catch (Exception fatal_exception)
            {
                // If logging or displaying the error throws, that exception is reported as fatal
                // and the application exits regardless.
                try
                {
                    ProcessException(fatal_exception);
                    Alert.Error(null, "Фатальная ошибка", fatal_exception);
                }
                finally { Application.Exit(); }
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs t)
        {
            try
            {
                // A non-Exception ExceptionObject makes this cast throw, and that case lands in
                // the catch below.
                Exception ex = (Exception)t.ExceptionObject;
                ProcessException(ex);

                // The full exception text appears in a plain message box before the Alert box.
                MessageBox.Show(ex.ToString());

                Alert.ShowErrorBox(null, ex);
            }
            catch (Exception fatal_exception)
            {
                try
                {
                    ProcessException(fatal_exception);
                    Alert.Error(null, "Фатальная ошибка", fatal_exception);
                }
                finally { Application.Exit(); }
            }
        }

        /// <summary>
        /// Logs the message and stack trace of the exception and of its direct inner exception
        /// only. Deeper nested exceptions are not written.
        /// </summary>
        private static void ProcessException(Exception e)
        {
            log.Error(e.Message);
            log.Error(e.StackTrace);

            if (e.InnerException != null)
            {
                log.Error(e.InnerException.Message);
                log.Error(e.InnerException.StackTrace);
            }
        }
       #endregion
    }
}
