/*
 * Exercises the order, shipping-plan, waybill and picking-list actions against a database seeded
 * with scan_rows.sql and order_rows.sql. The helper methods build the parameter objects that a
 * terminal sends. Each line is an order row, and a waybill or picking header carries its lines in
 * FSATIRs as a JSON string nested inside the outer JSON. Each test posts through api_client.call,
 * then reads the written rows back with api_client.rows. It checks the headers, lines, lot and
 * address bookings, and lock flags.
 */
using Newtonsoft.Json;
using System.Linq;
using Xunit;

namespace DORROLOR.Tests
{
    public class order_tests
    {
        /// <summary>
        /// The two row files run after schema and seed, and any rows given by a test run after
        /// them, so a test can update the seeded orders before the server starts.
        /// </summary>
        static api_client api_(string rows = null) => new api_client(rows: rows, files: new[] { "scan_rows.sql", "order_rows.sql" });

        /// <summary>
        /// MIKTAR and YM are both set to amount, and both multipliers are fixed at 1. The lot and
        /// expiry default to empty strings, and the address defaults to null, which is serialized
        /// as JSON null.
        /// </summary>
        static object line(int order_line, int item, int unit, double amount, string lot = "", int? address = null, string skt = "", int bundle = 0)
            => new { SIPARIS_SATIR_ID = order_line, ITEM_ID = item, BIRIM_ID = unit, MIKTAR = amount, YM = amount, CARPAN1 = 1, CARPAN2 = 1, LOT_NO = lot, SKT = skt, ADRES_ID = address, BUNDLE_ID = bundle };

        /// <summary>
        /// This overload sets check_bundle to false, and through params the lines follow the header
        /// id directly.
        /// </summary>
        static object waybill(string type, int id, params object[] lines) => waybill(type, id, false, lines);

        /// <summary>
        /// FSATIRs is serialized on its own, so the lines arrive as a string field, and FSATIRs_t
        /// is an empty JSON array. FIS_NO is always "W-1", which the tests use to find the written
        /// header.
        /// </summary>
        static object waybill(string type, int id, bool check_bundle, params object[] lines)
            => new { type, BASLIK_ID = id, FIS_NO = "W-1", check_bundle, depo_transfer_fast = false, AMBAR_ID2 = 0, FSATIRs = JsonConvert.SerializeObject(lines), FSATIRs_t = "[]" };

        /// <summary>
        /// A picking request has no type or BASLIK_ID. It sets check_bundle and depo_transfer_fast,
        /// and it names warehouse 2 as AMBAR_ID2, which collects_set writes onto the transfer
        /// header.
        /// </summary>
        static object picking(params object[] lines)
            => new { FIS_NO = "T-1", check_bundle = true, depo_transfer_fast = true, AMBAR_ID2 = 2, FSATIRs = JsonConvert.SerializeObject(lines), FSATIRs_t = "[]" };

        [Fact]
        public void siparis_get_lists_the_open_orders_then_the_received_plans()
        {
            using var api = api_();
            var sales = api_client.data(api.call("siparis_get", new { SATIS = true, date_from = "2026-12-01", date_to = "2026-12-31" }));
            // Sales within the date range list order 70 before plan 90, and each entry is keyed
            // here as type:ID.
            Assert.Equal(new[] { "order:70", "plan:90" }, sales.Select(x => (string)x["type"] + ":" + (int)x["ID"]).ToArray());
            Assert.Equal("Market Zinciri", (string)sales[0]["CARI"]);
            var purchases = api_client.data(api.call("siparis_get", new { SATIS = false, date_from = "2026-12-01", date_to = "2026-12-31" }));
            Assert.Equal(60, (int)purchases[0]["ID"]);
            // This books type-3 lines against both lines, 61 and 62, of purchase order 60.
            // Afterwards no entry of type order is left in the purchase list.
            api_client.run("INSERT INTO LANRERO_001_FSATIR (BASLIK_ID, AMBAR_ID, SIPARIS_SATIR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR) VALUES (1, 1, 61, 3, 100, 1001, 5);"
                + "INSERT INTO LANRERO_001_FSATIR (BASLIK_ID, AMBAR_ID, SIPARIS_SATIR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR) VALUES (1, 1, 62, 3, 200, 2001, 12);");
            Assert.DoesNotContain(api_client.data(api.call("siparis_get", new { SATIS = false, date_from = "2026-12-01", date_to = "2026-12-31" })), x => (string)x["type"] == "order");
        }

