/*
 * Tests the actions that move stock between warehouses and shelves and that book consumption and
 * production. They run against the same scan_rows.sql fixture as the scan tests, where user 5
 * works in warehouse 1. line() and document() build the request bodies the app expects, with the
 * lines sent as JSON strings. Each test then checks the rows written: headers in
 * LANRERO_001_FBASLIK, lines in LANRERO_001_FSATIR, lot movements in LANRERO_001_SERILOT and shelf
 * movements in LANRERO_001_ADRES_SATIRLARI. The rows show TURU 51 as the sending side and 52 as
 * the receiving side, with G_C true for out and false for in.
 */
using Newtonsoft.Json;
using System.Linq;
using Xunit;

namespace DORROLOR.Tests
{
    public class warehouse_tests
    {
        // Transfer 20 from warehouse 2 into the user's warehouse 1, not yet received:
        // 6 ADET of item 200 and 2 KG of lot L300 of item 100.
        const string incoming = @"
            INSERT INTO LANRERO_001_FBASLIK (ID, FIS_NO, TUR, AMBAR_ID1, AMBAR_ID2, TARIH, TERMINAL_ALINDI) VALUES (20, '5152-7', 5152, 2, 1, '2026-12-13 10:00:00', 0);
            INSERT INTO LANRERO_001_FSATIR (BASLIK_ID, AMBAR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, CARPAN1, CARPAN2) VALUES (20, 2, 51, 200, 2001, 6, 1, 1);
            INSERT INTO LANRERO_001_FSATIR (BASLIK_ID, AMBAR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, CARPAN1, CARPAN2, LOT_NO) VALUES (20, 2, 51, 100, 1001, 2, 1, 1, 'L300');";

        /// <summary>
        /// Fresh client per test; rows is extra SQL applied on top of the shared fixture.
        /// </summary>
        static api_client api_(string rows = null) => new api_client(rows: rows, files: "scan_rows.sql");

        /// <summary>
        /// YM mirrors MIKTAR and both factors are 1, so amounts are already in main units. A null
        /// address or warehouse is sent as null and left to the action.
        /// </summary>
        static object line(int item, int unit, double amount, string lot = "", int? address = null, int? warehouse = null)
            => new { ITEM_ID = item, BIRIM_ID = unit, MIKTAR = amount, YM = amount, CARPAN1 = 1, CARPAN2 = 1, LOT_NO = lot, SKT = "2099-12-31", ADRES_ID = address, AMBAR_ID = warehouse, SIPARIS_SATIR_ID = 0, BUNDLE_ID = 0 };

        /// <summary>
        /// lines fills FSATIRs and lines_t fills FSATIRs_t, each as a JSON string. The other side
        /// is always warehouse 2, and id 0 means no existing header.
        /// </summary>
        static object document(bool fast = false, object[] lines = null, object[] lines_t = null, int id = 0)
            => new { BASLIK_ID = id, FIS_NO = "D-1", check_bundle = false, depo_transfer_fast = fast, AMBAR_ID2 = 2, FSATIRs = JsonConvert.SerializeObject(lines ?? new object[0]), FSATIRs_t = JsonConvert.SerializeObject(lines_t ?? new object[0]) };

        [Fact]
        public void depo_send_writes_the_send_rows_and_for_a_fast_transfer_the_receive_rows()
        {
            using var api = api_();
            // A slow transfer writes only the send row: TURU 51 out of warehouse 1, under a header
            // of TUR 5152.
            Assert.True((bool)api.call("depo_send", document(lines_t: new[] { line(200, 2001, 5) }))["success"]);
            var slow = api_client.rows("SELECT FS.TURU, FS.AMBAR_ID, FS.MIKTAR FROM LANRERO_001_FSATIR AS FS INNER JOIN LANRERO_001_FBASLIK AS FB ON FB.ID = FS.BASLIK_ID WHERE FB.TUR = 5152");
            Assert.Equal(new[] { "51@1:5" }, slow.Select(x => $"{x["TURU"]}@{x["AMBAR_ID"]}:{x["MIKTAR"]}").ToArray());

            // A fast transfer also writes the receive row (TURU 52) into warehouse 2, with lot
            // rows out of 1 and into 2.
            Assert.True((bool)api.call("depo_send", document(true, lines_t: new[] { line(100, 1001, 4, "L100") }))["success"]);
            var fast = api_client.rows("SELECT FS.TURU, FS.AMBAR_ID FROM LANRERO_001_FSATIR AS FS WHERE FS.LOT_NO = 'L100' AND FS.TURU IN (51, 52) ORDER BY FS.TURU");
            Assert.Equal(new[] { "51@1", "52@2" }, fast.Select(x => $"{x["TURU"]}@{x["AMBAR_ID"]}").ToArray());
            var lots = api_client.rows("SELECT TURU, AMBAR_ID, G_C FROM LANRERO_001_SERILOT WHERE TURU IN (51, 52) ORDER BY TURU");
            Assert.Equal(new[] { "51@1:True", "52@2:False" }, lots.Select(x => $"{x["TURU"]}@{x["AMBAR_ID"]}:{x["G_C"]}").ToArray());

            var too_much = api.call("depo_send", document(lines_t: new[] { line(200, 2001, 30) }));
            // 30 exceeds the 24 of item 200 the fixture holds in warehouse 1.
            Assert.Equal("Requested quantity is greater than depo quantity!", (string)too_much["str"]);
        }

