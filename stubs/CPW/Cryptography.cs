// Stands in for the КриптоВеб client library (CPW): the certificates of the current user that can
// sign in to КриптоВеб.
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace CPW.Cryptography
{
    public static class Instance
    {
        /// <summary>
        /// Personal certificates (CurrentUser, My) that have a private key.
        /// </summary>
        public static IEnumerable<X509Certificate2> GetPersonalCertificatesWithPrivateKey()
        {
            List<X509Certificate2> result = new List<X509Certificate2>();
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    if (cert.HasPrivateKey)
                        result.Add(cert);
                }
            }
            finally
            {
                store.Close();
            }
            return result;
        }

        /// <summary>
        /// The same certificates, only those whose chain verifies.
        /// </summary>
        public static IEnumerable<X509Certificate2> GetTrustedPersonalCertificatesWithPrivateKey()
        {
            List<X509Certificate2> result = new List<X509Certificate2>();
            foreach (X509Certificate2 cert in GetPersonalCertificatesWithPrivateKey())
            {
                if (cert.Verify())
                    result.Add(cert);
            }
            return result;
        }
    }
}