        [Fact]
        public void siparis_get_gives_order_lines_with_what_is_done_and_locks_a_plan()
        {
            using var api = api_("INSERT INTO LANRERO_001_FSATIR (BASLIK_ID, AMBAR_ID, SIPARIS_SATIR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR) VALUES (1, 1, 71, 7, 200, 2001, 4);");
            var lines = api_client.data(api.call("siparis_get_", new { type = "order", BASLIK_ID = 70 }));
            var first = lines.Single(x => (int)x["SIPARIS_SATIR_ID"] == 71);
            Assert.Equal(10, (double)first["MIKTAR"]);
            Assert.Equal(4, (double)first["YM"]);
            Assert.Equal("ADET", (string)first["BIRIM"]);
            Assert.Equal(2, lines.Count());
            // Fetching plan 80 through siparis_get_ also locks it, and the KILIT read below proves
            // it.
            var plan = api_client.data(api.call("siparis_get_", new { type = "plan", BASLIK_ID = 80 }));
            Assert.Single(plan);
            Assert.Equal(true, api_client.rows("SELECT KILIT FROM LANRERO_001_SEVKIYAT_V2_B WHERE ID = 80").Single()["KILIT"]);
        }

        [Fact]
        public void siparis_get_gives_each_line_of_a_bundle_plan_once_with_its_items_quantity_per_set()
        {
            using var api = api_("INSERT INTO LANRERO_001_BUNDLE (ID, KODU, ACIKLAMASI) VALUES (500, 'KP', 'Kahvalti Paketi');"
                + "INSERT INTO LANRERO_001_BUNDLE_MALZEME (ID, BUNDLE_ID, MALZEME_ID, MIKTAR, MALZEME_BIRIM_ID) VALUES (1, 500, 100, 1, 1001);"
                + "INSERT INTO LANRERO_001_BUNDLE_MALZEME (ID, BUNDLE_ID, MALZEME_ID, MIKTAR, MALZEME_BIRIM_ID) VALUES (2, 500, 200, 6, 2001);"
                + "UPDATE LANRERO_001_SIPARIS_S SET BUNDLE_ID = 500 WHERE BASLIK_ID = 70;"
                + "INSERT INTO LANRERO_001_SEVKIYAT_V2_S (ID, BID, CARI_ID, SIPARIS_S_ID, MIKTAR, BIRIM_ID, URUN_ID) VALUES (82, 80, 7, 72, 3, 1001, 100);");
            var plan = api_client.data(api.call("siparis_get_", new { type = "plan", BASLIK_ID = 80 }));
            // Each item appears once, with BUNDLE_CARPAN equal to its quantity per set. Sorting
            // the "item:factor" strings makes the check independent of the order in which the
            // lines come back.
            Assert.Equal(new[] { "100:1", "200:6" }, plan.Select(x => $"{x["ITEM_ID"]}:{x["BUNDLE_CARPAN"]}").OrderBy(x => x).ToArray());
        }

        [Fact]
        public void irsaliye_set_receives_a_purchase_order_with_lot_and_address()
        {
            using var api = api_();
            var res = api.call("irsaliye_set", waybill("order", 60, line(61, 100, 1001, 5, "L200", 11, "2099-06-30"), line(62, 200, 2001, 12)));
            Assert.True((bool)res["success"], res.ToString());
            var header = api_client.rows("SELECT * FROM LANRERO_001_FBASLIK WHERE TUR = 3 AND FIS_NO = 'W-1'").Single();
            // The header is found by type 3 and the fixed "W-1", and its lines are sorted by
            // SATIR_NO so that they match the order sent.
            var lines = api_client.rows($"SELECT * FROM LANRERO_001_FSATIR WHERE BASLIK_ID = {header["ID"]} ORDER BY SATIR_NO");
            Assert.Equal(new[] { 61, 62 }, lines.Select(x => (int)x["SIPARIS_SATIR_ID"]).ToArray());
            Assert.All(lines, x => Assert.Equal(3, x["TURU"]));
            var lot = api_client.rows("SELECT * FROM LANRERO_001_SERILOT WHERE LOT_NO = 'L200'").Single();
            Assert.Equal(5.0, lot["MIKTAR"]);
            // G_C is false on this receipt's lot and address rows, while the dispatch test below
            // expects true on its lot row.
            Assert.Equal(false, lot["G_C"]);
            var address = api_client.rows("SELECT * FROM LANRERO_001_ADRES_SATIRLARI WHERE LOT_NO = 'L200'").Single();
            Assert.Equal(11, address["ADRESID"]);
            Assert.Equal(false, address["G_C"]);
            Assert.Equal(3, address["TURU"]);
        }

