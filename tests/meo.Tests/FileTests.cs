/*
 * Tests the two exchange formats against real files in a temporary directory. The directory is
 * made in the constructor and removed recursively in Dispose, so no file outlives a test. The .mee
 * tests write content with MeoDataHelper.WriteMee. Some then open the result as a
 * System.IO.Packaging package and overwrite one part before ReadMee reads it back and reports,
 * through its ref flag, whether content and checksum agree. The .mec test turns content into a
 * contingent list, writes and reads the list, and merges it into empty content to see which fields
 * survive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using Xunit;

namespace meo.Tests
{
    /// <summary>
    /// Exchange files: .mee (content with a checksum) and .mec (contingent list for estimation).
    /// </summary>
    public class FileTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form, 32 hex digits without dashes, gives each test instance its own
        /// directory, so tests running side by side never share files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "meo-files-" + Guid.NewGuid().ToString("N"));

        public FileTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The content has the JSON shape the readers expect: a "data" object keyed by table name,
        /// each row keyed by its ID, and staff cards that hold issue and work lists.
        /// </summary>
        const string MeoContent =
            "{\"tables\":{},\"data\":{" +
            "\"MedicalCustomer\":{\"1\":{\"ID\":\"1\",\"title\":\"ООО «Ромашка»\",\"ogrn\":\"1027700000001\",\"okved\":\"10.1\",\"budget\":\"1\"}}," +
            "\"Staff\":{\"1\":{\"ID\":\"1\",\"last_name\":\"Иванова\",\"sex\":\"f\",\"birthday\":\"05.03.1980\",\"experience\":\"24\"," +
            "\"speciality\":\"Сварщик\",\"issues\":[{\"id\":null,\"number\":\"1.2.\"}],\"works\":[{\"id\":null,\"number\":\"4.\"}]}}}}";

        [Fact]
        public void Mee_RoundTripKeepsContentAndItsChecksum()
        {
            string file = Path.Combine(dir, "order.mee");
            MeoDataHelper.WriteMee(MeoContent, file);

            // The flag starts false, so the assertion below can pass only if ReadMee set it.
            bool checksum_ok = false;
            Assert.Equal(MeoContent, MeoDataHelper.ReadMee(file, ref checksum_ok));
            Assert.True(checksum_ok);
        }

        [Fact]
        public void Mee_ChangedContentFailsChecksum()
        {
            string file = Path.Combine(dir, "changed.mee");
            MeoDataHelper.WriteMee(MeoContent, file);
            // Opening the part's stream with FileMode.Create truncates it, so the changed bytes
            // fully replace the content while the stored checksum part stays as WriteMee wrote it.
            using (Package package = Package.Open(file, FileMode.Open))
            using (Stream part = package.GetPart(PackUriHelper.CreatePartUri(new Uri("content.meo", UriKind.Relative))).GetStream(FileMode.Create))
            {
                byte[] changed = Encoding.UTF8.GetBytes(MeoContent.Replace("Иванова", "Петрова"));
                part.Write(changed, 0, changed.Length);
            }

            // The flag starts true, so only ReadMee can turn it false.
            bool checksum_ok = true;
            string read = MeoDataHelper.ReadMee(file, ref checksum_ok);
            // The changed content is still returned even though its checksum fails.
            Assert.Contains("Петрова", read);
            Assert.False(checksum_ok);
        }

        [Fact]
        public void Mee_WrittenOnHomeSystemKeepsItsChecksum()
        {
            // The checksum part as the product writes it where the ANSI code page is 1251.
            string file = Path.Combine(dir, "home.mee");
            MeoDataHelper.WriteMee(MeoContent, file);
            using (Package package = Package.Open(file, FileMode.Open))
            using (Stream part = package.GetPart(PackUriHelper.CreatePartUri(new Uri("content.checksum.txt", UriKind.Relative))).GetStream(FileMode.Create))
            {
                // These are the stored checksum bytes as given. The test only needs ReadMee to
                // accept them for the unchanged content.
                byte[] home = Encoding.UTF8.GetBytes("«¬Л‡¬±\u0013щ‰(\u00161Х\u001D@\u00106PЩ\u001A2.inЯ:\u0011з–Ѕ\u0005B„\u0011{fћу\u001Dµ");
                part.Write(home, 0, home.Length);
            }

            bool checksum_ok = false;
            MeoDataHelper.ReadMee(file, ref checksum_ok);
            Assert.True(checksum_ok);
        }

        [Fact]
        public void Mec_RoundTripIntoMeoContent()
        {
            string file = Path.Combine(dir, "list.mec");
            var mec = new СписокКонтингента();
            // GetToUpload parses the content, and LoadFrom fills the list from the parsed portion.
            mec.LoadFrom(MeoDataHelper.GetToUpload(MeoContent));
            MecDataHelper.WriteMec(mec, file);

            var meo_ojson = new Dictionary<string, object>();
            // ReadMec loads the list back and InsertMec adds it to an empty dictionary, which is
            // then serialized so the ordinary content readers can check it.
            MeoDataHelper.InsertMec(MecDataHelper.ReadMec(file), meo_ojson);

            // The content built from the list reads back as the organisation and its staff card.
            string meo = JsonHelper.CreateSerializer().Serialize(meo_ojson);
            Customer customer = MeoDataHelper.GetCustomer(meo);
            Assert.Equal("ООО «Ромашка»", customer.Name);
            Assert.Equal("1027700000001", customer.OGRN);
            Assert.True(customer.IsBudget);
            Record record = MeoDataHelper.GetRecords(meo).Single();
            Assert.Equal("f", record.sex);
            Assert.Equal("24", record.dutyPeriod);
            Assert.Equal("Сварщик", record.speciality);
            Assert.Equal("1.2.", record.issues.Single().number);
            Assert.Equal("4.", record.works.Single().number);
            // The list carries no personal data.
            Assert.Null(record.lastName);
        }
    }
}
