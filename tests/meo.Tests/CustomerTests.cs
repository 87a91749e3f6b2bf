using Xunit;

namespace meo.Tests
{
    /// <summary>
    /// A customer found on the server is compared with the file's before an upload updates it.
    /// </summary>
    public class CustomerTests
    {
        [Theory]
        // Same data: nothing to report, the server row may be updated.
        [InlineData("ООО Ромашка", "1027700000001", "", true)]
        // The file fills a field empty on the server: reported, update still allowed.
        [InlineData("ООО Ромашка", "", "В базе ОГРН - \"\", а в файле - \"1027700000001\"", true)]
        // The file differs from a filled server field: reported, no automatic update.
        [InlineData("ООО Лютик", "1027700000001", "В базе название - \"ООО Лютик\", а в файле - \"ООО Ромашка\"", false)]
        public void CompareCustomers(string db_name, string db_ogrn, string expected_text, bool expected_auto_update)
        {
            var file = new Customer { Name = "ООО Ромашка", OGRN = "1027700000001", OKVED = "10.1" };
            var db = new Customer { Name = db_name, OGRN = db_ogrn, OKVED = "10.1" };

            bool auto_update = !expected_auto_update;
            Assert.Equal(expected_text, Customer.CompareCustomers(file, db, ref auto_update));
            Assert.Equal(expected_auto_update, auto_update);
        }

        [Fact]
        public void CustomerFromContent_BudgetFalseAndNullCounter()
        {
            // "budget" as Customer.ToJson writes it, a counter that came as null.
            Customer customer = MeoDataHelper.GetCustomer("{\"data\":{\"MedicalCustomer\":{\"1\":{\"budget\":false,\"nums_all_total\":null}}}}");
            Assert.False(customer.IsBudget);
            Assert.Equal(0, customer.nums_all_total);
        }
    }
}
