using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace meo.Tests
{
    /// <summary>
    /// Older .meo content is upgraded by Migrations when a file is opened.
    /// </summary>
    public class MigrationTests
    {
        const string OldContent =
            "{\"tables\":{\"MedicalCustomer\":{\"fields\":[\"ID\",\"title\"]},\"Staff\":{\"fields\":[\"ID\"]}}," +
            "\"data\":{\"MedicalCustomer\":{\"1\":{\"ID\":\"1\",\"title\":\"ООО Ромашка\"}},\"Staff\":{}}}";

        [Fact]
        public void OldContent_IsUpgradedOnce()
        {
            var m = new Migrations();
            Assert.True(m.InitMigrationsNeedUpgrade(OldContent));
            m.Upgrade();
            string upgraded = m.Serialize();

            var json = (Dictionary<string, object>)JsonHelper.CreateSerializer().DeserializeObject(upgraded);
            var tables = (Dictionary<string, object>)json["tables"];
            var data = (Dictionary<string, object>)json["data"];
            // The customer keeps its values and gets the new fields with their defaults.
            var customer = (Dictionary<string, object>)((Dictionary<string, object>)data["MedicalCustomer"])["1"];
            Assert.Equal("ООО Ромашка", customer["title"]);
            Assert.Equal("0", customer["budget"]);
            Assert.Equal(0, customer["nums_all_total"]);
            Assert.Contains("head_position", (object[])((Dictionary<string, object>)tables["MedicalCustomer"])["fields"]);
            // The applied migration is recorded, so the upgraded content needs no further upgrade.
            var applied = (Dictionary<string, object>)((Dictionary<string, object>)data["Migrations"])["1"];
            Assert.Equal("00000001_Initial", applied["Name"]);
            Assert.Equal(2, ((Dictionary<string, object>)tables["Migrations"])["auto_increment"]);
            Assert.False(new Migrations().InitMigrationsNeedUpgrade(upgraded));
        }

        [Fact]
        public void ContentWithoutTables_NeedsNoUpgrade()
        {
            Assert.False(new Migrations().InitMigrationsNeedUpgrade("{\"data\":{}}"));
        }
    }
}
