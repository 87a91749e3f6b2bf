/*
 * Tests certificate-based upload of a content file's customer, inspection and staff cards to a
 * server reached through a file: address backed by a temporary XML store. TestCertificate, shared
 * across the class as a fixture, makes a self-signed certificate with openssl and imports it and
 * its key into the current user's store. It removes both after the tests. Each upload test builds
 * content with Content, signs in with Connect, and runs UploadProcess through Upload, which either
 * starts a new inspection or takes one from a chooser callback. Results are checked over a fresh
 * connection with the same finder methods the application uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CPW.API;
using Xunit;

namespace meo.Tests
{
    /// <summary>
    /// A certificate with its private key in the user's store (Mono: openssl makes it, certmgr
    /// imports the key), removed with its key after the tests.
    /// </summary>
    public class TestCertificate : IDisposable
    {
        /// <summary>
        /// This is the store's own instance, found again by thumbprint after the key import, not
        /// the one loaded from the pfx file.
        /// </summary>
        public readonly X509Certificate2 Certificate;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "meo-cert-" + Guid.NewGuid().ToString("N"));

        public TestCertificate()
        {
            // Now and then Mono does not find the imported key of a new certificate (about one key
            // in thirty): that certificate is removed and another one made.
            for (Certificate = Make(); !Certificate.HasPrivateKey || Certificate.GetRSAPrivateKey() == null; Certificate = Make())
                Dispose();
        }

        private X509Certificate2 Make()
        {
            Directory.CreateDirectory(dir);
            string key = Path.Combine(dir, "key.pem"), cer = Path.Combine(dir, "cert.pem"), pfx = Path.Combine(dir, "cert.pfx");
            // Makes a 2048-bit RSA key with no passphrase (-nodes) and a self-signed certificate
            // valid for two days, both written as PEM files.
            Run("openssl", "req -x509 -utf8 -newkey rsa:2048 -nodes -days 2 -subj \"/CN=Upload Tester/O=meo tests\" -keyout \"" + key + "\" -out \"" + cer + "\"");
            // Bundles the key and certificate into a PKCS#12 file under password pw, using SHA1
            // and 3DES protection.
            Run("openssl", "pkcs12 -export -in \"" + cer + "\" -inkey \"" + key + "\" -out \"" + pfx + "\" -passout pass:pw -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // The certificate is added to the store first. certmgr then imports its private key in
            // a separate step.
            store.Add(new X509Certificate2(pfx, "pw"));
            store.Close();
            Run("certmgr", "-importKey -c -p pw My \"" + pfx + "\"");

            // The thumbprint is taken from the PEM file. It matches the stored copy because both
            // hold the same certificate.
            string thumbprint = new X509Certificate2(cer).Thumbprint;
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2 certificate = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false)[0];
            store.Close();
            return certificate;
        }

        private static void Run(string file, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                // A nonzero exit code fails with the command line and all the captured output, so
                // a missing or failing tool shows why.
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(file + " " + args + ": " + output);
            }
        }

        public void Dispose()
        {
            // Mono keeps the key pair certmgr imported in a file named after its container.
            RSACryptoServiceProvider key = Certificate.PrivateKey as RSACryptoServiceProvider;
            string keypairs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "keypairs");
            if (key != null && Directory.Exists(keypairs))
            {
                // Deletes every keypair file whose name contains the container name, so the key
                // does not outlive its certificate.
                foreach (string file in Directory.GetFiles(keypairs, "*" + key.CspKeyContainerInfo.KeyContainerName + "*"))
                    File.Delete(file);
            }
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(Certificate);
            store.Close();
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// The upload of a file's customer and cards by UploadProcess, as SelectCustomer.Upload
    /// runs it after the customer and inspection are chosen, to a КриптоВеб server at a file: address.
    /// </summary>
    public class UploadTests : IClassFixture<TestCertificate>, IDisposable
    {
        private readonly X509Certificate2 certificate;
        /// <summary>
        /// Each test gets its own XML store file. Connect uses its file: URI as the service
        /// address, and Dispose deletes it, so each test sees only what it uploaded itself.
        /// </summary>
        private readonly string storeFile = Path.Combine(Path.GetTempPath(), "meo-cpw-" + Guid.NewGuid().ToString("N") + ".xml");

        public UploadTests(TestCertificate cert)
        {
            certificate = cert.Certificate;
        }

        public void Dispose()
        {
            File.Delete(storeFile);
        }

        /// <summary>
        /// The page's content ("meo" JSON) with one customer and cards given as "Last First Middle[:snils]".
        /// </summary>
        private static string Content(string okved, params string[] cards)
        {
            var customer = new Dictionary<string, object>
            {
                { "title", "ООО \"Ромашка\"" }, { "ogrn", "1027700000001" }, { "okved", okved }, { "budget", "0" },
                { "address", "г. Тула, ул. Мира, 1" }, { "head_name", "Иванова А.А." }
            };
            var staff = new Dictionary<string, object>();
            for (int i = 0; i < cards.Length; i++)
            {
                // The text before a colon splits on spaces into last, first and middle names, so
                // each card needs exactly three words. The text after the colon becomes the snils.
                // For example, "Last First Middle:111" gives snils "111", and a card without a
                // colon gets an empty one.
                string[] fio = cards[i].Split(':')[0].Split(' ');
                // Staff rows are keyed "1", "2", "3" and so on by position, as in the file format.
                staff.Add((i + 1).ToString(), new Dictionary<string, object>
                {
                    { "last_name", fio[0] }, { "first_name", fio[1] }, { "middle_name", fio[2] }, { "sex", "м" },
                    { "birthday", "01.02.1980" }, { "snils", cards[i].Contains(":") ? cards[i].Split(':')[1] : "" },
                    { "issues", new object[0] }, { "works", new object[0] }
                });
            }
            var meo = new Dictionary<string, object>
            {
                { "tables", new Dictionary<string, object>() },
                { "data", new Dictionary<string, object> { { "MedicalCustomer", new Dictionary<string, object> { { "1", customer } } }, { "Staff", staff } } }
            };
            return JsonHelper.CreateSerializer().Serialize(meo);
        }

        /// <summary>
        /// A connection from the settings, signed in with the certificate (SafePrepareAuthenticatedConnection).
        /// </summary>
        private Connection Connect()
        {
            // The settings point the connection at the temporary store and carry the fixture's
            // certificate.
            Settings settings = new Settings { UrlService = new Uri(storeFile).AbsoluteUri, Certificate = certificate };
            Connection connection = settings.PrepareConnectionToOpen(null);
            // The test fails at once if the server refuses the certificate.
            Assert.True(connection.Authenticate(settings.Certificate));
            return connection;
        }

        /// <summary>
        /// Uploads the content with the options; choose gives the inspection the user picked (null:
        /// a new customer with a new inspection, as UCSelectCustomer.DataSave builds it).
        /// </summary>
        private UploadProcess Upload(string content, UploadOptionsWithInspection options, Func<Connection, Customer, Inspection> choose = null)
        {
            Connection connection = Connect();
            UploadPortion portion = MeoDataHelper.GetToUpload(content);
            if (choose == null)
            {
                // A fresh inspection is set up for import and tied to the customer parsed from the
                // file.
                options.inspection = new Inspection();
                options.inspection.InitFieldsForImport();
                options.inspection.Customer = portion.inspection.Customer;
            }
            else
            {
                options.inspection = choose(connection, portion.inspection.Customer);
            }
            portion.options = options;
            // CopyFromSelected copies the chosen inspection into the portion's own inspection, so
            // the cards are uploaded under the customer and inspection decided above.
            portion.inspection.CopyFromSelected(options.inspection);

            UploadProcess process = new UploadProcess(connection.WhoAmICertificate(), connection, portion);
            // These small limits make even two or three cards pass through more than one save and
            // execute portion.
            process.max_portion_to_save = 2;
            process.maxPortionSizeToExecute = 1;
            process.Do();
            return process;
        }

        private static Customer ServerCustomer(Connection connection, Customer fromFile)
        {
            // Single() fails the test unless exactly one server customer is found as a duplicate
            // of the file's customer.
            return Customer.FindDuplicates(connection, fromFile).Single();
        }

        /// <summary>
        /// The customer's only inspection on the server, with the customer set as the dialog sets it.
        /// </summary>
        private static Inspection ExistingInspection(Connection connection, Customer fromFile)
        {
            Customer customer = ServerCustomer(connection, fromFile);
            // Single() also requires the customer to have exactly one inspection, which holds
            // after a first upload.
            Inspection inspection = Inspection.CreateFromRow(Inspection.FindRowsForCustomer(connection, customer.id_Customer).Single());
            inspection.Customer = customer;
            return inspection;
        }

        private static List<Record> Cards(Connection connection, Inspection inspection, string fio)
        {
            string[] parts = fio.Split(' ');
            Record r = new Record { lastName = parts[0], firstName = parts[1], middleName = parts[2] };
            // A null result from FindDuplicates becomes an empty list, so callers can count it or
            // assert on it.
            return Record.FindDuplicates(connection, r, inspection) ?? new List<Record>();
        }

        [Fact]
        public void CardCopy_HasItsOwnPassport()
        {
            Record card = new Record { passport = new meo.xml.passport { number = "1" } };
            // Changing the copy's passport must leave the original untouched, which holds only if
            // the copy constructor gives the copy its own passport object.
            new Record(card).passport.number = "2";
            Assert.Equal("1", card.passport.number);
        }

        [Fact]
        public void NewCustomer_RegistersCustomerInspectionAndAllCards()
        {
            string content = Content("10.11", "Иванов Иван Иванович", "Петров Пётр Петрович", "Сидоров Сидор Сидорович");

            UploadProcess process = Upload(content, new UploadOptionsWithInspection());

            // All three cards are prepared, because a new inspection has no existing cards to
            // match.
            Assert.Equal(3, process.prepared_records_count);
            Connection connection = Connect();
            Customer fromFile = MeoDataHelper.GetToUpload(content).inspection.Customer;
            bool autoUpdate = false;
            // CompareCustomers returns an empty string here, meaning the server's customer holds
            // the same fields as the file's.
            Assert.Equal("", Customer.CompareCustomers(fromFile, ServerCustomer(connection, fromFile), ref autoUpdate));
            Inspection inspection = ExistingInspection(connection, fromFile);
            foreach (string fio in new[] { "Иванов Иван Иванович", "Петров Пётр Петрович", "Сидоров Сидор Сидорович" })
            {
                Record card = Cards(connection, inspection, fio).Single();
                Assert.Equal(inspection.id_Inspection, card.inspection.id_Inspection);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ExistingCustomer_IsKeptOrUpdatedAndGetsANewInspection(bool updateCustomer)
        {
            // The first upload creates the customer with OKVED 10.11 and its first inspection.
            Upload(Content("10.11", "Иванов Иван Иванович"), new UploadOptionsWithInspection());

            // The file now has another OKVED; the user picks the server's customer and a new inspection.
            string content = Content("47.91", "Петров Пётр Петрович");
            Upload(content, new UploadOptionsWithInspection { UpdateCustomer = updateCustomer }, (connection, fromFile) =>
            {
                Customer selected = ServerCustomer(connection, fromFile);
                Inspection inspection = new Inspection();
                inspection.InitFieldsForImport();
                if (updateCustomer)
                    fromFile.id_Customer = selected.id_Customer;
                inspection.Customer = updateCustomer ? fromFile : selected;
                return inspection;
            });

            Connection c = Connect();
            Customer customer = ServerCustomer(c, MeoDataHelper.GetToUpload(content).inspection.Customer);
            // Either way one customer remains. With updating, its OKVED becomes 47.91; without it,
            // it stays 10.11. In both cases the customer now has two inspections.
            Assert.Equal(updateCustomer ? "47.91" : "10.11", customer.OKVED);
            Assert.Equal(2, Inspection.FindRowsForCustomer(c, customer.id_Customer).Count);
        }

        [Fact]
        public void AnotherCustomerChosenInTheDialog_ForgetsTheFieldUpdateOfTheFirst()
        {
            // the server holds the file's customer as it is and, under the same name, one with another OKVED
            Upload(Content("10.11", "Иванов Иван Иванович"), new UploadOptionsWithInspection());
            // With no chooser, this upload adds a new customer, so the server holds two customers
            // under the same name.
            Upload(Content("47.91", "Петров Пётр Петрович"), new UploadOptionsWithInspection());

            using (var dialog = new meo.Forms.UCSelectCustomer())
            {
                // DataLoad must return true for the dialog to offer both server customers for the
                // file's customer.
                Assert.True(dialog.DataLoad(MeoDataHelper.GetToUpload(Content("10.11")).inspection.Customer, Connect()));
                var customers = (System.Windows.Forms.ListBox)dialog.Controls.Find("lbCustomers", true).Single();
                // Selecting index 0 and then 1 acts like the user switching to the second
                // customer. DataSave must not carry over an update choice made for the first.
                customers.SelectedIndex = 0;
                customers.SelectedIndex = 1;
                var options = new UploadOptionsWithInspection();
                dialog.DataSave(options);
                Assert.Equal("47.91", dialog.SelectedCustomer.OKVED);
                Assert.False(options.UpdateCustomer);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CardsWithDuplicates_OneIsUpdatedOrSkipped_SeveralAreSkipped_NoneIsAdded(bool updateExisted)
        {
            // The server now holds one card with snils 111 and two identical cards under the
            // second name.
            Upload(Content("10.11", "Иванов Иван Иванович:111", "Петров Пётр Петрович", "Петров Пётр Петрович"), new UploadOptionsWithInspection());

            // With the check on, the card with one match is updated or skipped, the name with two
            // matches is skipped, and the new name is uploaded.
            UploadProcess process = Upload(Content("10.11", "Иванов Иван Иванович:222", "Петров Пётр Петрович", "Сидоров Сидор Сидорович"),
                new UploadOptionsWithInspection { CheckExistedRecords = true, UpdateExistedRecords = updateExisted },
                ExistingInspection);

            // Prepared cards are the new card plus the single-match card when updating is on,
            // giving 2 with updating and 1 without.
            Assert.Equal(updateExisted ? 2 : 1, process.prepared_records_count);
            Connection connection = Connect();
            Inspection inspection = ExistingInspection(connection, MeoDataHelper.GetToUpload(Content("10.11")).inspection.Customer);
            Assert.Equal(updateExisted ? "222" : "111", Cards(connection, inspection, "Иванов Иван Иванович").Single().snils);
            // Still two cards under this name, so no third copy was added.
            Assert.Equal(2, Cards(connection, inspection, "Петров Пётр Петрович").Count);
            Assert.Single(Cards(connection, inspection, "Сидоров Сидор Сидорович"));
        }
    }
}
