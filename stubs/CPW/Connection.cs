// Stands in for the КриптоВеб client library (CPW): the client's connection to the КриптоВеб
// server — sign-in by certificate, the extra tables' rows, the server's long processes.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CPW.API.Domain.Base;
using CPW.Extra;
using CPW.Kernel;
using CPW.Kernel.CustomFilter;

namespace CPW.API
{
    public class Connection
    {
        public delegate void OnProgress(string message);

        /// <summary>
        /// Messages about the sign-in as it goes.
        /// </summary>
        public event OnProgress Progress;

        public readonly KernelBase kernel;

        /// <summary>
        /// The signed-in user's rights; set by Authenticate.
        /// </summary>
        public Permissions m_Permissions;

        private X509Certificate2 certificate;
        private User user;

        public Connection(KernelBase kernel)
        {
            this.kernel = kernel;
        }

        public static void ShowProgress(OnProgress p, string message)
        {
            if (p != null)
                p(message);
        }

        /// <summary>
        /// Signs in: the server's challenge is signed with the certificate's private key and the
        /// server checks the signature and the certificate's validity. A refused sign-in throws.
        /// </summary>
        public bool Authenticate(X509Certificate2 cert)
        {
            ShowProgress(Progress, "Запрашиваем у сервера строку для подписи");
            byte[] challenge = kernel.Call(s => s.GetChallenge());

            ShowProgress(Progress, "Подписываем её закрытым ключом сертификата");
            RSA key = cert.HasPrivateKey ? cert.GetRSAPrivateKey() : null;
            if (key == null)
                throw new CryptographicException("Нет закрытого ключа RSA сертификата " + cert.Subject);
            byte[] signature = key.SignData(challenge, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

            ShowProgress(Progress, "Передаём серверу сертификат и подпись");
            User u = kernel.Call(s => s.Authenticate(cert.RawData, challenge, signature));

            certificate = cert;
            user = u;
            m_Permissions = new Permissions { id_User = u.id_User };
            ShowProgress(Progress, string.Format("Вход выполнен: пользователь \"{0}\", абонент \"{1}\"", u.Name, u.Client.Name));
            return true;
        }

        public X509Certificate2 WhoAmICertificate()
        {
            return certificate;
        }

        public User WhereAmI()
        {
            return kernel.Call(s => s.WhereAmI());
        }

        /// <summary>
        /// What the client knows of the connection (no request to the server).
        /// </summary>
        public string GetInfo()
        {
            CPW.WEB.Kernel web = kernel as CPW.WEB.Kernel;
            return string.Format("url=\"{0}\", proxy={1}, user=\"{2}\", id_User={3}, certificate={4}",
                (web == null) ? "" : web.service.Url,
                (web == null || web.service.Proxy == null) ? "нет" : "есть",
                (user == null) ? "" : user.Name,
                (m_Permissions == null) ? "" : m_Permissions.id_User,
                (certificate == null) ? "" : certificate.Thumbprint);
        }

        private class SearchIndexCachingScope : IDisposable
        {
            private readonly Connection connection;

            public SearchIndexCachingScope(Connection connection)
            {
                this.connection = connection;
            }

            public void Dispose()
            {
                connection.StopSearchIndexCaching();
            }
        }

        /// <summary>
        /// Lets the server keep the tables it searches in memory until the result is disposed.
        /// </summary>
        public IDisposable SearchIndexCaching()
        {
            StartSearchIndexCaching();
            return new SearchIndexCachingScope(this);
        }

        public void StartSearchIndexCaching()
        {
            kernel.Call(s => s.SetCaching(true));
        }

        public void StopSearchIndexCaching()
        {
            kernel.Call(s => s.SetCaching(false));
        }

        public TableIdentity CreateTableIdentity(string tableName)
        {
            return kernel.Call(s => s.OpenTable(tableName));
        }

        public TableIdentity CreateTableIdentity(TableIdentity table)
        {
            return CreateTableIdentity(table.Name);
        }

        public ProcessInfo StartProcess(Process process)
        {
            return kernel.Call(s => s.StartProcess(process));
        }

        public ProcessInfo PerformPortionOfTheProcess(string id_Process)
        {
            return kernel.Call(s => s.PerformPortion(id_Process));
        }

        public void DisposeProcess(string id_Process)
        {
            kernel.Call(s => s.DisposeProcess(id_Process));
        }

        public IRowSet GetExtraRows(string tableName)
        {
            return kernel.Call(s => s.GetRows(tableName, new Condition[0]));
        }

        public IRowSet GetExtraRows(ExtraRowConditions conditions)
        {
            return kernel.Call(s => s.GetRows(conditions.TableName, conditions.Conditions));
        }

        public ExtraRowConditions CreateExtraRowConditions(string tableName, Condition[] conditions)
        {
            return new ExtraRowConditions { TableName = tableName, Conditions = conditions };
        }

        /// <summary>
        /// Returns the id the server gave the new row.
        /// </summary>
        public string InsertExtraRow(Row row)
        {
            return kernel.Call(s => s.Insert(row));
        }

        /// <summary>
        /// Sets the row's fields; false when the table has no row with its id_Row.
        /// </summary>
        public bool UpdateExtraRow(Row row)
        {
            return kernel.Call(s => s.Update(row));
        }
    }
}
