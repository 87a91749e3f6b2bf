/*
 * Runs a certificate login on a server connection as a long-running task and keeps the outcome in
 * OkAuthorized. Do reports a start message and listens to the connection's Progress event only
 * while Authenticate runs. It then reports success or failure from the result. Each server
 * progress message increments progress_count and is forwarded as one more progress step.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using GALRIRIX.Common;
using CPW.API;

namespace meo
{
    /**
     * Задача, которая выполняет авторизацию на сервере
     */
    public class AuthorizationProcess : LongProcess
    {
        /// <summary>
        /// Переданный сертификат
        /// </summary>
        protected X509Certificate2 certificate;

        /// <summary>
        /// Соединение с сервером
        /// </summary>
        protected Connection connection;

        /// <summary>
        /// Счетчик шагов для прогресса (поскольку шагов может быть очень много)
        /// </summary>
        private int progress_count;

        /// <summary>
        /// Kept in a field so that the delegate instance Do adds to the event is the same one it
        /// later removes.
        /// </summary>
        private Connection.OnProgress connection_progress_handler;

        public bool OkAuthorized { get; private set; }

        /// <summary>
        /// Создает задачу авторизации сертификатом
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="_connection"></param>
        public AuthorizationProcess(X509Certificate2 cert, Connection _connection)
        {
            certificate = cert;
            connection = _connection;
            OkAuthorized = false;
            connection_progress_handler = new Connection.OnProgress(connection_Progress);
        }


        /// <summary>
        /// Больше всего эта задача похожа метод Main в консольном приложении!
        /// </summary>
        public override void Do()
        {
            ProcessProgress_Start(5, Msg("{ Авторизуемся на сервере сертификатом\r\n" + certificate.Subject));

            // Subscribed only around Authenticate. The finally block detaches it even when
            // Authenticate throws, so later progress from this connection no longer reaches this
            // task.
            connection.Progress += connection_progress_handler;

            try
            {
                OkAuthorized = connection.Authenticate(certificate);
            }
            catch (Exception e)
            {
                log.Error("Authenticated failed", e);
                ProcessProgress_Error(5, 5, Msg("Ошибка при аутентификации: " + e.ToString()));
            }
            finally
            {
                connection.Progress -= connection_progress_handler;
            }

            // If Authenticate threw, OkAuthorized is still false here, so two errors are reported:
            // one with the exception text, then one for the failed login.
            if (OkAuthorized)
                ProcessProgress_Finish(5, 5, Msg("} Авторизация прошла успешно!"));
            else
                ProcessProgress_Error(5, 5, Msg("} Неудачная авторизация!"));
        }

        private void connection_Progress(string msg_txt)
        {
            progress_count += 1;
            ProcessProgress_DoStop(5, progress_count, Msg(msg_txt));
        }

        /// <summary>
        /// Do's messages contain literal braces such as "{ Авторизуемся". A call with a single
        /// argument binds to this overload rather than the params one, so the text never goes
        /// through string.Format, which would throw FormatException on those braces.
        /// </summary>
        protected GALRIRIX.Common.IMessageBuilder Msg(string msg)
        {
            return new StringMessageBuilder(msg);
        }

        protected GALRIRIX.Common.IMessageBuilder Msg(string m, params object[] p)
        {
            return new StringMessageBuilder(string.Format(m, p));
        }
    }

}
