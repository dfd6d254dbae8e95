/*
 * Drives the document-numbering and warehouse-listing actions through api_client against a freshly
 * seeded database, checking the JSON that each authenticated call returns.
 */
using System.Linq;
using Xunit;

namespace DORROLOR.Tests
{
    public class documents_tests
    {
        [Fact]
        public void get_waybill_no_gives_successive_numbers_per_type()
        {
            using var api = new api_client();
            // The answer is the type, a dash and a count kept for each type: two type "7" calls
            // give 7-1 and then 7-2, while type "3" starts its own count at 3-1.
            string first = (string)api.call("get_waybill_no", new { type = "7" })["data"];
            string second = (string)api.call("get_waybill_no", new { type = "7" })["data"];
            string other = (string)api.call("get_waybill_no", new { type = "3" })["data"];
            Assert.Equal("7-1", first);
            Assert.Equal("7-2", second);
            Assert.Equal("3-1", other);
        }

        [Fact]
        public void depo_get_lists_the_other_warehouses_with_the_next_transfer_number()
        {
            // The list holds warehouse 2 and the inserted 3. With address_less_only set, only 2
            // stays, so 3, inserted with ADRESLEMELI_TAKIP = 1, is the one filtered out.
            using var api = new api_client(rows: "INSERT INTO LANRERO_AMBARLAR (ID, FIRMA_ID, SUBE_ID, KODU, ACIKLAMASI, ADRESLEMELI_TAKIP) VALUES (3, 1, 1, 'D3', 'Soguk Depo', 1);");
            var all = api_client.data(api.call("depo_get"));
            Assert.Equal(new[] { 2, 3 }, all.Select(x => (int)x["ID"]).ToArray());
            // Each entry carries the same FIS_NO, "5152-1", in the type-count form that
            // get_waybill_no gives.
            Assert.All(all, x => Assert.Equal("5152-1", (string)x["FIS_NO"]));
            var address_less = api_client.data(api.call("depo_get", new { address_less_only = true }));
            Assert.Equal(new[] { 2 }, address_less.Select(x => (int)x["ID"]).ToArray());
        }
    }
}
