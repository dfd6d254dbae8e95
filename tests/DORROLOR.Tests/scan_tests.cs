/*
 * Exercises the scanner actions used for counting, picking and lookups. Every test starts from the
 * same scan_rows.sql fixture, optionally extended with extra SQL, and calls actions through
 * api_client.call. The assertions depend on that fixture's rows: user 5, shelves RAF-11 and RAF-12
 * (ids 11 and 12) in warehouse 1, lot L100 of item 100 with 10 at shelf 11, and item 200 with 24
 * in warehouse 1, 20 of it on shelf 12. Reads go through api_client.data, and direct table checks
 * go through api_client.rows and run.
 */
using System.Linq;
using Xunit;

namespace DORROLOR.Tests
{
    public class scan_tests
    {
        /// <summary>
        /// Fresh client per test; rows is extra SQL applied on top of the shared fixture.
        /// </summary>
        static api_client api_(string rows = null) => new api_client(rows: rows, files: "scan_rows.sql");

        [Fact]
        public void tasks_lists_the_open_counts_of_the_user()
        {
            using var api = api_();
            var tasks = api_client.data(api.call("tasks", new { date_from = "2026-11-01", date_to = "2026-12-31" }));
            Assert.Equal(new[] { 1 }, tasks.Select(x => (int)x["ID"]).ToArray());
            // A later start date leaves the only open task outside the range.
            Assert.Empty(api_client.data(api.call("tasks", new { date_from = "2026-12-05", date_to = "2026-12-31" })));
        }

        [Fact]
        public void scan_address_gives_the_shelf_and_its_counting_state()
        {
            // A closed (ACIK_MI 0) shelf-count row for user 5 on shelf 12 in count 1, which the
            // SAYIM lookup below reports.
            using var api = api_("INSERT INTO LANRERO_001_SAYIM_RAFLARI (PERSONEL_ID, SAYIM_ID, BOLUM_ID, ACIK_MI) VALUES (5, 1, 12, 0);");
            // With SAYIM false the answer is only the shelf's place in the hierarchy: shelf, area,
            // warehouse.
            var shelf = api_client.data(api.call("scan_address", new { kodu = "RAF-11", SAYIM = false }));
            Assert.Equal(11, (int)shelf["BOLUM_ID"]);
            Assert.Equal("Raf 1", (string)shelf["BOLUM"]);
            Assert.Equal("Alan A", (string)shelf["ALAN"]);
            Assert.Equal("Ana Depo", (string)shelf["AMBAR"]);
            var closed = api_client.data(api.call("scan_address", new { kodu = "RAF-12", SAYIM = true, BASLIK_ID = 1 }));
            Assert.False((bool)closed["IS_ACIK"]);
            Assert.Equal("Invalid address", (string)api.call("scan_address", new { kodu = "RAF-99", SAYIM = false })["str"]);
        }

        [Fact]
        public void scan_lot_gives_the_lot_quantity_in_the_warehouse_and_at_an_address()
        {
            using var api = api_();
            // An empty ADRES_ID asks for the lot's quantity over the whole warehouse.
            var lot = api_client.data(api.call("scan_lot", new { kodu = "L100", ITEM_ID = 100, BIRIM_ID = 1001, ADRES_ID = "", SAYIM = false, required = true }));
            Assert.Equal(10, (double)lot["MIKTAR"]);
            var at_address = api_client.data(api.call("scan_lot", new { kodu = "L100", ITEM_ID = 100, BIRIM_ID = 1001, ADRES_ID = 11, SAYIM = false, required = true }));
            // Same 10 as warehouse-wide, because the whole lot sits on shelf 11.
            Assert.Equal(10, (double)at_address["MIKTAR"]);
            // With required true, a lot that has nothing at the given shelf is refused instead of
            // answered with 0.
            var elsewhere = api.call("scan_lot", new { kodu = "L100", ITEM_ID = 100, BIRIM_ID = 1001, ADRES_ID = 12, SAYIM = false, required = true });
            Assert.Equal("You read a party with a quantity of 0", (string)elsewhere["str"]);
            var empty = api.call("scan_lot", new { kodu = "L0", ITEM_ID = 100, BIRIM_ID = 1001, ADRES_ID = "", SAYIM = false, required = true });
            Assert.Equal("You read a party with a quantity of 0", (string)empty["str"]);
        }