        [Fact]
        public void irsaliye_set_dispatches_a_sale_order_within_the_stock()
        {
            using var api = api_();
            var res = api.call("irsaliye_set", waybill("order", 70, line(71, 200, 2001, 4), line(72, 100, 1001, 3, "L100", skt: "2099-12-31")));
            Assert.True((bool)res["success"], res.ToString());
            var lines = api_client.rows("SELECT * FROM LANRERO_001_FSATIR WHERE TURU = 7 ORDER BY SATIR_NO");
            Assert.Equal(new[] { 4.0, 3.0 }, lines.Select(x => (double)x["MIKTAR"]).ToArray());
            Assert.Equal(true, api_client.rows("SELECT G_C FROM LANRERO_001_SERILOT WHERE TURU = 7 AND LOT_NO = 'L100'").Single()["G_C"]);

            // Both checks run after the first dispatch is booked. 30 of item 200 exceeds the
            // warehouse stock, and 8 of lot L100 at address 11 exceeds that lot's quantity, which
            // gets the separate "party" message.
            var too_much = api.call("irsaliye_set", waybill("order", 70, line(71, 200, 2001, 30)));
            Assert.False((bool)too_much["success"]);
            Assert.Equal("Requested quantity is greater than depo quantity!", (string)too_much["str"]);
            var lot_too_much = api.call("irsaliye_set", waybill("order", 70, line(72, 100, 1001, 8, "L100", 11, "2099-12-31")));
            Assert.Equal("Requested quantity is greater than party quantity!", (string)lot_too_much["str"]);
        }

        [Fact]
        public void irsaliye_set_takes_on_a_one_to_one_order_only_what_is_left()
        {
            using var api = api_("UPDATE LANRERO_001_SIPARIS_B SET BIREBIR = 1 WHERE ID = 70;");
            Assert.Equal("One or more items do not match!", (string)api.call("irsaliye_set", waybill("order", 70, line(71, 200, 2001, 12), line(72, 100, 1001, 3, "L100")))["str"]);
            Assert.Equal("One or more items do not exist!", (string)api.call("irsaliye_set", waybill("order", 70, line(71, 200, 2001, 10), line(99, 100, 1001, 3, "L100")))["str"]);
            Assert.True((bool)api.call("irsaliye_set", waybill("order", 70, line(71, 200, 2001, 10), line(72, 100, 1001, 3, "L100")))["success"]);
            Assert.Equal("One or more items do not match!", (string)api.call("irsaliye_set", waybill("order", 70, line(71, 200, 2001, 1)))["str"]);
        }

        [Fact]
        public void irsaliye_set_dispatches_a_bundle_only_in_whole_sets()
        {
            // One set here is 1 of item 100 plus 2 of item 200.
            using var api = api_("INSERT INTO LANRERO_001_BUNDLE (ID, KODU, ACIKLAMASI) VALUES (500, 'KP', 'Kahvalti Paketi');"
                + "INSERT INTO LANRERO_001_BUNDLE_MALZEME (ID, BUNDLE_ID, MALZEME_ID, MIKTAR, MALZEME_BIRIM_ID) VALUES (1, 500, 100, 1, 1001);"
                + "INSERT INTO LANRERO_001_BUNDLE_MALZEME (ID, BUNDLE_ID, MALZEME_ID, MIKTAR, MALZEME_BIRIM_ID) VALUES (2, 500, 200, 2, 2001);"
                + "UPDATE LANRERO_001_SIPARIS_S SET BUNDLE_ID = 500 WHERE BASLIK_ID = 70;");
            // 5 of item 200 with 2 of item 100 is 2.5 sets, so the call fails with code "305". The
            // next call sends 4 and 2, which is exactly 2 sets, and it succeeds.
            var broken = api.call("irsaliye_set", waybill("order", 70, true, line(71, 200, 2001, 5, bundle: 500), line(72, 100, 1001, 2, "L100", skt: "2099-12-31", bundle: 500)));
            Assert.False((bool)broken["success"]);
            Assert.Equal("305", (string)broken["code"]);
            var whole = api.call("irsaliye_set", waybill("order", 70, true, line(71, 200, 2001, 4, bundle: 500), line(72, 100, 1001, 2, "L100", skt: "2099-12-31", bundle: 500)));
            Assert.True((bool)whole["success"], whole.ToString());
        }