        [Fact]
        public void depo_send_keeps_the_expiry_of_a_lot_counted_in_another_unit()
        {
            using var api = api_("INSERT INTO LANRERO_001_MALZEME_BIRIMI (ID, ITEM_ID, KODU, ANABIRIM, CARPAN1, CARPAN2) VALUES (1002, 100, 'KUTU', 0, 5, 1);"
                + "INSERT INTO LANRERO_001_FSATIR (BASLIK_ID, AMBAR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, CARPAN1, CARPAN2, LOT_NO) VALUES (1, 1, 3, 100, 1002, 2, 5, 1, 'L500');"
                + "INSERT INTO LANRERO_001_SERILOT (TURU, SATIR_ID, ITEM_ID, BIRIM_ID, MIKTAR, LOT_NO, G_C, SKT, AMBAR_ID) VALUES (3, 1, 100, 1002, 2, 'L500', 0, '2099-03-31 00:00:00', 1);");
            // A line in the KUTU unit (factor 5) carrying no SKT, so the received expiry can only
            // come from the lot's stored row.
            var kutu = new { ITEM_ID = 100, BIRIM_ID = 1002, MIKTAR = 2, YM = 2, CARPAN1 = 5, CARPAN2 = 1, LOT_NO = "L500", SIPARIS_SATIR_ID = 0, BUNDLE_ID = 0 };
            Assert.True((bool)api.call("depo_send", document(true, lines_t: new[] { kutu }))["success"]);
            var received = api_client.rows("SELECT SKT FROM LANRERO_001_SERILOT WHERE LOT_NO = 'L500' AND TURU = 52").Single();
            Assert.Equal(new System.DateTime(2099, 3, 31), received["SKT"]);
        }

        [Fact]
        public void transfers_get_lists_what_waits_to_be_received()
        {
            using var api = api_(incoming);
            var list = api_client.data(api.call("transfers_get", new { date_from = "2026-12-01", date_to = "2026-12-31" }));
            var only = Assert.Single(list);
            Assert.Equal(20, (int)only["ID"]);
            // items_count counts both lines of transfer 20.
            Assert.Equal(2, (int)only["items_count"]);
            api_client.run("UPDATE LANRERO_001_FBASLIK SET TERMINAL_ALINDI = 1 WHERE ID = 20;");
            // Once marked received by the terminal, the transfer drops out of the list.
            Assert.Empty(api_client.data(api.call("transfers_get", new { date_from = "2026-12-01", date_to = "2026-12-31" })));
        }

        [Fact]
        public void transfers_set_receives_the_sent_lines_with_lots_and_addresses()
        {
            using var api = api_(incoming);
            // Each received line names a shelf, so shelf rows are written besides the lines and
            // the lot row.
            var res = api.call("transfers_set", document(id: 20, lines_t: new[] { line(200, 2001, 6, address: 12), line(100, 1001, 2, "L300", 11) }));
            Assert.Equal("2 item(s) and 1 lot(s) were successfully transferred.", (string)res["str"]);
            // The header is flagged received.
            Assert.Equal(true, api_client.rows("SELECT TERMINAL_ALINDI FROM LANRERO_001_FBASLIK WHERE ID = 20").Single()["TERMINAL_ALINDI"]);
            var received = api_client.rows("SELECT ITEM_ID, MIKTAR, AMBAR_ID FROM LANRERO_001_FSATIR WHERE BASLIK_ID = 20 AND TURU = 52 ORDER BY ITEM_ID");
            Assert.Equal(new[] { "100:2@1", "200:6@1" }, received.Select(x => $"{x["ITEM_ID"]}:{x["MIKTAR"]}@{x["AMBAR_ID"]}").ToArray());
            // Single: the lot is written once, as received (TURU 52) in warehouse 1.
            var lot = api_client.rows("SELECT * FROM LANRERO_001_SERILOT WHERE LOT_NO = 'L300'").Single();
            Assert.Equal(52, lot["TURU"]);
            Assert.Equal(1, lot["AMBAR_ID"]);
            var moved_in = api_client.rows("SELECT ADRESID, AMBAR_ID, G_C, TURU, MIKTAR FROM LANRERO_001_ADRES_SATIRLARI WHERE TURU = 52 ORDER BY ADRESID");
            Assert.Equal(new[] { "11@1:False:2", "12@1:False:6" }, moved_in.Select(x => $"{x["ADRESID"]}@{x["AMBAR_ID"]}:{x["G_C"]}:{x["MIKTAR"]}").ToArray());
        }