        [Fact]
        public void scan_lot_refuses_a_lot_that_expires_before_the_customer_takes_it()
        {
            // Expiry rule for customer 7 and item 100; BASLIK_ID 50 is the order the scan is
            // checked against. The large SKT value refuses lot L100, and the small one set below
            // lets it through.
            using var api = api_("INSERT INTO LANRERO_001_SKT_KAYITLARI (CARI_ID, ITEM_ID, SKT) VALUES (7, 100, 40000);");
            var scan = new { kodu = "L100", ITEM_ID = 100, BIRIM_ID = 1001, ADRES_ID = "", SAYIM = false, required = true, BASLIK_ID = 50 };
            Assert.Equal("There is no lot with an acceptable expiration date.", (string)api.call("scan_lot", scan)["str"]);
            api_client.run("UPDATE LANRERO_001_SKT_KAYITLARI SET SKT = 30;");
            Assert.True((bool)api.call("scan_lot", scan)["success"]);
            // Turning off the general lot date-check parameter accepts the lot even under the
            // refusing SKT.
            api_client.run("UPDATE LANRERO_001_SKT_KAYITLARI SET SKT = 40000; UPDATE LANRERO_GENEL_PARAMETRELER SET LOT_TAKIBINDE_TARIH_KONTROLU_OLACAK = 0;");
            Assert.True((bool)api.call("scan_lot", scan)["success"]);
        }

        [Fact]
        public void scan_code_fast_finds_a_lot_or_a_product_barcode()
        {
            using var api = api_();
            var lot = api_client.data(api.call("scan_code_fast", new { kodu = "L100" }));
            Assert.True((bool)lot["is_party"]);
            Assert.Equal(10, (double)lot["MIKTAR"]);
            // For a product barcode, the warehouse stock and the stock at the given shelf come
            // back as strings: 24 in warehouse 1 and 20 on shelf 12.
            var product = api_client.data(api.call("scan_code_fast", new { kodu = "8690002000200", ADRES_ID = 12 }));
            Assert.False((bool)product["is_party"]);
            Assert.Equal(200, (int)product["ITEM_ID"]);
            Assert.Equal("24", (string)product["MIKTAR_DEPO"]);
            Assert.Equal("20", (string)product["MIKTAR_BOLUM"]);
            Assert.Equal("Invalid barcode number", (string)api.call("scan_code_fast", new { kodu = "000" })["str"]);
        }

        [Fact]
        public void scan_code_ev_finds_a_box_by_its_qr_url()
        {
            using var api = api_();
            // The box code in the QR URL resolves to its lot and item.
            var box = api_client.data(api.call("scan_code_ev", new { kodu = "https://qrbox-vendor.example/boxqr/BOX-1" }));
            Assert.Equal("L100", (string)box["LOT_NO"]);
            Assert.Equal(100, (int)box["ITEM_ID"]);
            var lot = api_client.data(api.call("scan_code_ev", new { kodu = "L100" }));
            Assert.True((bool)lot["is_party"]);
            Assert.Equal("Invalid barcode number", (string)api.call("scan_code_ev", new { kodu = "BOX-9" })["str"]);
        }

        [Fact]
        public void scan_code_ev_checks_the_expiry_of_a_lot_for_a_sale_order()
        {
            using var api = api_("INSERT INTO LANRERO_001_SKT_KAYITLARI (CARI_ID, ITEM_ID, SKT) VALUES (7, 100, 40000);");
            Assert.Equal("There is no lot with an acceptable expiration date.", (string)api.call("scan_code_ev", new { kodu = "L100", BASLIK_ID = 50 })["str"]);
            api_client.run("UPDATE LANRERO_001_SKT_KAYITLARI SET SKT = 30;");
            // On success the lot's expiry date is answered as a yyyy-MM-dd string.
            Assert.Equal("2099-12-31", (string)api_client.data(api.call("scan_code_ev", new { kodu = "L100", BASLIK_ID = 50 }))["SKT"]);
        }