        [Fact]
        public void irsaliye_set_for_a_plan_marks_it_shipped_and_unlocked()
        {
            // The plan starts locked by user 5, the user that api_client.call sends.
            using var api = api_("UPDATE LANRERO_001_SEVKIYAT_V2_B SET KILIT = 1, KILIT_USER_ID = 5 WHERE ID = 80;");
            var res = api.call("irsaliye_set", waybill("plan", 80, line(71, 200, 2001, 10)));
            Assert.True((bool)res["success"], res.ToString());
            var plan = api_client.rows("SELECT * FROM LANRERO_001_SEVKIYAT_V2_B WHERE ID = 80").Single();
            Assert.Equal(3, plan["TOPLAMA_DURUMU"]);
            Assert.Equal(false, plan["KILIT"]);
            Assert.Equal(10.0, api_client.rows("SELECT MIKTAR FROM LANRERO_001_FSATIR WHERE TURU = 7 AND SIPARIS_SATIR_ID = 71").Single()["MIKTAR"]);
        }

        [Fact]
        public void collects_get_lists_the_picking_lists_of_the_user_and_their_lines()
        {
            using var api = api_("INSERT INTO LANRERO_001_FSATIR (BASLIK_ID, AMBAR_ID, SIPARIS_SATIR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR) VALUES (1, 1, 71, 51, 200, 2001, 6);");
            var lists = api_client.data(api.call("collects_get", new { date_from = "2026-12-01", date_to = "2026-12-31" }));
            var only = Assert.Single(lists);
            Assert.Equal(80, (int)only["ID"]);
            Assert.Equal("plan", (string)only["type"]);
            var lines = api_client.data(api.call("collects_get_", new { BASLIK_ID = 80 }));
            var first = Assert.Single(lines);
            Assert.Equal(71, (int)first["SIPARIS_SATIR_ID"]);
            // A line of plan 80 reports its order's header, 70, as BASLIK_ID, and the 6 already
            // picked as YM.
            Assert.Equal(70, (int)first["BASLIK_ID"]);
            Assert.Equal(6, (double)first["YM"]);
        }

        [Fact]
        public void collects_set_writes_a_transfer_for_the_order_line()
        {
            using var api = api_();
            // 30 exceeds the stock and is refused before anything is written.
            var too_much = api.call("collects_set", picking(line(71, 200, 2001, 30)));
            Assert.Equal("Requested quantity is greater than depo quantity!", (string)too_much["str"]);
            var res = api.call("collects_set", picking(line(71, 200, 2001, 10)));
            Assert.True((bool)res["success"], res.ToString());
            var header = api_client.rows("SELECT * FROM LANRERO_001_FBASLIK WHERE TUR = 5152").Single();
            Assert.Equal(2, header["AMBAR_ID2"]);
            var lines = api_client.rows($"SELECT * FROM LANRERO_001_FSATIR WHERE BASLIK_ID = {header["ID"]} ORDER BY TURU");
            Assert.Equal(new[] { 51, 52 }, lines.Select(x => (int)x["TURU"]).ToArray());
            Assert.All(lines, x => { Assert.Equal(70, x["SIPARIS_BASLIK_ID"]); Assert.Equal(71, x["SIPARIS_SATIR_ID"]); });
            Assert.Equal("One or more items do not match!", (string)api.call("collects_set", picking(line(71, 200, 2001, 10)))["str"]);
        }

        [Fact]
        public void collects_unlock_releases_the_plan()
        {
            // Unlocking clears KILIT and sets KILIT_USER_ID to NULL, which api_client.rows returns
            // as DBNull.Value.
            using var api = api_("UPDATE LANRERO_001_SEVKIYAT_V2_B SET KILIT = 1, KILIT_USER_ID = 5 WHERE ID = 80;");
            Assert.True((bool)api.call("collects_unlock", new { BASLIK_ID = 80 })["success"]);
            var plan = api_client.rows("SELECT * FROM LANRERO_001_SEVKIYAT_V2_B WHERE ID = 80").Single();
            Assert.Equal(false, plan["KILIT"]);
            Assert.Equal(System.DBNull.Value, plan["KILIT_USER_ID"]);
        }
    }
}
