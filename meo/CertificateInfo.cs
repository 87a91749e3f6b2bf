/*
 * Extracts short display names from a certificate's Subject distinguished name. The user name is
 * the value after the first "CN=" and the organization is the value after the first "O=". Each
 * value is cut at the first comma or semicolon; for example, "CN=User, O=Org" gives "User" and
 * "Org".
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

namespace meo
{
    public class CertificateInfo
    {
        public static string CertificateUserToString(X509Certificate2 certificate)
        {
            string subject = certificate.Subject;
            string sign = "CN=";
            int i = subject.IndexOf(sign);
            // Without "CN=" the whole Subject is returned, whereas the organization lookup returns
            // a fixed "Без организации" text when "O=" is missing.
            if (-1 == i)
                return subject;
            string r = subject.Substring(i + sign.Length);
            int j = r.IndexOfAny(new char[]{',',';'});
            if (-1 != j)
                return r.Substring(0, j);
            return r;
        }

        public static string CertificateClientToString(X509Certificate2 certificate)
        {
            string subject = certificate.Subject;
            string sign = "O=";
            int i = subject.IndexOf(sign);
            if (-1 == i)
                return "Без организации";

            string r = subject.Substring(i + sign.Length);
            int j = r.IndexOfAny(new char[] { ',', ';' });
            if (-1 != j)
                return r.Substring(0, j);
            return r;
        }
    }
}