        [Fact]
        public void scan_code_all_gives_where_a_lot_or_a_barcode_is_held()
        {
            // Item 300 has a barcode but no stock. Item 400 has 72 in warehouse 1, placed as 12
            // into and 12 out of shelf 10 (net 0), 42 on shelf 11 and 30 on shelf 12.
            using var api = api_("INSERT INTO LANRERO_001_MALZEME (ID, KATEGORI_ID, ANABIRIM_ID, KODU, ACIKLAMASI) VALUES (300, 1, 3001, 'AYRAN', 'Ayran');"
                + "INSERT INTO LANRERO_001_BARKOD (ID, ITEM_ID, BIRIM_ID, BARKOD) VALUES (4, 300, 3001, '8690003000300');"
                + "INSERT INTO LANRERO_001_MALZEME (ID, KATEGORI_ID, ANABIRIM_ID, KODU, ACIKLAMASI) VALUES (400, 1, 4001, 'YOGURT', 'Yogurt');"
                + "INSERT INTO LANRERO_001_MALZEME_BIRIMI (ID, ITEM_ID, KODU, ANABIRIM, CARPAN1, CARPAN2) VALUES (4001, 400, 'ADET', 1, 1, 1);"
                + "INSERT INTO LANRERO_001_BARKOD (ID, ITEM_ID, BIRIM_ID, BARKOD) VALUES (5, 400, 4001, '8690004000400');"
                + "INSERT INTO LANRERO_001_FSATIR (BASLIK_ID, AMBAR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, CARPAN1, CARPAN2) VALUES (1, 1, 3, 400, 4001, 72, 1, 1);"
                + "INSERT INTO LANRERO_BOLUMLER (ID, KAT_ID, KODU, ACIKLAMASI, BARKOD) VALUES (10, 1, 'B0', 'Raf 0', 'RAF-10');"
                + "INSERT INTO LANRERO_001_ADRES_SATIRLARI (ADRESID, AMBAR_ID, ITEM_ID, BIRIM_ID, LOT_NO, MIKTAR, G_C, CARPAN1, CARPAN2, TURU) VALUES (10, 1, 400, 4001, '', 12, 0, 1, 1, 3);"
                + "INSERT INTO LANRERO_001_ADRES_SATIRLARI (ADRESID, AMBAR_ID, ITEM_ID, BIRIM_ID, LOT_NO, MIKTAR, G_C, CARPAN1, CARPAN2, TURU) VALUES (10, 1, 400, 4001, '', 12, 1, 1, 1, 7);"
                + "INSERT INTO LANRERO_001_ADRES_SATIRLARI (ADRESID, AMBAR_ID, ITEM_ID, BIRIM_ID, LOT_NO, MIKTAR, G_C, CARPAN1, CARPAN2, TURU) VALUES (11, 1, 400, 4001, '', 42, 0, 1, 1, 3);"
                + "INSERT INTO LANRERO_001_ADRES_SATIRLARI (ADRESID, AMBAR_ID, ITEM_ID, BIRIM_ID, LOT_NO, MIKTAR, G_C, CARPAN1, CARPAN2, TURU) VALUES (12, 1, 400, 4001, '', 30, 0, 1, 1, 3);");
            var lot = api_client.data(api.call("scan_code_all", new { kodu = "L100" }));
            Assert.True((bool)lot["is_party"]);
            Assert.Equal("L100", (string)lot["party"]["LOT_NO"]);
            Assert.Equal(10, (double)lot["party"]["MIKTAR"]);
            // Limited to warehouse 1, item 200 is found only on shelf 12 with its 20.
            var product = api_client.data(api.call("scan_code_all", new { kodu = "8690002000200", AMBAR_ID = 1 }));
            var at = Assert.Single(product["depot_items"]);
            Assert.Equal("Sut 1L", (string)at["ACIKLAMASI"]);
            Assert.Equal("Raf 2", (string)at["ADRES"]);
            Assert.Equal(20, (double)at["MIKTAR"]);
            var shelves = api_client.data(api.call("scan_code_all", new { kodu = "8690004000400", AMBAR_ID = 1 }))["depot_items"];
            // Shelf 10 is absent because its in and out rows cancel; the ordering only makes the
            // comparison independent of result order.
            Assert.Equal(new[] { ("Raf 1", 42.0), ("Raf 2", 30.0) }, shelves.Select(x => ((string)x["ADRES"], (double)x["MIKTAR"])).OrderBy(x => x.Item1).ToArray());
            // A barcode of an item with no stock anywhere is refused.
            Assert.Equal("Invalid barcode number or product with 0 amount", (string)api.call("scan_code_all", new { kodu = "8690003000300", scan_all = true })["str"]);
        }