        [Fact]
        public void transfers_set_refuses_lines_that_do_not_match_the_sent_ones()
        {
            using var api = api_(incoming);
            // Both lines are present but one quantity is 5 instead of 6, giving 0 missing and 1
            // mismatched.
            var short_ = api.call("transfers_set", document(id: 20, lines_t: new[] { line(200, 2001, 5), line(100, 1001, 2, "L300") }));
            Assert.Equal("0 item(s) are missing! 1 item(s) do not match!", (string)short_["str"]);
            var missing = api.call("transfers_set", document(id: 20, lines_t: new[] { line(200, 2001, 6) }));
            Assert.Equal("2 item(s) expected, but 1 item(s) sent!", (string)missing["str"]);
            // A unit 2002 line that the source transfer never had.
            var foreign = api.call("transfers_set", document(id: 20, lines_t: new[] { line(200, 2001, 6), line(100, 1001, 2, "L300"), line(200, 2002, 1) }));
            Assert.Equal("You scanned items that do not exist on the source transfer!", (string)foreign["str"]);
            // None of the refused attempts marks the transfer received.
            Assert.Equal(false, api_client.rows("SELECT TERMINAL_ALINDI FROM LANRERO_001_FBASLIK WHERE ID = 20").Single()["TERMINAL_ALINDI"]);
        }

        [Fact]
        public void transfers_set_receives_a_transfer_of_two_lots_of_one_item()
        {
            // Adds a second lot, L301, of the same item and unit, so matching has to tell the
            // lines apart by lot.
            using var api = api_(incoming + "INSERT INTO LANRERO_001_FSATIR (BASLIK_ID, AMBAR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, CARPAN1, CARPAN2, LOT_NO) VALUES (20, 2, 51, 100, 1001, 3, 1, 1, 'L301');");
            var res = api.call("transfers_set", document(id: 20, lines_t: new[] { line(200, 2001, 6), line(100, 1001, 2, "L300"), line(100, 1001, 3, "L301") }));
            Assert.True((bool)res["success"], res.ToString());
            // One received lot row per lot.
            Assert.Equal(2, api_client.rows("SELECT LOT_NO FROM LANRERO_001_SERILOT WHERE TURU = 52").Count);
        }

        [Fact]
        public void transfers_between_addr_set_refuses_a_shelf_outside_the_users_warehouse_and_writes_nothing()
        {
            using var api = api_();
            var unknown = api.call("transfers_between_addr_set", new { ADRES_ID2 = 999, FSATIRs = JsonConvert.SerializeObject(new[] { line(200, 2001, 5, address: 12) }) });
            Assert.Equal("Invalid address", (string)unknown["str"]);
            // The refused move leaves no TURU 51 or 52 shelf row.
            Assert.Empty(api_client.rows("SELECT ID FROM LANRERO_001_ADRES_SATIRLARI WHERE TURU IN (51, 52)"));
        }

        [Fact]
        public void transfers_between_addr_set_moves_stock_from_one_address_to_another()
        {
            using var api = api_();
            // Moves 5 of item 200 from shelf 12, which holds 20, to shelf 11.
            var move = new { ADRES_ID2 = 11, FSATIRs = JsonConvert.SerializeObject(new[] { line(200, 2001, 5, address: 12) }) };
            var res = api.call("transfers_between_addr_set", move);
            Assert.True((bool)res["success"], res.ToString());
            var suggest = api_client.data(api.call("addresses_suggest", new { ITEM_ID = 200, BIRIM_ID = 2001 }));
            // 20 − 5 leaves 15 on RAF-12 and 5 on RAF-11.
            Assert.Equal(new[] { "RAF-12:15", "RAF-11:5" }, suggest.Select(x => $"{x["BARKOD"]}:{x["MIKTAR"]}").ToArray());
            // 16 is more than the 15 left on shelf 12.
            var too_much = api.call("transfers_between_addr_set", new { ADRES_ID2 = 11, FSATIRs = JsonConvert.SerializeObject(new[] { line(200, 2001, 16, address: 12) }) });
            Assert.Equal("Requested quantity is greater than depo quantity!", (string)too_much["str"]);
        }