        [Fact]
        public void scan_code_all_gives_each_warehouses_stock_in_main_units()
        {
            // Warehouse 2 gets item 200 as 2 of unit 2002 with factor 12 plus 6 of unit 2001 with
            // factor 1.
            using var api = api_("INSERT INTO LANRERO_001_FSATIR (BASLIK_ID, AMBAR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, CARPAN1, CARPAN2) VALUES (1, 2, 3, 200, 2002, 2, 12, 1);"
                + "INSERT INTO LANRERO_001_FSATIR (BASLIK_ID, AMBAR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, CARPAN1, CARPAN2) VALUES (1, 2, 3, 200, 2001, 6, 1, 1);");
            var product = api_client.data(api.call("scan_code_all", new { kodu = "8690002000200", scan_all = true }));
            var by_warehouse = product["depot_items"].ToDictionary(x => (int)x["AMBAR_ID"], x => (double)x["MIKTAR"]);
            Assert.Equal(24, by_warehouse[1]);
            // In main units: 2 × 12 + 6 × 1 = 30 in warehouse 2, beside the fixture's 24 in
            // warehouse 1.
            Assert.Equal(30, by_warehouse[2]);
        }

        [Fact]
        public void scan_code_all_counts_what_left_an_address_against_it()
        {
            // A G_C 1 row takes 4 of L100 off shelf 11, and a G_C 0 row puts 4 onto shelf 12.
            using var api = api_("INSERT INTO LANRERO_001_ADRES_SATIRLARI (ADRESID, UZUN_ACIKLAMA, AMBAR_ID, ITEM_ID, BIRIM_ID, LOT_NO, MIKTAR, G_C, CARPAN1, CARPAN2, TURU) VALUES (11, 'Alan A/Cadde 1/Kapi 1/Kat 1/Raf 1', 1, 100, 1001, 'L100', 4, 1, 1, 1, 51);"
                + "INSERT INTO LANRERO_001_ADRES_SATIRLARI (ADRESID, UZUN_ACIKLAMA, AMBAR_ID, ITEM_ID, BIRIM_ID, LOT_NO, MIKTAR, G_C, CARPAN1, CARPAN2, TURU) VALUES (12, 'Alan A/Cadde 1/Kapi 1/Kat 1/Raf 2', 1, 100, 1001, 'L100', 4, 0, 1, 1, 52);");
            var lot = api_client.data(api.call("scan_code_all", new { kodu = "L100" }));
            var by_address = lot["depot_items"].ToDictionary(x => (int)x["ADRES_ID"], x => (double)x["MIKTAR"]);
            // 10 from the fixture minus the 4 that left gives 6.
            Assert.Equal(6, by_address[11]);
            Assert.Equal(4, by_address[12]);
        }

        [Fact]
        public void lot_check_gives_the_counted_lot()
        {
            using var api = api_("INSERT INTO LANRERO_001_DEPOSAYIMS (ID, BASLIK_ID, BIRIM_ID, SAYILAN_M, KULLANICI_ID, ADRES_ID, SIL) VALUES (1, 1, 1001, 3, 5, 11, 0);"
                + "INSERT INTO LANRERO_001_SERILOT_SAYIMI (SAYIM_SATIR_ID, MIKTAR, LOT_NO) VALUES (1, 3, 'L100');");
            var lot = api_client.data(api.call("lot_check", new { kodu = "L100", ADRES_ID = 11 }));
            Assert.Equal("L100", (string)lot["LOT_NO"]);
            Assert.Equal(3, (double)lot["MIKTAR"]);
        }

        [Fact]
        public void sayim_malzeme_adds_to_the_count_until_the_shelf_is_closed()
        {
            using var api = api_();
            var count = new { BASLIK_ID = 1, SAYILAN_M = 2, kodu = "8690001000100", ADRES_ID = 11, LOT_NO = "L100" };
            // Both calls add to the same count line, so the two scans of 2 total 4.
            Assert.True((bool)api.call("sayim_malzeme", count)["success"]);
            Assert.True((bool)api.call("sayim_malzeme", count)["success"]);
            var line = api_client.rows("SELECT * FROM LANRERO_001_DEPOSAYIMS").Single();
            Assert.Equal(4.0, line["SAYILAN_M"]);
            Assert.Equal(4.0, api_client.rows("SELECT * FROM LANRERO_001_SERILOT_SAYIMI").Single()["MIKTAR"]);
            // Counting opens the shelf for the count.
            Assert.Equal(true, api_client.rows("SELECT * FROM LANRERO_001_SAYIM_RAFLARI").Single()["ACIK_MI"]);
            // An unknown barcode is refused.
            Assert.False((bool)api.call("sayim_malzeme", new { BASLIK_ID = 1, SAYILAN_M = 2, kodu = "999", ADRES_ID = 11 })["success"]);

            Assert.True((bool)api.call("sayim_raf_kapat", new { BASLIK_ID = 1, ADRES_ID = 11 })["success"]);
            Assert.Equal(false, api_client.rows("SELECT * FROM LANRERO_001_SAYIM_RAFLARI").Single()["ACIK_MI"]);
            // Once the shelf is closed, further counts are refused and the total stays at 4.
            Assert.False((bool)api.call("sayim_malzeme", count)["success"]);
            Assert.Equal(4.0, api_client.rows("SELECT * FROM LANRERO_001_DEPOSAYIMS").Single()["SAYILAN_M"]);
        }

        [Fact]
        public void sayim_malzeme_answers_the_lot_quantity_of_this_count()
        {
            // A second count (header 3) with user 5 on its staff, so the same lot can be counted
            // under two headers.
            using var api = api_("INSERT INTO LANRERO_001_DEPOSAYIMB (ID, TARIH, KULLANICI_ID, ACIKLAMA, DURUM, DEPO_ID) VALUES (3, '2026-12-03 09:00:00', 5, 'Ara sayim', 1, 1);"
                + "INSERT INTO LANRERO_001_SAYIM_PERSONELLERI (SAYIM_ID, KULLANICI_ID) VALUES (3, 5);");
            api_client.data(api.call("sayim_malzeme", new { BASLIK_ID = 1, SAYILAN_M = 2, kodu = "8690001000100", LOT_NO = "L100" }));
            var other = api_client.data(api.call("sayim_malzeme", new { BASLIK_ID = 3, SAYILAN_M = 3, kodu = "8690001000100", LOT_NO = "L100" }));
            // The answer is 3, not 5: the lot quantity is kept per count header.
            Assert.Equal(3, (double)other["MIKTAR"]);
        }

        [Fact]
        public void scan_malzeme_gives_the_product_with_the_amount_counted()
        {
            // An existing count line of 7 in unit 2001 on shelf 12, which the SAYIM lookup reports
            // back.
            using var api = api_("INSERT INTO LANRERO_001_DEPOSAYIMS (BASLIK_ID, BIRIM_ID, SAYILAN_M, KULLANICI_ID, ADRES_ID, SIL) VALUES (1, 2001, 7, 5, 12, 0);");
            var product = api_client.data(api.call("scan_malzeme", new { kodu = "8690002000200", SAYIM = true, BASLIK_ID = 1, ADRES_ID = 12 }));
            Assert.Equal(200, (int)product["ITEM_ID"]);
            Assert.Equal(7, (double)product["SAYILAN_M"]);
            Assert.Equal("Invalid product!", (string)api.call("scan_malzeme", new { kodu = "999", SAYIM = false })["str"]);
        }

        [Fact]
        public void scan_malzeme_satis_gives_the_product_of_a_barcode()
        {
            using var api = api_();
            // A second barcode of item 200, which resolves to its KOLI unit.
            var product = api_client.data(api.call("scan_malzeme_satis", new { kodu = "8690002000217", BOLUM_ID = 0 }));
            Assert.Equal(200, (int)product["ITEM_ID"]);
            Assert.Equal("KOLI", (string)product["BIRIM"]);
        }

        [Fact]
        public void addresses_suggest_lists_the_addresses_holding_the_item()
        {
            using var api = api_();
            var list = api_client.data(api.call("addresses_suggest", new { ITEM_ID = 200, BIRIM_ID = 2001 }));
            var only = Assert.Single(list);
            Assert.Equal("RAF-12", (string)only["BARKOD"]);
            Assert.Equal(20, (double)only["MIKTAR"]);
            // Unit 2001 belongs to item 200, so asking for it with item 100 finds no address.
            Assert.Empty(api_client.data(api.call("addresses_suggest", new { ITEM_ID = 100, BIRIM_ID = 2001 })));
        }
    }
}