        [Fact]
        public void set_consumption_books_each_warehouse_and_takes_the_users_for_lines_without_one()
        {
            using var api = api_();
            // The first line names warehouse 1 and shelf 11 with lot L100; the second names
            // neither and takes the user's warehouse.
            var res = api.call("set_consumption", document(lines_t: new[] { line(100, 1001, 2, "L100", 11, 1), line(200, 2001, 3) }));
            Assert.True((bool)res["success"], res.ToString());
            var headers = api_client.rows("SELECT ID, AMBAR_ID1 FROM LANRERO_001_FBASLIK WHERE TUR = 6 ORDER BY ID");
            // Two TUR 6 headers are written, both for warehouse 1.
            Assert.Equal(new[] { 1, 1 }, headers.Select(x => (int)x["AMBAR_ID1"]).ToArray());
            Assert.Equal(new[] { 2.0, 3.0 }, api_client.rows("SELECT MIKTAR FROM LANRERO_001_FSATIR WHERE TURU = 6 ORDER BY ID").Select(x => (double)x["MIKTAR"]).ToArray());
            // Single: only the line with a shelf writes a shelf row, and it is outgoing.
            var out_ = api_client.rows("SELECT ADRESID, G_C, MIKTAR FROM LANRERO_001_ADRES_SATIRLARI WHERE TURU = 6").Single();
            Assert.Equal(true, out_["G_C"]);
            Assert.Equal(true, api_client.rows("SELECT G_C FROM LANRERO_001_SERILOT WHERE TURU = 6 AND LOT_NO = 'L100'").Single()["G_C"]);
        }

        [Fact]
        public void productions_set_books_production_into_the_users_warehouse()
        {
            using var api = api_();
            var res = api.call("productions_set", document(lines: new[] { line(100, 1001, 4, "P1", 11) }));
            Assert.True((bool)res["success"], res.ToString());
            // Production is booked under a TUR 2 header.
            Assert.Equal(2, api_client.rows("SELECT TUR FROM LANRERO_001_FBASLIK WHERE FIS_NO = 'D-1'").Single()["TUR"]);
            Assert.Equal(4.0, api_client.rows("SELECT MIKTAR FROM LANRERO_001_FSATIR WHERE TURU = 2").Single()["MIKTAR"]);
            Assert.Equal(false, api_client.rows("SELECT G_C FROM LANRERO_001_SERILOT WHERE LOT_NO = 'P1'").Single()["G_C"]);
            var in_ = api_client.rows("SELECT ADRESID, G_C, TURU FROM LANRERO_001_ADRES_SATIRLARI WHERE LOT_NO = 'P1'").Single();
            // The shelf row for production is incoming, with TURU 30.
            Assert.Equal(30, in_["TURU"]);
            Assert.Equal(false, in_["G_C"]);

            // With the lot date check off, P2 keeps the SKT sent in the line.
            api_client.run("UPDATE LANRERO_GENEL_PARAMETRELER SET LOT_TAKIBINDE_TARIH_KONTROLU_OLACAK = 0;");
            Assert.True((bool)api.call("productions_set", document(lines: new[] { line(100, 1001, 4, "P2", 11) }))["success"]);
            Assert.Equal(new System.DateTime(2099, 12, 31), api_client.rows("SELECT SKT FROM LANRERO_001_SERILOT WHERE LOT_NO = 'P2'").Single()["SKT"]);
        }

        [Fact]
        public void productions_set_keeps_an_item_to_its_addresses_unless_another_holds_it()
        {
            // Adds shelf 13 and assigns item 100 to shelf 12 in the item-address table.
            using var api = api_("INSERT INTO LANRERO_BOLUMLER (ID, KAT_ID, KODU, ACIKLAMASI, BARKOD) VALUES (13, 1, 'B3', 'Raf 3', 'RAF-13');"
                + "INSERT INTO LANRERO_001_URUN_ADRESLERI (URUN_ID, BOLUM_ID) VALUES (100, 12);");
            var refused = api.call("productions_set", document(lines: new[] { line(100, 1001, 4, "P1", 13) }));
            // Shelf 13 is neither assigned to item 100 nor holding it, so the line is refused.
            Assert.Equal("Some addresses for this item is not valid", (string)refused["str"]);
            Assert.True((bool)api.call("productions_set", document(lines: new[] { line(100, 1001, 4, "P1", 12) }))["success"]);
            // Shelf 11 is accepted even though it is not in the assignment table; the fixture
            // already keeps lot L100 of item 100 there.
            Assert.True((bool)api.call("productions_set", document(lines: new[] { line(100, 1001, 4, "P2", 11) }))["success"]);
        }
    }
}
