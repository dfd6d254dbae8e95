/*
 * Records stock movement documents as header rows in the per-company FBASLIK table and line rows
 * in FSATIR, and reads them back for lists, details and reports. Each public set method follows
 * the same path. It checks the incoming lines with a set_validate method, then inserts one header
 * and reads its new ID with SELECT SCOPE_IDENTITY(). It hands that ID to a matching set_*items
 * method, which inserts the lines, passes lot and address data on to _SERILOT and
 * _ADRES_SATIRLARI, and counts lots for the reply text. Depot transfers run in two steps: a send
 * writes the header with TERMINAL_ALINDI 0, get_transfers lists such headers for the receiving
 * depot, and set_transfers or set_transfer_receive_v2 sets the flag and adds the receiving lines.
 * The read methods build SQL text the same way and map each result dictionary to a DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static DORROLOR.model.entity;
using static DORROLOR.db.dbc_sql;
using static DORROLOR.business.convert;
using DORROLOR.db;
using DORROLOR.business;
using DORROLOR.model;
using DORROLOR.model.dto;
using DORROLOR.ctrl;

namespace DORROLOR.data
{
    /// <summary>
    /// Static-only class with no fields, so every method works from its arguments and the database
    /// alone, and calls can run in any order except where one writes a header ID another one needs.
    /// </summary>
    public class _F
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. a'b
        /// becomes a''b. Null stays null, and a null interpolated between quotes becomes the empty
        /// literal ''. Values written into the SQL without quotes, such as integer IDs, do not pass
        /// through here.
        /// </summary>
        private static string sql_text(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Runs the checks for an order-based document in a fixed order and returns the first
        /// failing msg. The order is: empty lines, missing CARI_ID, the one-to-one check, and then,
        /// only when SATINALMA is false, stock quantity and, if check_bundle is set, bundle
        /// composition. A purchase therefore passes without any stock or bundle check. KULLANICI_ID
        /// is not read by any of these checks.
        /// </summary>
        public static msg set_validate(string firma_kod, int KULLANICI_ID, int AMBAR_ID, bool SATINALMA, bool check_bundle, FSATIR_CLIENT[] FSATIRs, SIPARIS_B _SIPARIS_B, string lang)
        {
            msg _msg = new msg();
            // An empty array fails before the order header is looked at; a null array would throw
            // here instead, since Length is read directly.
            if (FSATIRs.Length == 0)
            {
                _msg.str = "Items are empty!";
                _msg.success = false;
                return _msg;
            }
            if (!_SIPARIS_B.CARI_ID.HasValue)
            {
                _msg.success = false;
                _msg.str = "Order has no customer!";
                return _msg;
            }
            // The returned msg replaces _msg, so each later failure carries only its own text and
            // code.
            _msg = set_validate_one_to_one(firma_kod, FSATIRs, _SIPARIS_B);
            if (!_msg.success) { return _msg; }

            // SATINALMA comes from the order header's TUR being 0, decided by the caller.
            if (!SATINALMA)
            {
                _msg = set_validate_quantity(firma_kod, AMBAR_ID, FSATIRs);
                if (!_msg.success) { return _msg; }

                if (check_bundle)
                {
                    _msg = set_validate_bundle(firma_kod, AMBAR_ID, FSATIRs, _SIPARIS_B, lang);
                    if (!_msg.success) {
                        // Any bundle failure leaves with code "305", replacing whatever code
                        // set_validate_bundle set.
                        _msg.code = "305";
                        return _msg;
                    }
                }
            }
            _msg.success = true;
            return _msg;
        }

        /// <summary>
        /// Checks that, for each order row the lines point to, the lines send exactly what is still
        /// open on it. The open quantity is the order row's MIKTAR minus the FSATIR quantity
        /// already posted against that SIPARIS_SATIR_ID, counting TURU 3 or 7 rows, or TURU 51 rows
        /// when collect is true. The check runs only when the header has BIREBIR set or collect is
        /// true; otherwise it passes at once.
        /// </summary>
        public static msg set_validate_one_to_one(string firma_kod, FSATIR_CLIENT[] FSATIRs, SIPARIS_B _SIPARIS_B, bool collect = false)
        {
            msg _msg = new msg();

            // The filter text is appended to the SUM query as it stands, which is why it begins
            // with AND and a space.
            string TURU_TEXT = " AND (TURU = 3 OR TURU = 7)";

            if (collect)
            {
                TURU_TEXT = " AND TURU = 51";
            }

            // The single | evaluates both flags; either one being true enables the check.
            if (_SIPARIS_B.BIREBIR | collect)
            {
                int SIPARIS_ID = _SIPARIS_B.ID;
                // Loads the named order rows in one call. Their count is compared with the number
                // of distinct BIRIM_ID values among the lines: e.g. three lines with units 5, 5
                // and 8 form two groups, so exactly two order rows must come back.
                List<SIPARIS_S> _SIPARIS_Ss = _SIPARIS.get__all(firma_kod, FSATIRs.Select(x => x.SIPARIS_SATIR_ID).ToArray());

                if (_SIPARIS_Ss.Count() != FSATIRs.GroupBy(x => x.BIRIM_ID).Count())
                {
                    _msg.success = false;
                    _msg.str = "One or more items do not exist!";
                    return _msg;
                }

                for (int i = 0; i < FSATIRs.Count(); i++)
                {
                    int SIPARIS_SATIR_ID = FSATIRs[i].SIPARIS_SATIR_ID;

                    // Each line also loads its own order row, so a SIPARIS_SATIR_ID that returns
                    // null fails even if the count above matched.
                    SIPARIS_S _SIPARIS_S = _SIPARIS.get_row(firma_kod, SIPARIS_SATIR_ID);
                    if (_SIPARIS_S == null)
                    {
                        _msg.success = false;
                        _msg.str = "One or more items do not exist!";
                        return _msg;
                    }

                    double siparis_mik = _SIPARIS_S.MIKTAR;

                    // COALESCE makes an order row with no posted lines count as 0 rather than
                    // NULL, and DefaultIfEmpty("0") covers a result row without columns;
                    // convert._to_double then turns the value into a number.
                    var set_q = dbc_sql.query($"SELECT COALESCE(SUM(MIKTAR), 0) FROM LANRERO_{firma_kod}_FSATIR WHERE SIPARIS_SATIR_ID = {SIPARIS_SATIR_ID}{TURU_TEXT}").FirstOrDefault().Values.DefaultIfEmpty("0").FirstOrDefault();

                    double depo_mik = convert._to_double(set_q);

                    double amount_dif = siparis_mik - depo_mik;

                    // Lines are summed per BIRIM_ID, not per SIPARIS_SATIR_ID. Example: order
                    // MIKTAR 10 with 4 already posted leaves 6; lines of that unit with 2 and 4
                    // pass, while 2 and 3 (sum 5) fail. The test is exact double equality, so 6
                    // and 5.9999 differ.
                    double amount_dif_new = FSATIRs.Where(x => x.BIRIM_ID == FSATIRs[i].BIRIM_ID).Sum(x => x.MIKTAR);

                    if (amount_dif != amount_dif_new)
                    {
                        _msg.success = false;
                        _msg.str = "One or more items do not match!";
                        return _msg;
                    }
                }
            }

            _msg.success = true;
            return _msg;
        }

        /// <summary>
        /// Checks each line against stock in AMBAR_ID and stops at the first shortfall. The needed
        /// amount is MIKTAR times CARPAN1 times CARPAN2 as sent on the line, e.g. 3 at factors 12
        /// and 1 needs 36. That figure is compared with _MALZEME.get_QTY for the item, depot,
        /// ADRES_ID and LOT_NO.
        /// </summary>
        public static msg set_validate_quantity(string firma_kod, int AMBAR_ID, FSATIR_CLIENT[] FSATIRs)
        {
            msg _msg = new msg();

            for (int i = 0; i < FSATIRs.Length; i++)
            {
                double MIKTAR = FSATIRs[i].MIKTAR;
                int ITEM_ID = FSATIRs[i].ITEM_ID;
                int BIRIM_ID = FSATIRs[i].BIRIM_ID;
                double CARPAN1 = FSATIRs[i].CARPAN1;
                double CARPAN2 = FSATIRs[i].CARPAN2;
                string LOT_NO = FSATIRs[i].LOT_NO;
                int? ADRES_ID = FSATIRs[i].ADRES_ID;

                double amount = MIKTAR * (CARPAN1 * CARPAN2);

                // A missing product record fails the whole check before any stock figure is read.
                MALZEME _MALZEME_ROW = _MALZEME.get_(firma_kod, ITEM_ID);
                if (_MALZEME_ROW == null)
                {
                    _msg.success = false;
                    _msg.str = "Product not found!";
                    return _msg;
                }

                double depo_qty = _MALZEME.get_QTY(firma_kod, ITEM_ID, AMBAR_ID, ADRES_ID, LOT_NO);

                if (depo_qty < amount)
                {
                    // The key fields of the short line are written to the console before the
                    // failure is returned.
                    Console.WriteLine("firma_kod: " + firma_kod);
                    Console.WriteLine("ITEM_ID: " + ITEM_ID.ToString());
                    Console.WriteLine("BIRIM_ID: " + BIRIM_ID.ToString());
                    Console.WriteLine("ADRES_ID: " + ADRES_ID.ToString());
                    Console.WriteLine("LOT_NO: " + LOT_NO);

                    _msg.success = false;
                    _msg.str = "Requested quantity is greater than depo quantity!";
                    return _msg;
                }
                // A line with a LOT_NO must also be covered by the lot itself. The first lookup is
                // the lot amount for that BIRIM_ID; when short, the amount across the item in the
                // depot without a unit is tried. It fails only when both fall short, e.g. 36
                // needed with 20 in the unit and 40 overall passes.
                if (!String.IsNullOrEmpty(LOT_NO))
                {
                    depo_qty = _SERILOT.get_amount(firma_kod, LOT_NO, ITEM_ID, BIRIM_ID, AMBAR_ID);
                    if (depo_qty < amount)
                    {
                        depo_qty = _SERILOT.get_amount(firma_kod, LOT_NO, ITEM_ID, AMBAR_ID);
                        if (depo_qty < amount)
                        {
                            _msg.success = false;
                            _msg.str = "Requested quantity is greater than party quantity!";
                            return _msg;
                        }
                    }
                }
            }

            _msg.success = true;
            return _msg;
        }


        /// <summary>
        /// Fails on the first line whose lot number already holds stock in the depot, i.e. whose
        /// lot lookup returns a positive amount_depo. Lines without a lot, lots the lookup does not
        /// find, and lots with amount_depo zero or below are skipped. The reply is the translated
        /// text followed by the product title.
        /// </summary>
        public static msg set_validate_lot_unique(string firma_kod, int AMBAR_ID, List<waybill_item_dto_set> items, string lang)
        {
            // Starts as a success through the five-argument msg constructor; the loop changes it
            // only on a failure.
            msg _msg = new msg(true, "", "", "", 0);

            for (int i = 0; i < items.Count(); i++)
            {
                string LOT_NO = items[i].lot_no;
                if (String.IsNullOrEmpty(LOT_NO))
                {
                    continue;
                }

                product_dto_comp _product_dto_comp = _SERILOT.get__view_v2(firma_kod, AMBAR_ID, items[i].stuff_id, LOT_NO);
                if (_product_dto_comp == null)
                {
                    continue;
                }

                if (_product_dto_comp.amount_depo <= 0)
                {
                    continue;
                }

                Console.WriteLine("firma_kod: " + firma_kod);
                Console.WriteLine("ITEM_ID: " + _product_dto_comp.stuff_id.ToString());
                Console.WriteLine("BIRIM_ID: " + _product_dto_comp.unit_id.ToString());
                Console.WriteLine("LOT_NO: " + LOT_NO);

                _msg.success = false;
                _msg.str = _languages.val(lang, "Lot already exist") + ": " + _product_dto_comp.title;
                return _msg;
            }

            _msg.success = true;
            return _msg;
        }

        /// <summary>
        /// The same stock check as the FSATIR_CLIENT overload, applied to waybill items through
        /// amount, unit_id, factor_1 and factor_2. ADRES_ID is always null here, so get_QTY never
        /// receives an address for these items.
        /// </summary>
        public static msg set_validate_quantity(string firma_kod, int AMBAR_ID, List<waybill_item_dto_set> items)
        {
            msg _msg = new msg();

            for (int i = 0; i < items.Count(); i++)
            {
                double MIKTAR = items[i].amount;
                int ITEM_ID = items[i].stuff_id;
                int BIRIM_ID = items[i].unit_id;
                double CARPAN1 = items[i].factor_1;
                double CARPAN2 = items[i].factor_2;
                string LOT_NO = items[i].lot_no;
                int? ADRES_ID = null;

                double amount = MIKTAR * (CARPAN1 * CARPAN2);

                MALZEME _MALZEME_ROW = _MALZEME.get_(firma_kod, ITEM_ID);
                if (_MALZEME_ROW == null)
                {
                    _msg.success = false;
                    _msg.str = "Product not found!";
                    return _msg;
                }

                double depo_qty = _MALZEME.get_QTY(firma_kod, ITEM_ID, AMBAR_ID, ADRES_ID, LOT_NO);

                if (depo_qty < amount)
                {
                    Console.WriteLine("firma_kod: " + firma_kod);
                    Console.WriteLine("ITEM_ID: " + ITEM_ID.ToString());
                    Console.WriteLine("BIRIM_ID: " + BIRIM_ID.ToString());
                    Console.WriteLine("ADRES_ID: " + ADRES_ID.ToString());
                    Console.WriteLine("LOT_NO: " + LOT_NO);

                    _msg.success = false;
                    _msg.str = "Requested quantity is greater than depo quantity!";
                    return _msg;
                }
                // The lot check follows the same two-step order as the array overload: per unit
                // first, then without the unit.
                if (!String.IsNullOrEmpty(LOT_NO))
                {
                    depo_qty = _SERILOT.get_amount(firma_kod, LOT_NO, ITEM_ID, BIRIM_ID, AMBAR_ID);
                    if (depo_qty < amount)
                    {
                        depo_qty = _SERILOT.get_amount(firma_kod, LOT_NO, ITEM_ID, AMBAR_ID);
                        if (depo_qty < amount)
                        {
                            _msg.success = false;
                            _msg.str = "Requested quantity is greater than party quantity!";
                            return _msg;
                        }
                    }
                }
            }

            _msg.success = true;
            return _msg;
        }

        /// <summary>
        /// Loads every order row of the header and checks the bundles against them.
        /// </summary>
        public static msg set_validate_bundle(string firma_kod, int AMBAR_ID, FSATIR_CLIENT[] FSATIRs, SIPARIS_B _SIPARIS_B, string lang)
        {
            List<SIPARIS_S> _SIPARIS_Ss = _SIPARIS.get__all(firma_kod, _SIPARIS_B.ID);
            return set_validate_bundle(firma_kod, AMBAR_ID, FSATIRs, _SIPARIS_Ss, lang);
        }

        /// <summary>
        /// Loads the order rows from an ID array instead; set_depo_send passes the lines'
        /// SIPARIS_SATIR_ID values here.
        /// </summary>
        public static msg set_validate_bundle(string firma_kod, int AMBAR_ID, FSATIR_CLIENT[] FSATIRs, int[] SIPARIS_IDs, string lang)
        {
            List<SIPARIS_S> _SIPARIS_Ss = _SIPARIS.get__all(firma_kod, SIPARIS_IDs);
            return set_validate_bundle(firma_kod, AMBAR_ID, FSATIRs, _SIPARIS_Ss, lang);
        }

        /// <summary>
        /// For each BUNDLE_ID on the order rows, checks that the lines hold whole, equal multiples
        /// of that bundle's recipe. The bundle count comes from the client line with the smallest
        /// MIKTAR for the bundle, divided by that component's recipe MIKTAR and truncated to int.
        /// Every recipe component then needs a line whose MIKTAR divided by its recipe MIKTAR
        /// equals that count exactly. A failing bundle adds its ACIKLAMASI to a comma-separated
        /// list, and the check moves on to the next bundle.
        /// </summary>
        public static msg set_validate_bundle(string firma_kod, int AMBAR_ID, FSATIR_CLIENT[] FSATIRs, List<SIPARIS_S> SIPARIS_Ss, string lang)
        {
            msg _msg = new msg();
            _msg.success = true;

            // Order rows without a BUNDLE_ID take no part; with none left, the method returns
            // success.
            var _grouped = SIPARIS_Ss.Where(x => x.BUNDLE_ID != null).GroupBy(x => x.BUNDLE_ID);

            string BUNDLE_ACIKLAMASIs = "";

            foreach (var row in _grouped)
            {
                // Value is safe to read because null keys were filtered out just above.
                int BUNDLE_ID = row.Key.Value;
                BUNDLE _BUNDLE_ROW = _BUNDLE.get_(firma_kod, BUNDLE_ID);
                string BUNDLE_ACIKLAMASI = _BUNDLE_ROW.ACIKLAMASI;

                List<BUNDLE_MALZEME> _BUNDLE_MALZEMEs = _BUNDLE_MALZEME.get_bundle(firma_kod, BUNDLE_ID);

                // First() throws when no client line carries this BUNDLE_ID, so every bundle on
                // the order must appear among the lines.
                FSATIR_CLIENT FSATIR_min = FSATIRs.Where(x => x.BUNDLE_ID == BUNDLE_ID)
                                                  .OrderBy(x => x.MIKTAR).First();

                BUNDLE_MALZEME _BUNDLE_MALZEME_min = _BUNDLE_MALZEMEs
                                                 .FirstOrDefault(x =>
                                                     x.MALZEME_ID == FSATIR_min.ITEM_ID
                                                     && x.BUNDLE_ID == FSATIR_min.BUNDLE_ID
                                                     && x.MALZEME_BIRIM_ID == FSATIR_min.BIRIM_ID);
                // This is the only failure that returns at once, without a bundle name or code.
                if (_BUNDLE_MALZEME_min == null)
                {
                    _msg.success = false;
                    _msg.str = "Bundle items not found!";
                    return _msg;
                }

                double MIKTAR_min = FSATIR_min.MIKTAR;
                double bundle_m = _BUNDLE_MALZEME_min.MIKTAR;
                // Example: the smallest line is 4 against a recipe of 2, giving 2 bundles. A
                // component with recipe 3 then needs exactly 6; 7 fails, since 7 / 3 is about
                // 2.33. A smallest line of 5 against 2 gives (int)2.5 = 2, and that same line's
                // own check, 5 / 2 = 2.5, then fails.
                int BUNDLE_COUNT = (int)(MIKTAR_min / bundle_m);

                foreach (var BUNDLE_MALZEME in _BUNDLE_MALZEMEs)
                {
                    FSATIR_CLIENT _FSATIR_CLIENT = FSATIRs.FirstOrDefault(x => x.ITEM_ID == BUNDLE_MALZEME.MALZEME_ID
                                                                    && x.BUNDLE_ID == BUNDLE_MALZEME.BUNDLE_ID
                                                                    && x.BIRIM_ID == BUNDLE_MALZEME.MALZEME_BIRIM_ID);
                    // A recipe component with no line of the same item, bundle and unit marks this
                    // bundle failed and leaves the inner loop.
                    if (_FSATIR_CLIENT == null)
                    {
                        _msg.success = false;
                        // Names are joined with ", " in the order the bundles are met, e.g. two
                        // failures give "A, B".
                        BUNDLE_ACIKLAMASIs = (BUNDLE_ACIKLAMASIs == "" ? BUNDLE_ACIKLAMASI : BUNDLE_ACIKLAMASIs + ", " + BUNDLE_ACIKLAMASI);
                        break;
                    }
                    double MIKTAR_ind = _FSATIR_CLIENT.MIKTAR;
                    double bundle_m_ind = BUNDLE_MALZEME.MIKTAR;

                    if (MIKTAR_ind / bundle_m_ind != BUNDLE_COUNT)
                    {
                        _msg.success = false;
                        BUNDLE_ACIKLAMASIs = (BUNDLE_ACIKLAMASIs == "" ? BUNDLE_ACIKLAMASI : BUNDLE_ACIKLAMASIs + ", " + BUNDLE_ACIKLAMASI);
                        break;
                    }
                }
            }

            // The translated template gets {BUNDLE_ACIKLAMASIs} replaced by the collected names,
            // and code "305" is set only when at least one name was collected.
            if (!_msg.success)
            {
                if (String.IsNullOrEmpty(BUNDLE_ACIKLAMASIs))
                {
                    _msg.str = _languages.val(lang, "Bundle items do not match");
                }
                else
                {
                    _msg.str = _languages.val(lang, "Bundle items are not match");
                    _msg.str = _msg.str.Replace("{BUNDLE_ACIKLAMASIs}", BUNDLE_ACIKLAMASIs);
                }
                if (!String.IsNullOrEmpty(BUNDLE_ACIKLAMASIs))
                {
                    _msg.code = "305";
                }
                return _msg;
            }

            _msg.success = true;
            return _msg;
        }
        /// <summary>
        /// Compares received lines with the stored rows of the source transfer document. Lines are
        /// first kept only if their ITEM_ID and BIRIM_ID pair appears in the stored rows, then
        /// grouped by that pair. The group count must equal the number of distinct pairs stored,
        /// any line with an unknown pair fails, and each group's summed YM must equal the stored
        /// MIKTAR sum for the pair. user_id is not read.
        /// </summary>
        public static msg set_validate_transfers(int user_id, string firma_kod, FSATIR_CLIENT[] FSATIRs, List<FSATIR> FSATIRs_db, string lang)
        {
            msg _msg = new msg();
            _msg.success = true;

            int count_missing = 0;
            int count_mismatch = 0;

            var g = FSATIRs.Where(
                x => FSATIRs_db.Any(y => x.ITEM_ID == y.ITEM_ID && x.BIRIM_ID == y.BIRIM_ID)
            ).GroupBy(x => new { x.ITEM_ID, x.BIRIM_ID });

            // Example: the stored rows hold pairs A and B. Lines carrying only A give 1 group
            // against 2 and fail, with {fss_count} 1 and {fssdb_count} 2 put into the template.
            if (g.Count() != FSATIRs_db.GroupBy(x => new { x.ITEM_ID, x.BIRIM_ID }).Count())
            {
                _msg.success = false;

                int fssdb_count = FSATIRs_db.GroupBy(x => new { x.ITEM_ID, x.BIRIM_ID }).Count();
                int fss_count = g.Count();

                _msg.str = _languages.val(lang, "item(s) expected, but item(s) sent!");
                _msg.str = _msg.str.Replace("{fss_count}", fss_count.ToString()).Replace("{fssdb_count}", fssdb_count.ToString());
                return _msg;
            }

            // The grouping above dropped unknown pairs, so this loop is what rejects a scanned
            // pair that is not on the source transfer.
            for (int i = 0; i < FSATIRs.Length; i++)
            {
                FSATIR_CLIENT row = FSATIRs[i];
                var FSATIR = FSATIRs_db.FirstOrDefault(x => row.ITEM_ID == x.ITEM_ID && row.BIRIM_ID == x.BIRIM_ID);
                if (FSATIR == null)
                {
                    _msg.success = false;
                    _msg.str = _languages.val(lang, "You scanned items that do not exist on the source transfer!");
                    return _msg;
                }
            }

            foreach (var row in g)
            {
                // Example: two lines of pair A with YM 3 and 2 give 5, which must equal the stored
                // MIKTAR sum for A, e.g. one row of 5.
                var b = row.Sum(x => x.YM) == FSATIRs_db.Where(x => row.Key.ITEM_ID == x.ITEM_ID && row.Key.BIRIM_ID == x.BIRIM_ID).Sum(x => x.MIKTAR);
                if (!b)
                {
                    _msg.success = false;

                    // Mismatches are counted instead of returned at once, so the message can say
                    // how many pairs differ.
                    count_mismatch += 1;
                }
            }

            if (!_msg.success)
            {
                _msg.str = _languages.val(lang, "item(s) are missing! item(s) do not match!");
                _msg.str = _msg.str.Replace("{count_missing}", count_missing.ToString()).Replace("{count_missmatch}", count_mismatch.ToString());
            }

            return _msg;
        }

        /// <summary>
        /// Passes each line unless all four of these hold: it names an ADRES_ID, the item has
        /// address assignments in the depot, the ADRES_ID is not one of their BOLUM_ID values, and
        /// has_stock reports no stock of that item and unit there. Lines without an address, and
        /// items without any assignments, always pass. The first line that meets all four ends the
        /// check with a failure.
        /// </summary>
        public static msg set_validate_address(string firma_kod, FSATIR_CLIENT[] FSATIRs, int AMBAR_ID)
        {
            msg _msg = new msg();

            for (int i = 0; i < FSATIRs.Length; i++)
            {
                int ITEM_ID = FSATIRs[i].ITEM_ID;
                int BIRIM_ID = FSATIRs[i].BIRIM_ID;
                int? ADRES_ID = FSATIRs[i].ADRES_ID;

                if (ADRES_ID != null)
                {
                    List<URUN_ADRESLER> _URUN_ADRESLER = _URUN_ADRESLERI.get_(firma_kod, ITEM_ID, AMBAR_ID);
                    if (_URUN_ADRESLER.Count() != 0)
                    {
                        if (!_URUN_ADRESLER.Any(x => x.BOLUM_ID == ADRES_ID))
                        {
                            if (!_ADRES_SATIRLARI.has_stock(firma_kod, AMBAR_ID, ITEM_ID, BIRIM_ID, ADRES_ID.Value))
                            {
                                _msg.success = false;
                                _msg.str = "Some addresses for this item is not valid";
                                return _msg;
                            }
                        }
                    }
                }
            }

            _msg.success = true;
            return _msg;
        }

        /// <summary>
        /// Creates an order-based document from posted parameters. The header data comes from the
        /// order with BASLIK_ID. For type "plan" it comes instead from the _SEVKIYAT record of that
        /// ID, with SEVKIYAT_ID, BELGE_NO, ACIKLAMASI and MUSTERI_SIPARIS_NO copied from the order
        /// that owns the first line's order row. After set_validate passes, one FBASLIK row is
        /// inserted, set_items writes the lines, and a plan is marked shipped and unlocked.
        /// </summary>
        public static msg set(string firma_kod, int KULLANICI_ID, Dictionary<string, string> parameters, string lang)
        {
            msg _msg = new msg();

            // F_CLIENT parses the posted parameters into the header fields and the FSATIRs array
            // used throughout.
            F_CLIENT _F_CLIENT = new F_CLIENT(parameters);

            SIPARIS_B _SIPARIS_B = _SIPARIS.get_(firma_kod, _F_CLIENT.BASLIK_ID);
            // The indexer throws KeyNotFoundException when "type" is absent, so every caller must
            // send it.
            if (parameters["type"] == "plan")
            {
                _SIPARIS_B = new SIPARIS_B(_SEVKIYAT.get_(firma_kod, _F_CLIENT.BASLIK_ID));
                // Only the first line's order row is looked up, so all header fields of a plan
                // come from that one order.
                int SIPARIS_BASLIK_ID = _SIPARIS.get_row(firma_kod, _F_CLIENT.FSATIRs.FirstOrDefault().SIPARIS_SATIR_ID).BASLIK_ID;
                SIPARIS_B _SIPARIS_B_n = _SIPARIS.get_(firma_kod, SIPARIS_BASLIK_ID);

                _SIPARIS_B.SEVKIYAT_ID = _SIPARIS_B_n.SEVKIYAT_ID;
                _SIPARIS_B.BELGE_NO = _SIPARIS_B_n.BELGE_NO;
                _SIPARIS_B.ACIKLAMASI = _SIPARIS_B_n.ACIKLAMASI;
                _SIPARIS_B.MUSTERI_SIPARIS_NO = _SIPARIS_B_n.BELGE_NO;
            }
            else
            {
                // Outside plans the customer order number is simply the order's own BELGE_NO.
                _SIPARIS_B.MUSTERI_SIPARIS_NO = _SIPARIS_B.BELGE_NO;
            }

            KULLANICI _KULLANICI = _KULLANICILAR.get_(KULLANICI_ID);
            int AMBAR_ID = _KULLANICI.DEPO_ID;
            // TUR 0 on the order marks a purchase; any other value picks order_sale as the header
            // TUR.
            bool SATINALMA = _SIPARIS_B.TUR == 0;
            int TURU = (int)enum_row_parent_type.order_purchase; if (!SATINALMA) { TURU = (int)enum_row_parent_type.order_sale; }
            _msg = set_validate(firma_kod, KULLANICI_ID, AMBAR_ID, SATINALMA, _F_CLIENT.check_bundle, _F_CLIENT.FSATIRs, _SIPARIS_B, lang);
            if (!_msg.success) { return _msg; }



            int? SEVKIYAT_ID = _SIPARIS_B.SEVKIYAT_ID;
            string BELGE_NO = _SIPARIS_B.BELGE_NO;
            string ACIKLAMASI = _SIPARIS_B.ACIKLAMASI;
            string TARIH = DateTime.Now.ToString(dt_format);
            long SAAT = stringify.dt_to_saat(DateTime.Now);
            int AMBAR_ID1 = AMBAR_ID;
            int AMBAR_ID2 = AMBAR_ID;
            string MUSTERI_SIPARIS_NO = _SIPARIS_B.MUSTERI_SIPARIS_NO;
            string TESLIM_TARIHI = TARIH;
            // When TESLIM_TARIHI cannot be formatted, the current time text set just above stays
            // in place and the exception is discarded.
            try { TESLIM_TARIHI = _SIPARIS_B.TESLIM_TARIHI.ToString(dt_format); } catch (Exception) { }

            // AMBAR_ID1 and AMBAR_ID2 both take the user's depot. The batch ends with SELECT
            // SCOPE_IDENTITY(), whose single value is the new header ID.
            var q_out = dbc_sql.query($@"
                            INSERT INTO LANRERO_{firma_kod}_FBASLIK 
                            (CARI_ID, SEVKIYAT_ID, FIS_NO, BELGE_NO, ACIKLAMASI, TARIH, SAAT, AMBAR_ID1, AMBAR_ID2, TUR, MUSTERI_SIPARIS_NO, TESLIM_TARIHI)
                            VALUES ({convert._to_string(_SIPARIS_B.CARI_ID)}, {convert._to_string(SEVKIYAT_ID)}, '{sql_text(_F_CLIENT.FIS_NO)}', '{sql_text(BELGE_NO)}',
                                 '{sql_text(ACIKLAMASI)}', '{TARIH}', '{SAAT}', {AMBAR_ID1}, '{AMBAR_ID2}',
                            '{TURU}','{sql_text(MUSTERI_SIPARIS_NO)}','{TESLIM_TARIHI}');
                            SELECT SCOPE_IDENTITY();");
            // Any empty result means no ID came back; the method stops with success false before
            // any line is written.
            if (q_out == null || q_out.FirstOrDefault() == null || q_out.FirstOrDefault().Values == null || q_out.FirstOrDefault().Values.Count == 0)
            {
                _msg.success = false;
                _msg.str = "FBASLIK_ID not found!";
                return _msg;
            }
            int FBASLIK_ID = convert._to_int(q_out.FirstOrDefault().Values.First());


            // set_items returns how many lines carried a lot. With 0, the plain reply is used;
            // otherwise {LOTs} and {Items} are filled, e.g. 2 and 5 for two lot lines among five.
            int lot_inserted = set_items(firma_kod, KULLANICI_ID, SATINALMA, _F_CLIENT, FBASLIK_ID, AMBAR_ID);

            _msg.success = true;

            if (lot_inserted == 0)
            {
                _msg.str = "Items were successfully submitted.";
            }
            else
            {
                _msg.str = _languages.val(lang, "Lots were successfully transferred.");
                _msg.str = _msg.str.Replace("{LOTs}", lot_inserted.ToString());
                _msg.str = _msg.str.Replace("{Items}", _F_CLIENT.FSATIRs.Count().ToString());
            }

            // Runs only after the lines are written, so a plan whose header insert failed is
            // neither marked shipped nor unlocked.
            if (parameters["type"] == "plan")
            {
                _SEVKIYAT.set_as_shipped(firma_kod, _F_CLIENT.BASLIK_ID);
                _SEVKIYAT.unlock_(firma_kod, _F_CLIENT.BASLIK_ID);
            }

            return _msg;
        }

        /// <summary>
        /// The same flow as set, fed by a waybill_dto_set. task_id plays the role of BASLIK_ID, the
        /// items become FSATIR_CLIENT objects for validation, and set_items_v2 writes the lines.
        /// The header ACIKLAMASI comes from the waybill's desc rather than from the order.
        /// </summary>
        public static msg set_v2(string firma_kod, int user_id, waybill_dto_set _waybill, string type, string lang)
        {
            msg _msg = new msg();

            SIPARIS_B _SIPARIS_B = _SIPARIS.get_(firma_kod, _waybill.task_id);
            if (type == "plan")
            {
                _SIPARIS_B = new SIPARIS_B(_SEVKIYAT.get_(firma_kod, _waybill.task_id));
                // task_item_id.Value throws when the first item has no order row ID.
                int SIPARIS_BASLIK_ID = _SIPARIS.get_row(firma_kod, _waybill.items.FirstOrDefault().task_item_id.Value).BASLIK_ID;
                SIPARIS_B _SIPARIS_B_n = _SIPARIS.get_(firma_kod, SIPARIS_BASLIK_ID);

                _SIPARIS_B.SEVKIYAT_ID = _SIPARIS_B_n.SEVKIYAT_ID;
                _SIPARIS_B.BELGE_NO = _SIPARIS_B_n.BELGE_NO;
                _SIPARIS_B.ACIKLAMASI = _SIPARIS_B_n.ACIKLAMASI;
                _SIPARIS_B.MUSTERI_SIPARIS_NO = _SIPARIS_B_n.BELGE_NO;
            }
            else
            {
                _SIPARIS_B.MUSTERI_SIPARIS_NO = _SIPARIS_B.BELGE_NO;
            }

            KULLANICI _KULLANICI = _KULLANICILAR.get_(user_id);
            int AMBAR_ID = _KULLANICI.DEPO_ID;
            bool SATINALMA = _SIPARIS_B.TUR == 0;
            int TURU = (int)enum_row_parent_type.order_purchase; if (!SATINALMA) { TURU = (int)enum_row_parent_type.order_sale; }
            // The items are converted once for validation only; set_items_v2 reads the original
            // waybill items again.
            _msg = set_validate(firma_kod, user_id, AMBAR_ID, SATINALMA, _waybill.check_bundle, _waybill.items.Select(x => new FSATIR_CLIENT(x)).ToArray(), _SIPARIS_B, lang);
            if (!_msg.success) { return _msg; }

            int? SEVKIYAT_ID = _SIPARIS_B.SEVKIYAT_ID;
            string BELGE_NO = _SIPARIS_B.BELGE_NO;
            string TARIH = DateTime.Now.ToString(dt_format);
            long SAAT = stringify.dt_to_saat(DateTime.Now);
            int AMBAR_ID1 = AMBAR_ID;
            int AMBAR_ID2 = AMBAR_ID;
            string MUSTERI_SIPARIS_NO = _SIPARIS_B.MUSTERI_SIPARIS_NO;
            string TESLIM_TARIHI = TARIH;
            try { TESLIM_TARIHI = _SIPARIS_B.TESLIM_TARIHI.ToString(dt_format); } catch (Exception) { }

            var q_out = dbc_sql.query($@"
                            INSERT INTO LANRERO_{firma_kod}_FBASLIK 
                            (CARI_ID, SEVKIYAT_ID, FIS_NO, BELGE_NO, ACIKLAMASI, TARIH, SAAT, AMBAR_ID1, AMBAR_ID2, TUR, MUSTERI_SIPARIS_NO, TESLIM_TARIHI)
                            VALUES ({convert._to_string(_SIPARIS_B.CARI_ID)}, {convert._to_string(SEVKIYAT_ID)}, '{sql_text(_waybill.no)}', '{sql_text(BELGE_NO)}',
                                 '{sql_text(_waybill.desc)}', '{TARIH}', '{SAAT}', {AMBAR_ID1}, '{AMBAR_ID2}',
                            '{TURU}','{sql_text(MUSTERI_SIPARIS_NO)}','{TESLIM_TARIHI}');
                            SELECT SCOPE_IDENTITY();");
            if (q_out == null || q_out.FirstOrDefault() == null || q_out.FirstOrDefault().Values == null || q_out.FirstOrDefault().Values.Count == 0)
            {
                _msg.success = false;
                _msg.str = "FBASLIK_ID not found!";
                return _msg;
            }
            int DOCUMENT_ID = convert._to_int(q_out.FirstOrDefault().Values.First());

            int lot_inserted = set_items_v2(firma_kod, user_id, SATINALMA, _waybill, DOCUMENT_ID, AMBAR_ID);

            _msg.success = true;

            if (lot_inserted == 0)
            {
                _msg.str = "Items were successfully submitted.";
            }
            else
            {
                _msg.str = _languages.val(lang, "Lots were successfully transferred.");
                _msg.str = _msg.str.Replace("{LOTs}", lot_inserted.ToString());
                _msg.str = _msg.str.Replace("{Items}", _waybill.items.Count().ToString());
            }

            if (type == "plan")
            {
                _SEVKIYAT.set_as_shipped(firma_kod, _waybill.task_id);
                _SEVKIYAT.unlock_(firma_kod, _waybill.task_id);
            }

            return _msg;
        }

        /// <summary>
        /// Writes a customer document from product_dto_comp lines, with the caller choosing depot
        /// and type. The types order_sale, consumption, return_buy and exit check stock with
        /// set_validate_quantity; every other type checks instead that no lot number already holds
        /// stock. The header goes in with an empty BELGE_NO and type as TUR, and set_items_teltalio
        /// writes the lines.
        /// </summary>
        public static msg set_teltalio(string firma_kod, int KULLANICI_ID, int AMBAR_ID, string shipment_code, string shipment_desc, int customer_id, List<product_dto_comp> items, int type, string lang)
        {
            msg _msg = new msg();

            // The type is compared with enum_row_parent_type values, while the same number is
            // later handed to set_items_teltalio, which compares it with enum_rows_type values.
            if (type == (int)enum_row_parent_type.order_sale || type == (int)enum_row_parent_type.consumption || type == (int)enum_row_parent_type.return_buy || type == (int)enum_row_parent_type.exit)
            {
                msg msg_2 = set_validate_quantity(firma_kod, AMBAR_ID, items.Select(x => new waybill_item_dto_set(x)).ToList());
                if (!msg_2.success)
                {
                    return msg_2;
                }
            }
            else
            {
                msg msg_2 = set_validate_lot_unique(firma_kod, AMBAR_ID, items.Select(x => new waybill_item_dto_set(x)).ToList(), lang);
                if (!msg_2.success)
                {
                    return msg_2;
                }
            }

            int TURU = type;

            string TARIH = DateTime.Now.ToString(dt_format);
            long SAAT = stringify.dt_to_saat(DateTime.Now);
            string TESLIM_TARIHI = TARIH;
            
            // Only AMBAR_ID1 is set on this header, and TESLIM_TARIHI is the same text as TARIH.
            var q_out = dbc_sql.query($@"
                            INSERT INTO LANRERO_{firma_kod}_FBASLIK 
                                (CARI_ID, FIS_NO, BELGE_NO, ACIKLAMASI, TARIH, SAAT, AMBAR_ID1, TUR, TESLIM_TARIHI)
                            VALUES
                                ({customer_id}, '{sql_text(shipment_code)}', '',
                                    '{sql_text(shipment_desc)}', '{TARIH}', '{SAAT}', {AMBAR_ID},
                                '{TURU}', '{TESLIM_TARIHI}');
                            SELECT SCOPE_IDENTITY();");
            if (q_out == null || q_out.FirstOrDefault() == null || q_out.FirstOrDefault().Values == null || q_out.FirstOrDefault().Values.Count == 0)
            {
                _msg.str = "couldn't insert shipment waybill!";
                return _msg;
            }
            int DOCUMENT_ID = convert._to_int(q_out.FirstOrDefault().Values.First());


            // customer_id is passed on so each lot save can record it.
            int lot_inserted = set_items_teltalio(firma_kod, KULLANICI_ID, items, DOCUMENT_ID, AMBAR_ID, customer_id, TURU);

            _msg.success = true;

            if (lot_inserted == 0)
            {
                _msg.str = "Items were successfully submitted.";
            }
            else
            {
                _msg.str = _languages.val(lang, "Lots were successfully transferred.");
                _msg.str = _msg.str.Replace("{LOTs}", lot_inserted.ToString());
                _msg.str = _msg.str.Replace("{Items}", items.Count().ToString());
            }

            return _msg;
        }

        /// <summary>
        /// Converts product_dto_comp lines to waybill items and delegates to set_transfer_send_v2.
        /// </summary>
        public static msg set_transfer_send_teltalio(string firma_kod, int KULLANICI_ID, int AMBAR_ID1, int AMBAR_ID2, string shipment_code, string shipment_desc, List<product_dto_comp> items, int type, int item_type, string lang)
        {
            return set_transfer_send_v2(firma_kod, KULLANICI_ID, AMBAR_ID1, AMBAR_ID2, shipment_code, shipment_desc, items
                .Select(x => new waybill_item_dto_set(x)).ToList(), type, item_type, lang);
        }

        /// <summary>
        /// Opens a transfer between AMBAR_ID1 and AMBAR_ID2. The header is written with
        /// TERMINAL_GONDERILDI 1, TERMINAL_ALINDI 0, GONDEREN_PERSONEL_ID and GONDERI_ZAMANI, and
        /// the new ID is returned in msg.data for the later receive call. Stock in AMBAR_ID1 is
        /// checked only when item_type is transfer_depo_send.
        /// </summary>
        public static msg set_transfer_send_v2(string firma_kod, int KULLANICI_ID, int AMBAR_ID1, int AMBAR_ID2, string shipment_code, string shipment_desc, List<waybill_item_dto_set> items, int type, int item_type, string lang)
        {
            msg _msg = new msg();

            if (item_type == (int)enum_rows_type.transfer_depo_send)
            {
                msg msg_2 = set_validate_quantity(firma_kod, AMBAR_ID1, items);
                if (!msg_2.success)
                {
                    return msg_2;
                }
            }
            
            int TURU = type;

            string TARIH = DateTime.Now.ToString(dt_format);
            long SAAT = stringify.dt_to_saat(DateTime.Now);
            string TESLIM_TARIHI = TARIH;

            var q_out = dbc_sql.query($@"
                        INSERT INTO LANRERO_{firma_kod}_FBASLIK 
                            (FIS_NO, BELGE_NO, ACIKLAMASI, TARIH, TESLIM_TARIHI, SAAT, AMBAR_ID1, AMBAR_ID2, TUR, TERMINAL_ALINDI, GONDERI_ZAMANI, GONDEREN_PERSONEL_ID, TERMINAL_GONDERILDI)
                        VALUES
                            ('{sql_text(shipment_code)}', '', '{sql_text(shipment_desc)}', '{TARIH}', '{TESLIM_TARIHI}', '{SAAT}', {AMBAR_ID1}, {AMBAR_ID2}, '{TURU}', 0, '{TARIH}', {KULLANICI_ID}, 1);
                        SELECT SCOPE_IDENTITY();");
            if (q_out == null || q_out.FirstOrDefault() == null || q_out.FirstOrDefault().Values == null || q_out.FirstOrDefault().Values.Count == 0)
            {
                _msg.str = "couldn't insert shipment waybill!";
                return _msg;
            }
            int DOCUMENT_ID = convert._to_int(q_out.FirstOrDefault().Values.First());

            // Lines are booked in AMBAR_ID1 for the send item type and in AMBAR_ID2 for any other.
            int lot_inserted = set_transfer_items_v2(firma_kod, KULLANICI_ID, items, DOCUMENT_ID, item_type == (int)enum_rows_type.transfer_depo_send ? AMBAR_ID1 : AMBAR_ID2, item_type);

            _msg.success = true;

            if (lot_inserted == 0)
            {
                _msg.str = "Items were successfully submitted.";
            }
            else
            {
                _msg.str = _languages.val(lang, "Lots were successfully transferred.");
                _msg.str = _msg.str.Replace("{LOTs}", lot_inserted.ToString());
                _msg.str = _msg.str.Replace("{Items}", items.Count().ToString());
            }

            // The header ID travels back as text so the receive step can pass it as FBASLIK_ID.
            _msg.data = DOCUMENT_ID.ToString();

            return _msg;
        }

        /// <summary>
        /// Converts product_dto_comp lines to waybill items and delegates to
        /// set_transfer_receive_v2.
        /// </summary>
        public static msg set_transfer_receive_teltalio(string firma_kod, int KULLANICI_ID, int FBASLIK_ID, int AMBAR_ID, List<product_dto_comp> items, string lang)
        {
            return set_transfer_receive_v2(firma_kod, KULLANICI_ID, FBASLIK_ID, AMBAR_ID, items.Select(x => new waybill_item_dto_set(x)).ToList(), lang);
        }

        /// <summary>
        /// Marks a transfer header as received, setting TERMINAL_ALINDI 1, ALINMA_ZAMANI and the
        /// receiving user. It then inserts its lines as transfer_depo_receive rows in AMBAR_ID
        /// under that same header.
        /// </summary>
        public static msg set_transfer_receive_v2(string firma_kod, int KULLANICI_ID, int FBASLIK_ID, int AMBAR_ID, List<waybill_item_dto_set> items, string lang)
        {
            msg _msg = new msg();

            // The header update runs first and on its own, before any line is inserted.
            dbc_sql.query($@"UPDATE LANRERO_{firma_kod}_FBASLIK SET TERMINAL_ALINDI = 1, ALINMA_ZAMANI = GETDATE(), TESLIM_ALACAK_PERSONEL_ID = {KULLANICI_ID} WHERE ID = {FBASLIK_ID}");

            int lot_inserted = set_transfer_items_v2(firma_kod, KULLANICI_ID, items, FBASLIK_ID, AMBAR_ID, (int)enum_rows_type.transfer_depo_receive);

            _msg.success = true;

            if (lot_inserted == 0)
            {
                _msg.str = "Items were successfully submitted.";
            }
            else
            {
                _msg.str = _languages.val(lang, "Lots were successfully transferred.");
                _msg.str = _msg.str.Replace("{LOTs}", lot_inserted.ToString());
                _msg.str = _msg.str.Replace("{Items}", items.Count().ToString());
            }


            return _msg;
        }

        /// <summary>
        /// Converts product_dto_comp lines to waybill items and delegates to set_exit_entry.
        /// </summary>
        public static msg set_exit_entry_teltalio(string firma_kod, int KULLANICI_ID, int AMBAR_ID, string shipment_code, string shipment_desc, List<product_dto_comp> items, int type, int item_type, string lang)
        {
            return set_exit_entry(firma_kod, KULLANICI_ID, AMBAR_ID, shipment_code, shipment_desc, items.Select(x => new waybill_item_dto_set(x)).ToList(), type, item_type, lang);
        }

        /// <summary>
        /// Writes a single-depot exit or entry document: AMBAR_ID fills both header depot columns,
        /// and stock is checked only when item_type is exit. The lines go through
        /// set_exit_entry_items with item_type as their TURU.
        /// </summary>
        public static msg set_exit_entry(string firma_kod, int KULLANICI_ID, int AMBAR_ID, string shipment_code, string shipment_desc, List<waybill_item_dto_set> items, int type, int item_type, string lang)
        {
            msg _msg = new msg();

            if (item_type == (int)enum_rows_type.exit)
            {
                msg msg_2 = set_validate_quantity(firma_kod, AMBAR_ID, items);
                if (!msg_2.success)
                {
                    return msg_2;
                }
            }

            int TURU = type;

            string TARIH = DateTime.Now.ToString(dt_format);
            long SAAT = stringify.dt_to_saat(DateTime.Now);
            string TESLIM_TARIHI = TARIH;

            var q_out = dbc_sql.query($@"
                            INSERT INTO LANRERO_{firma_kod}_FBASLIK 
                                (FIS_NO, BELGE_NO, ACIKLAMASI, TARIH, TESLIM_TARIHI, SAAT, AMBAR_ID1, AMBAR_ID2, TUR)
                            VALUES
                                ('{sql_text(shipment_code)}', '', '{sql_text(shipment_desc)}', '{TARIH}', '{TESLIM_TARIHI}', '{SAAT}', {AMBAR_ID}, {AMBAR_ID},
                                '{TURU}');
                            SELECT SCOPE_IDENTITY();");
            if (q_out == null || q_out.FirstOrDefault() == null || q_out.FirstOrDefault().Values == null || q_out.FirstOrDefault().Values.Count == 0)
            {
                _msg.str = "couldn't insert shipment waybill!";
                return _msg;
            }
            int DOCUMENT_ID = convert._to_int(q_out.FirstOrDefault().Values.First());

            int lot_inserted = set_exit_entry_items(firma_kod, KULLANICI_ID, items, DOCUMENT_ID, AMBAR_ID, item_type);

            _msg.success = true;

            if (lot_inserted == 0)
            {
                _msg.str = "Items were successfully submitted.";
            }
            else
            {
                _msg.str = _languages.val(lang, "Lots were successfully transferred.");
                _msg.str = _msg.str.Replace("{LOTs}", lot_inserted.ToString());
                _msg.str = _msg.str.Replace("{Items}", items.Count().ToString());
            }


            return _msg;
        }


        /// <summary>
        /// Writes the lines of an order-based document and returns how many lines carried a lot.
        /// Each line is matched to one of the order rows loaded up front, first by ITEM_ID and
        /// BIRIM_ID, then by ITEM_ID alone; a line with no match writes nothing. Its quantity is
        /// converted into the order row's unit and stored under that row's BIRIM_ID and factors. If
        /// the header already has an FSATIR for the same order row, the quantity is added to it.
        /// </summary>
        public static int set_items(string firma_kod, int KULLANICI_ID, bool SATINALMA, F_CLIENT _F_CLIENT, int FBASLIK_ID, int AMBAR_ID)
        {
            List<SIPARIS_S> _SIPARIS_Ss = _SIPARIS.get__all(firma_kod, _F_CLIENT.FSATIRs.Select(x => x.SIPARIS_SATIR_ID).ToArray());

            int SIRA_NO = 1;
            int lot_inserted = 0;
            // Row TURU follows the purchase flag, using enum_rows_type values.
            int TURU = SATINALMA ? (int)enum_rows_type.order_purchase : (int)enum_rows_type.order_sale;

            int FSATIR_ID = 0;
            for (int i = 0; i < _F_CLIENT.FSATIRs.Length; i++)
            {
                int ITEM_ID = _F_CLIENT.FSATIRs[i].ITEM_ID;
                int BIRIM_ID = _F_CLIENT.FSATIRs[i].BIRIM_ID;
                int? ADRES_ID = _F_CLIENT.FSATIRs[i].ADRES_ID;
                string SKT = _F_CLIENT.FSATIRs[i].SKT;
                // Line factors come from the unit record, defaulting to 1 and 1 when it is
                // missing, not from the values sent on the line.
                MALZEME_BIRIMI c = _MALZEME_BIRIMI.get_(firma_kod, BIRIM_ID);

                double CARPAN1 = c != null ? c.CARPAN1 : 1;
                double CARPAN2 = c != null ? c.CARPAN2 : 1;

                string LOT_NO = _F_CLIENT.FSATIRs[i].LOT_NO;

                // If the sent unit is not on the order, the first order row of the same item is
                // used instead.
                SIPARIS_S _SIPARIS_S = _SIPARIS_Ss.Where(x => x.ITEM_ID == ITEM_ID && x.BIRIM_ID == BIRIM_ID).FirstOrDefault();
                if (_SIPARIS_S == null)
                {
                    _SIPARIS_S = _SIPARIS_Ss.Where(x => x.ITEM_ID == ITEM_ID).FirstOrDefault();
                }
                if (_SIPARIS_S != null)
                {
                    int SIPARIS_SATIR_ID = _SIPARIS_S.ID;
                    double t_miktar = _F_CLIENT.FSATIRs[i].MIKTAR;
                    double sipcarpan1 = _SIPARIS_S.CARPAN1;
                    double sipcarpan2 = _SIPARIS_S.CARPAN2;
                    // Example: 2 of a unit with factors 12 and 1, against an order row with
                    // factors 6 and 1, gives 2 × 12 / 6 = 4 in the order's unit. When the order
                    // row's factor product is 0, the line's MIKTAR is kept unconverted.
                    double sipmiktarvbirim = (sipcarpan1 * sipcarpan2);
                    double gcpmiktarvbirim = (CARPAN1 * CARPAN2);
                    if ((sipmiktarvbirim != 0))
                    {
                        double tt_miktar = (t_miktar * gcpmiktarvbirim);
                        t_miktar = (tt_miktar / sipmiktarvbirim);
                    }
                    // From here on the row is in the order row's unit, which is why the converted
                    // t_miktar feeds the insert and the lot and address calls.
                    BIRIM_ID = _SIPARIS_S.BIRIM_ID;

                    string TESLIM_TARIHI = DateTime.Now.ToString(dt_format);

                    // SERI_LOT on the row is "1" exactly when a lot number was sent.
                    string LOT = string.IsNullOrEmpty(LOT_NO) ? "0" : "1";

                    // Two lines that resolve to the same order row share one FSATIR: the first
                    // inserts it, and later ones add to its MIKTAR. SIRA_NO grows only on inserts,
                    // so merged lines use up no line number.
                    FSATIR _FSATIR = get_(firma_kod, FBASLIK_ID, SIPARIS_SATIR_ID);

                    if (_FSATIR == null)
                    {
                        var q_out = dbc_sql.query($@"
                        INSERT INTO LANRERO_{firma_kod}_FSATIR 
                        (BASLIK_ID, AMBAR_ID, SIPARIS_SATIR_ID, SIPARIS_BASLIK_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, YUKLENEN_MIKTAR, MUSTERI_STOK_KODU, SERI_LOT, TESLIM_TARIHI, REZERV_TARIHI, CARPAN1, CARPAN2, SATIR_NO)
                        VALUES ('{FBASLIK_ID}', '{AMBAR_ID}', '{SIPARIS_SATIR_ID}', '{_SIPARIS_S.BASLIK_ID}', {TURU}, {ITEM_ID}, '{BIRIM_ID}', {convert._to_string(t_miktar)}, 0, '', {LOT}, '{TESLIM_TARIHI}', '{TESLIM_TARIHI}', {convert._to_string(sipcarpan1)}, {convert._to_string(sipcarpan2)}, {SIRA_NO++});
                        SELECT SCOPE_IDENTITY();");

                        // SCOPE_IDENTITY() returns the new FSATIR ID, which the lot and address
                        // calls below need.
                        FSATIR_ID = convert._to_int(q_out.FirstOrDefault().Values.First());
                    }
                    else
                    {
                        FSATIR_ID = _FSATIR.ID;

                        dbc_sql.query($"UPDATE LANRERO_{firma_kod}_FSATIR SET MIKTAR = MIKTAR + {convert._to_string(t_miktar)} WHERE ID = '{FSATIR_ID}';");
                    }

                    if (!String.IsNullOrEmpty(LOT_NO))
                    {
                        int TURU_2 = (int)enum_rows_type.order_purchase;
                        if (!SATINALMA) { TURU_2 = (int)enum_rows_type.order_sale; }

                        // With shipment_ev, a lot found in _AYIRMA replaces the line's SKT before
                        // the lot is saved.
                        if (_F_CLIENT.shipment_ev)
                        {
                            AYIRMA _AYIRMA_LOT = _AYIRMA.get__lot(firma_kod, AMBAR_ID, LOT_NO);
                            if (_AYIRMA_LOT != null)
                            {
                                SKT = _AYIRMA_LOT.SKT.ToString(date_format);
                            }
                        }

                        // The purchase flag picks "0" for a purchase and "1" otherwise, and also
                        // picks TURU_2. _lot_id_out receives the new lot record ID used for the
                        // box links below.
                        int _lot_id_out; _SERILOT.save(firma_kod, null, FSATIR_ID, ITEM_ID, BIRIM_ID
                                                       , t_miktar, LOT_NO, AMBAR_ID, KULLANICI_ID, SATINALMA, SATINALMA ? "0" : "1", out _lot_id_out, TURU_2
                                                       , "", TURU, SKT);

                        // With shipment_ev, a line without KUTO_NO links the lot to every _AYIRMA
                        // box of that lot in the depot, while a line with KUTO_NO links only that
                        // box.
                        if (_F_CLIENT.shipment_ev)
                        {
                            if (String.IsNullOrEmpty(_F_CLIENT.FSATIRs[i].KUTO_NO))
                            {
                                List<AYIRMA> _AYIRMAs = _AYIRMA.get_lot(firma_kod, AMBAR_ID, LOT_NO);
                                foreach (AYIRMA _AYIRMA_ROW in _AYIRMAs)
                                {
                                    _AYIRMA.set(firma_kod, _lot_id_out, _AYIRMA_ROW.KUTU_NO);
                                }
                            }
                            else
                            {
                                _AYIRMA.set(firma_kod, _lot_id_out, _F_CLIENT.FSATIRs[i].KUTO_NO);
                            }
                        }

                        // Counts every line that has a lot, merged ones included, so the count can
                        // exceed the number of FSATIR rows.
                        lot_inserted++;
                    }

                    if (ADRES_ID != null)
                    {
                        // The address booking uses the converted quantity and the order row unit,
                        // and passes !SATINALMA, which is true for sales.
                        bool ikazi = false; _ADRES_SATIRLARI.set(firma_kod, KULLANICI_ID, ADRES_ID, t_miktar, ITEM_ID, BIRIM_ID, AMBAR_ID, SATINALMA ? (int)enum_rows_type.order_purchase : (int)enum_rows_type.order_sale, FSATIR_ID, SIPARIS_SATIR_ID, LOT_NO, SKT, null, !SATINALMA, out ikazi, true);
                    }
                }
            }
            return lot_inserted;
        }


        /// <summary>
        /// The same line writing as set_items, reading stuff_id, unit_id, address_id, exp_date,
        /// lot_no and box_no from the waybill items. Every item needs task_item_id, because .Value
        /// is read for each one when loading the order rows.
        /// </summary>
        public static int set_items_v2(string firma_kod, int KULLANICI_ID, bool SATINALMA, waybill_dto_set _waybill, int FBASLIK_ID, int AMBAR_ID)
        {
            List<SIPARIS_S> _SIPARIS_Ss = _SIPARIS.get__all(firma_kod, _waybill.items.Select(x => x.task_item_id.Value).ToArray());

            int SIRA_NO = 1;
            int lot_inserted = 0;
            int TURU = SATINALMA ? (int)enum_rows_type.order_purchase : (int)enum_rows_type.order_sale;

            int FSATIR_ID = 0;
            for (int i = 0; i < _waybill.items.Count(); i++)
            {
                int ITEM_ID = _waybill.items[i].stuff_id;
                int BIRIM_ID = _waybill.items[i].unit_id;
                int? ADRES_ID = _waybill.items[i].address_id;
                string SKT = _waybill.items[i].exp_date;
                MALZEME_BIRIMI c = _MALZEME_BIRIMI.get_(firma_kod, BIRIM_ID);

                double CARPAN1 = c != null ? c.CARPAN1 : 1;
                double CARPAN2 = c != null ? c.CARPAN2 : 1;

                string LOT_NO = _waybill.items[i].lot_no;

                SIPARIS_S _SIPARIS_S = _SIPARIS_Ss.Where(x => x.ITEM_ID == ITEM_ID && x.BIRIM_ID == BIRIM_ID).FirstOrDefault();
                if (_SIPARIS_S == null)
                {
                    _SIPARIS_S = _SIPARIS_Ss.Where(x => x.ITEM_ID == ITEM_ID).FirstOrDefault();
                }
                if (_SIPARIS_S != null)
                {
                    int SIPARIS_SATIR_ID = _SIPARIS_S.ID;
                    double t_miktar = _waybill.items[i].amount;
                    double sipcarpan1 = _SIPARIS_S.CARPAN1;
                    double sipcarpan2 = _SIPARIS_S.CARPAN2;
                    double sipmiktarvbirim = (sipcarpan1 * sipcarpan2);
                    double gcpmiktarvbirim = (CARPAN1 * CARPAN2);
                    if ((sipmiktarvbirim != 0))
                    {
                        double tt_miktar = (t_miktar * gcpmiktarvbirim);
                        t_miktar = (tt_miktar / sipmiktarvbirim);
                    }
                    BIRIM_ID = _SIPARIS_S.BIRIM_ID;

                    string TESLIM_TARIHI = DateTime.Now.ToString(dt_format);

                    string LOT = string.IsNullOrEmpty(LOT_NO) ? "0" : "1";

                    FSATIR _FSATIR = get_(firma_kod, FBASLIK_ID, SIPARIS_SATIR_ID);

                    if (_FSATIR == null)
                    {
                        var q_out = dbc_sql.query($@"
                        INSERT INTO LANRERO_{firma_kod}_FSATIR 
                        (BASLIK_ID, AMBAR_ID, SIPARIS_SATIR_ID, SIPARIS_BASLIK_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, YUKLENEN_MIKTAR, MUSTERI_STOK_KODU, SERI_LOT, TESLIM_TARIHI, REZERV_TARIHI, CARPAN1, CARPAN2, SATIR_NO)
                        VALUES ('{FBASLIK_ID}', '{AMBAR_ID}', '{SIPARIS_SATIR_ID}', '{_SIPARIS_S.BASLIK_ID}', {TURU}, {ITEM_ID}, '{BIRIM_ID}', {convert._to_string(t_miktar)}, 0, '', {LOT}, '{TESLIM_TARIHI}', '{TESLIM_TARIHI}', {convert._to_string(sipcarpan1)}, {convert._to_string(sipcarpan2)}, {SIRA_NO++});
                        SELECT SCOPE_IDENTITY();");

                        FSATIR_ID = convert._to_int(q_out.FirstOrDefault().Values.First());
                    }
                    else
                    {
                        FSATIR_ID = _FSATIR.ID;

                        dbc_sql.query($"UPDATE LANRERO_{firma_kod}_FSATIR SET MIKTAR = MIKTAR + {convert._to_string(t_miktar)} WHERE ID = '{FSATIR_ID}';");
                    }

                    if (!String.IsNullOrEmpty(LOT_NO))
                    {
                        int TURU_2 = (int)enum_rows_type.order_purchase;
                        if (!SATINALMA) { TURU_2 = (int)enum_rows_type.order_sale; }

                        if (_waybill.shipment_ev)
                        {
                            AYIRMA _AYIRMA_LOT = _AYIRMA.get__lot(firma_kod, AMBAR_ID, LOT_NO);
                            if (_AYIRMA_LOT != null)
                            {
                                SKT = _AYIRMA_LOT.SKT.ToString(date_format);
                            }
                        }

                        int _lot_id_out; _SERILOT.save(firma_kod, null, FSATIR_ID, ITEM_ID, BIRIM_ID
                                                       , t_miktar, LOT_NO, AMBAR_ID, KULLANICI_ID, SATINALMA, SATINALMA ? "0" : "1", out _lot_id_out, TURU_2
                                                       , "", TURU, SKT);

                        if (_waybill.shipment_ev)
                        {
                            if (String.IsNullOrEmpty(_waybill.items[i].box_no))
                            {
                                List<AYIRMA> _AYIRMAs = _AYIRMA.get_lot(firma_kod, AMBAR_ID, LOT_NO);
                                foreach (AYIRMA _AYIRMA_ROW in _AYIRMAs)
                                {
                                    _AYIRMA.set(firma_kod, _lot_id_out, _AYIRMA_ROW.KUTU_NO);
                                }
                            }
                            else
                            {
                                _AYIRMA.set(firma_kod, _lot_id_out, _waybill.items[i].box_no);
                            }
                        }

                        lot_inserted++;
                    }

                    if (ADRES_ID != null)
                    {
                        bool ikazi = false; _ADRES_SATIRLARI.set(firma_kod, KULLANICI_ID, ADRES_ID, t_miktar, ITEM_ID, BIRIM_ID, AMBAR_ID, SATINALMA ? (int)enum_rows_type.order_purchase : (int)enum_rows_type.order_sale, FSATIR_ID, SIPARIS_SATIR_ID, LOT_NO, SKT, null, !SATINALMA, out ikazi, true);
                    }
                }
            }
            return lot_inserted;
        }

        /// <summary>
        /// Inserts one FSATIR per product line, without merging, and returns how many products are
        /// lot-tracked. Factors come from the unit record. If the first line names an order, that
        /// order's rows are loaded once and each line's SIPARIS_SATIR_ID is replaced by the row
        /// with the same product and unit. A lot is saved whenever the product's SERI_LOT flag is
        /// set.
        /// </summary>
        public static int set_items_teltalio(string firma_kod, int KULLANICI_ID, List<product_dto_comp> items, int FBASLIK_ID, int AMBAR_ID, int CARI_ID, int TURU)
        {
            int SIRA_NO = 1;
            int lot_inserted = 0;

            int FSATIR_ID = 0;

            List<order_item_dto> _order_item_dtos = null;
            // An empty list skips the order lookup, and the loop then writes nothing and returns
            // 0.
            if (items.Any())
            {
                if (items.First().order_id.HasValue)
                {
                    _order_item_dtos = _SIPARIS.get_rows_2(firma_kod, KULLANICI_ID, items.First().order_id.Value);
                }
            }

            for (int i = 0; i < items.Count(); i++)
            {
                MALZEME _MALZEME_ROW = _MALZEME.get_(firma_kod, items[i].stuff_id);
                int ITEM_ID = items[i].stuff_id;
                int BIRIM_ID = items[i].unit_id;
                MALZEME_BIRIMI c = _MALZEME_BIRIMI.get_(firma_kod, BIRIM_ID);
                double CARPAN1 = c != null ? c.CARPAN1 : 1;
                double CARPAN2 = c != null ? c.CARPAN2 : 1;
                int? SIPARIS_BASLIK_ID = items[i].order_id;
                int? SIPARIS_SATIR_ID = items[i].order_item_id;
                if (_order_item_dtos != null)
                {
                    // First throws if a line's product and unit are not among the order's rows.
                    // Only the first line's order_id drives this lookup, while SIPARIS_BASLIK_ID
                    // is still taken from each line.
                    SIPARIS_SATIR_ID = _order_item_dtos.First(x => x.product_id == items[i].stuff_id && x.unit_id == items[i].unit_id).id;
                }
                // lot_no wins; lot is the fallback when lot_no is null or empty.
                string LOT_NO = String.IsNullOrEmpty(items[i].lot_no) ? items[i].lot : items[i].lot_no;
                double t_miktar = items[i].amount;
                string TESLIM_TARIHI = DateTime.Now.ToString(dt_format);
                // The row's SERI_LOT follows the product setting, not whether a lot number came
                // in.
                string LOT = _MALZEME_ROW.SERI_LOT ? "1" : "0";
                // The nullable order IDs go into the SQL unquoted through convert._to_string.
                FSATIR_ID = convert._to_int(dbc_sql.query($@"
                    INSERT INTO LANRERO_{firma_kod}_FSATIR 
                    (BASLIK_ID, AMBAR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, YUKLENEN_MIKTAR, MUSTERI_STOK_KODU, SERI_LOT, TESLIM_TARIHI, REZERV_TARIHI, CARPAN1, CARPAN2, SATIR_NO, SIPARIS_SATIR_ID, SIPARIS_BASLIK_ID)
                    VALUES ('{FBASLIK_ID}', '{AMBAR_ID}', {TURU}, {ITEM_ID}, '{BIRIM_ID}', {convert._to_string(t_miktar)}, 0, '', {LOT}, '{TESLIM_TARIHI}', '{TESLIM_TARIHI}', {convert._to_string(CARPAN1)}, {convert._to_string(CARPAN2)}, {SIRA_NO++}, {convert._to_string(SIPARIS_SATIR_ID)}, {convert._to_string(SIPARIS_BASLIK_ID)});
                    SELECT SCOPE_IDENTITY();").FirstOrDefault().Values.First());

                if (_MALZEME_ROW.SERI_LOT)
                {
                    int out_;
                    // Maps TURU to the lot type and flag. order_sale and return_buy pass their own
                    // type with TANIM_YERI_KULLAN true, return_sale passes its own type with
                    // false, and any other TURU uses order_purchase with false.
                    int TURU_LOT = (int)enum_rows_type.order_purchase; bool TANIM_YERI_KULLAN = false;
                    if (TURU == (int)enum_rows_type.order_sale) { TURU_LOT = (int)enum_rows_type.order_sale; TANIM_YERI_KULLAN = true; }
                    else if (TURU == (int)enum_rows_type.return_buy) { TURU_LOT = (int)enum_rows_type.return_buy; TANIM_YERI_KULLAN = true; }
                    else if (TURU == (int)enum_rows_type.return_sale) { TURU_LOT = (int)enum_rows_type.return_sale; TANIM_YERI_KULLAN = false; }

                    // A lot-tracked product without a lot number is only logged; the save below
                    // still runs with the empty value.
                    if (String.IsNullOrEmpty(LOT_NO))
                    {
                        Console.WriteLine("Poruduct has lot, but lot_no is empty!!");
                        Console.WriteLine($"ITEM_ID: {ITEM_ID}, UNIT_ID: {BIRIM_ID}, AMBAR_ID: {AMBAR_ID}, SIPARIS_SATIR_ID: {SIPARIS_SATIR_ID}, TURU: {TURU}");
                    }

                    _SERILOT.save_teltalio(firma_kod, FSATIR_ID, ITEM_ID, BIRIM_ID
                                           , t_miktar, LOT_NO, AMBAR_ID, KULLANICI_ID, TURU_LOT, TANIM_YERI_KULLAN, CARI_ID, out out_);

                    lot_inserted++;
                }
            }
            return lot_inserted;
        }

        /// <summary>
        /// Inserts one FSATIR per waybill item under the given header and depot, with TURU as the
        /// row type, and returns how many items carried a lot. task_id and task_item_id are stored
        /// when present. TANIM_YERI_KULLAN is true only for transfer_depo_send and goes to both the
        /// address booking and the lot save. Here the address booking runs before the lot save.
        /// </summary>
        public static int set_transfer_items_v2(string firma_kod, int KULLANICI_ID, List<waybill_item_dto_set> items, int FBASLIK_ID, int AMBAR_ID, int TURU)
        {
            int SIRA_NO = 1;
            int lot_inserted = 0;

            int FSATIR_ID = 0;

            for (int i = 0; i < items.Count(); i++)
            {
                int ITEM_ID = items[i].stuff_id;
                int BIRIM_ID = items[i].unit_id;
                int? ADRES_ID = items[i].address_id;
                MALZEME_BIRIMI c = _MALZEME_BIRIMI.get_(firma_kod, BIRIM_ID);
                double CARPAN1 = c != null ? c.CARPAN1 : 1;
                double CARPAN2 = c != null ? c.CARPAN2 : 1;
                string LOT_NO = items[i].lot_no;
                double t_miktar = items[i].amount;
                int? SIPARIS_BASLIK_ID = items[i].task_id;
                int? SIPARIS_SATIR_ID = items[i].task_item_id;
                string TESLIM_TARIHI = DateTime.Now.ToString(dt_format);
                // SERI_LOT is "1" exactly when a lot number was sent.
                string LOT = string.IsNullOrEmpty(LOT_NO) ? "0" : "1";
                FSATIR_ID = convert._to_int(dbc_sql.query($@"
                    INSERT INTO LANRERO_{firma_kod}_FSATIR 
                    (SIPARIS_BASLIK_ID, SIPARIS_SATIR_ID, BASLIK_ID, AMBAR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, YUKLENEN_MIKTAR, MUSTERI_STOK_KODU, SERI_LOT, TESLIM_TARIHI, REZERV_TARIHI, CARPAN1, CARPAN2, SATIR_NO)
                    VALUES ({convert._to_string(SIPARIS_BASLIK_ID)}, {convert._to_string(SIPARIS_SATIR_ID)}, '{FBASLIK_ID}', '{AMBAR_ID}', {TURU}, {ITEM_ID}, '{BIRIM_ID}', {convert._to_string(t_miktar)}, 0, '', {LOT}, '{TESLIM_TARIHI}', '{TESLIM_TARIHI}', {convert._to_string(CARPAN1)}, {convert._to_string(CARPAN2)}, {SIRA_NO++});
                    SELECT SCOPE_IDENTITY();").FirstOrDefault().Values.First());

                bool TANIM_YERI_KULLAN = false;
                if (TURU == (int)enum_rows_type.transfer_depo_send) { TANIM_YERI_KULLAN = true; }
                if (ADRES_ID != null)
                {
                    // No order row ID is passed for transfers, and SKT is an empty string.
                    bool ikazi; _ADRES_SATIRLARI.set(firma_kod, KULLANICI_ID, ADRES_ID, t_miktar, ITEM_ID, BIRIM_ID, AMBAR_ID, TURU, FSATIR_ID, null, LOT_NO, "", null, TANIM_YERI_KULLAN, out ikazi, true);
                }

                if (!String.IsNullOrEmpty(LOT_NO))
                {
                    int out_;

                    _SERILOT.save_teltalio(firma_kod, FSATIR_ID, ITEM_ID, BIRIM_ID
                                           , t_miktar, LOT_NO, AMBAR_ID, KULLANICI_ID, TURU, TANIM_YERI_KULLAN, null, out out_);

                    lot_inserted++;
                }
            }
            return lot_inserted;
        }

        /// <summary>
        /// The same row insert as set_transfer_items_v2, without the order columns.
        /// TANIM_YERI_KULLAN is true for the exit and consumption types. The lot is saved before
        /// the address booking, which also receives the item's exp_date as SKT.
        /// </summary>
        public static int set_exit_entry_items(string firma_kod, int KULLANICI_ID, List<waybill_item_dto_set> items, int FBASLIK_ID, int AMBAR_ID, int TURU)
        {
            int SIRA_NO = 1;
            int lot_inserted = 0;

            int FSATIR_ID = 0;

            for (int i = 0; i < items.Count(); i++)
            {
                int ITEM_ID = items[i].stuff_id;
                int BIRIM_ID = items[i].unit_id;
                int? ADRES_ID = items[i].address_id;
                string SKT = items[i].exp_date;
                MALZEME_BIRIMI c = _MALZEME_BIRIMI.get_(firma_kod, BIRIM_ID);
                double CARPAN1 = c != null ? c.CARPAN1 : 1;
                double CARPAN2 = c != null ? c.CARPAN2 : 1;
                string LOT_NO = items[i].lot_no;
                double t_miktar = items[i].amount;
                string TESLIM_TARIHI = DateTime.Now.ToString(dt_format);
                string LOT = string.IsNullOrEmpty(LOT_NO) ? "0" : "1";
                FSATIR_ID = convert._to_int(dbc_sql.query($@"
                    INSERT INTO LANRERO_{firma_kod}_FSATIR 
                    (BASLIK_ID, AMBAR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, YUKLENEN_MIKTAR, MUSTERI_STOK_KODU, SERI_LOT, TESLIM_TARIHI, REZERV_TARIHI, CARPAN1, CARPAN2, SATIR_NO)
                    VALUES ('{FBASLIK_ID}', '{AMBAR_ID}', {TURU}, {ITEM_ID}, '{BIRIM_ID}', {convert._to_string(t_miktar)}, 0, '', {LOT}, '{TESLIM_TARIHI}', '{TESLIM_TARIHI}', {convert._to_string(CARPAN1)}, {convert._to_string(CARPAN2)}, {SIRA_NO++});
                    SELECT SCOPE_IDENTITY();").FirstOrDefault().Values.First());

                bool TANIM_YERI_KULLAN = false;
                if (TURU == (int)enum_rows_type.exit || TURU == (int)enum_rows_type.consumption) { TANIM_YERI_KULLAN = true; }
                
                if (!String.IsNullOrEmpty(LOT_NO))
                {
                    int out_;

                    _SERILOT.save_teltalio(firma_kod, FSATIR_ID, ITEM_ID, BIRIM_ID
                                           , t_miktar, LOT_NO, AMBAR_ID, KULLANICI_ID, TURU, TANIM_YERI_KULLAN, null, out out_);

                    lot_inserted++;
                }

                if (ADRES_ID != null)
                {
                    bool ikazi; _ADRES_SATIRLARI.set(firma_kod, KULLANICI_ID, ADRES_ID, t_miktar, ITEM_ID, BIRIM_ID, AMBAR_ID, TURU, FSATIR_ID, null, LOT_NO, SKT, null, TANIM_YERI_KULLAN, out ikazi, true);
                }
            }
            return lot_inserted;
        }

        /// <summary>
        /// Writes a depot-to-depot transfer from the user's depot to AMBAR_ID2, with header TUR
        /// 5152. Lines in FSATIRs_t are checked for stock, then for bundles when collect or
        /// check_bundle is set, and, in collect mode, against the order through
        /// set_validate_one_to_one with collect true. The header records the sender with
        /// TERMINAL_GONDERILDI 1 and TERMINAL_ALINDI 0, and set_depo_send_items writes the lines.
        /// </summary>
        public static msg set_depo_send(string firma_kod, int KULLANICI_ID, Dictionary<string, string> parameters, string lang, bool collect = false)
        {
            msg _msg = new msg();
            F_CLIENT _F_CLIENT = new F_CLIENT(parameters);

            if (collect)
            {
                // In collect mode the working lines are rebuilt from FSATIRs with the
                // FSATIR_CLIENT(x, 0) constructor. Bundle checking and fast transfer are forced
                // on, so each line is written as a send row and a receive row in the same call.
                _F_CLIENT.FSATIRs_t = _F_CLIENT.FSATIRs.Select(x => new FSATIR_CLIENT(x, 0)).ToArray();
                _F_CLIENT.check_bundle = true;
                _F_CLIENT.depo_transfer_fast = true;
            }


            KULLANICI _KULLANICI = _KULLANICILAR.get_(KULLANICI_ID);
            int AMBAR_ID1 = _KULLANICI.DEPO_ID;
            int AMBAR_ID2 = _F_CLIENT.AMBAR_ID2;

            // Stock is checked in the sending depot only.
            msg msg_2 = set_validate_quantity(firma_kod, AMBAR_ID1, _F_CLIENT.FSATIRs_t);
            if (!msg_2.success)
            {
                return msg_2;
            }

            if (collect || _F_CLIENT.check_bundle)
            {
                // The bundle check loads order rows from the lines' SIPARIS_SATIR_ID values.
                msg_2 = set_validate_bundle(firma_kod, AMBAR_ID1, _F_CLIENT.FSATIRs_t, _F_CLIENT.FSATIRs_t.Select(x => x.SIPARIS_SATIR_ID).ToArray(), lang);
                if (!msg_2.success)
                {
                    return msg_2;
                }
            }


            if (collect)
            {
                // The order header comes from the first line's order row. Because collect is true,
                // the one-to-one check runs whatever BIREBIR holds, and it counts rows already
                // posted with TURU 51.
                SIPARIS_B _SIPARIS_B = _SIPARIS.get_(firma_kod, _SIPARIS.get_row(firma_kod, _F_CLIENT.FSATIRs_t.First().SIPARIS_SATIR_ID).BASLIK_ID);
                msg_2 = set_validate_one_to_one(firma_kod, _F_CLIENT.FSATIRs_t, _SIPARIS_B, true);
                if (!msg_2.success)
                {
                    return msg_2;
                }
            }

            // Written unquoted as TUR; get_transfers later selects headers by the same value.
            string TURU = "5152";



            string TARIH = DateTime.Now.ToString(dt_format);
            long SAAT = stringify.dt_to_saat(DateTime.Now);
            var q_out = dbc_sql.query($@"
                            INSERT INTO LANRERO_{firma_kod}_FBASLIK 
                            (FIS_NO, BELGE_NO, ACIKLAMASI, TARIH, SAAT, AMBAR_ID1, AMBAR_ID2, TUR, MUSTERI_SIPARIS_NO, TESLIM_TARIHI, EKLEYEN_ID, EKLEYEN_TARIHI, EKLEYEN_SAATI, TOPLAM, EKSTRALAR_TOPLAMI, GENEL_TOPLAM, KDV_TUTAR, NET_, REZERV_TARIHI, GONDEREN_PERSONEL_ID, TERMINAL_GONDERILDI, GONDERI_ZAMANI, TERMINAL_ALINDI)
                            VALUES ('{sql_text(_F_CLIENT.FIS_NO)}', '', '' ,'{TARIH}','{SAAT}', {AMBAR_ID1}, {AMBAR_ID2}, {TURU}, '', '{TARIH}', '{KULLANICI_ID}', '{TARIH}', '{SAAT}', 0, 0, 0, 0, 0, '{TARIH}', '{KULLANICI_ID}', 1, GETDATE(), 0);
                            SELECT SCOPE_IDENTITY();");
            if (q_out == null || q_out.FirstOrDefault() == null || q_out.FirstOrDefault().Values == null || q_out.FirstOrDefault().Values.Count == 0)
            {
                _msg.success = false;
                _msg.str = "FBASLIK_ID insert failed!";
                return _msg;
            }
            int DOCUMENT_ID = convert._to_int(q_out.FirstOrDefault().Values.First());

            int lot_inserted = 0;
            // lot_inserted comes back through out; the reply counts FSATIRs_t lines, not FSATIRs.
            set_depo_send_items(firma_kod, KULLANICI_ID, DOCUMENT_ID, _F_CLIENT, AMBAR_ID1, AMBAR_ID2, TARIH, SAAT, out lot_inserted, collect);

            if (lot_inserted == 0)
            {
                _msg.str = _languages.val(lang, "Items were successfully submitted.");
            }
            else
            {
                _msg.str = _languages.val(lang, "Lots were successfully transferred.");
                _msg.str = _msg.str.Replace("{LOTs}", lot_inserted.ToString());
                _msg.str = _msg.str.Replace("{Items}", _F_CLIENT.FSATIRs_t.Length.ToString());
            }
            _msg.success = true;


            return _msg;
        }

        /// <summary>
        /// Runs set_depo_send in collect mode. On success set_depo_send already sets a reply, so
        /// the fallback text applies only when that translated text came back empty.
        /// </summary>
        public static msg set_collect(string firma_kod, int KULLANICI_ID, Dictionary<string, string> parameters, string lang)
        {
            msg _msg = set_depo_send(firma_kod, KULLANICI_ID, parameters, lang, true);
            if (!_msg.success) { return _msg; }

            if (String.IsNullOrEmpty(_msg.str))
            {
                _msg.str = "Items were successfully submitted.";
            }

            return _msg;
        }

        /// <summary>
        /// Writes every FSATIRs_t line through set_depo_send_items_do, passing SATIR_NO and
        /// LOT_SATIR_NO by ref so row and lot numbers keep running across lines. Quantities come
        /// from YM and factors from the unit record. In collect mode each line also carries its own
        /// SIPARIS_SATIR_ID and the header of the first line's order row.
        /// </summary>
        public static void set_depo_send_items(string firma_kod, int KULLANICI_ID, int FBASLIK_ID, F_CLIENT _F_CLIENT, int AMBAR_ID1, int AMBAR_ID2, string TARIH, long SAAT, out int lot_inserted, bool collect = false)
        {
            int SATIR_NO = 1;
            int LOT_SATIR_NO = 1;
            int? SIPARIS_BASLIK_ID = null;
            int? SIPARIS_SATIR_ID = null;
            if (collect)
            {
                // [0] throws on an empty array in collect mode.
                SIPARIS_SATIR_ID = _F_CLIENT.FSATIRs_t[0].SIPARIS_SATIR_ID;
                SIPARIS_BASLIK_ID = _SIPARIS.get_row(firma_kod, SIPARIS_SATIR_ID.Value).BASLIK_ID;
            }
            for (int i = 0; i < _F_CLIENT.FSATIRs_t.Length; i++)
            {
                int ITEM_ID = _F_CLIENT.FSATIRs_t[i].ITEM_ID;
                int BIRIM_ID = _F_CLIENT.FSATIRs_t[i].BIRIM_ID;
                MALZEME_BIRIMI c = _MALZEME_BIRIMI.get_(firma_kod, BIRIM_ID);
                double CARPAN1 = c != null ? c.CARPAN1 : 1;
                double CARPAN2 = c != null ? c.CARPAN2 : 1;
                int? ADRES_ID = _F_CLIENT.FSATIRs_t[i].ADRES_ID;
                String LOT_NO = _F_CLIENT.FSATIRs_t[i].LOT_NO;
                String LOT = "1";
                if (String.IsNullOrEmpty(LOT_NO))
                {
                    LOT = "0";
                }
                double t_miktar = _F_CLIENT.FSATIRs_t[i].YM;
                if (collect)
                {
                    SIPARIS_SATIR_ID = _F_CLIENT.FSATIRs_t[i].SIPARIS_SATIR_ID;
                }

                int FSATIR_ID_OUT = 0;
                int FSATIR_ID_IN = 0;

                set_depo_send_items_do(firma_kod, KULLANICI_ID, FBASLIK_ID, FSATIR_ID_OUT, FSATIR_ID_IN, AMBAR_ID1, AMBAR_ID2, TARIH, SAAT, ITEM_ID, BIRIM_ID
                                       , t_miktar, LOT, LOT_NO, ref SATIR_NO, ref LOT_SATIR_NO, CARPAN1, CARPAN2, _F_CLIENT.depo_transfer_fast, SIPARIS_BASLIK_ID, SIPARIS_SATIR_ID);
            }
            // LOT_SATIR_NO starts at 1 and grows once per lot saved, twice per lot in fast mode.
            // Example: 3 lot lines in fast mode end at 7 and report (7 - 1) / 2 = 3 lots.
            lot_inserted = LOT_SATIR_NO - 1;
            if (_F_CLIENT.depo_transfer_fast)
            {
                lot_inserted = (LOT_SATIR_NO - 1) / 2;
            }
        }

        /// <summary>
        /// Inserts the send row (TURU 51, depot AMBAR_ID1) and, in fast mode, a matching receive
        /// row (TURU 52, depot AMBAR_ID2) right after it, each with a new GUID and the next
        /// SATIR_NO; two fast lines take numbers 1, 2 and 3, 4. For a lot line it reads SKT from
        /// the lot in the source depot and saves the lot on the send row, and also on the receive
        /// row in fast mode. FSATIR_ID_OUT and FSATIR_ID_IN are value parameters, so the IDs set
        /// here do not reach the caller.
        /// </summary>
        public static void set_depo_send_items_do(string firma_kod, int KULLANICI_ID, int FBASLIK_ID, int FSATIR_ID_OUT, int FSATIR_ID_IN, int AMBAR_ID1, int AMBAR_ID2, string TARIH, long SAAT, int ITEM_ID, int BIRIM_ID, double MIKTAR, string SERI_LOT, string LOT_NO, ref int SATIR_NO, ref int LOT_SATIR_NO, double CARPAN1, double CARPAN2, bool depo_transfer_fast, int? SIPARIS_BASLIK_ID, int? SIPARIS_SATIR_ID)
        {
            // string.Format fills the placeholders {0} to {15} below; {4}, {14} and {15} sit
            // outside quotes.
            string str = @"INSERT INTO LANRERO_{0}_FSATIR 
                            (BASLIK_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, YUKLENEN_MIKTAR, BIRIM_FIYAT, INDIRIM_TURU, INDIRIM, KDV_ORAN, KDV_TUTAR, TUTAR, MUSTERI_STOK_KODU, TESLIM_TARIHI, AMBAR_ID, SERI_LOT, LOT_NO, SATIR_NO, REZERV_TARIHI, CARPAN1, CARPAN2, GUI_ID, SATIR_TIP, SIPARIS_BASLIK_ID, SIPARIS_SATIR_ID) 
                            VALUES ('{1}', 51, '{2}', '{3}', {4}, 0, 0, 0, 0, 0, 0, 0, '', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', 0, {14}, {15}) 
                            SELECT SCOPE_IDENTITY();";
            FSATIR_ID_OUT = convert._to_int(query(string.Format(str, firma_kod, FBASLIK_ID, ITEM_ID, BIRIM_ID, convert._to_string(MIKTAR), TARIH, AMBAR_ID1, SERI_LOT, sql_text(LOT_NO), SATIR_NO++, TARIH, convert._to_string(CARPAN1), convert._to_string(CARPAN2), Guid.NewGuid().ToString(), convert._to_string(SIPARIS_BASLIK_ID), convert._to_string(SIPARIS_SATIR_ID))).FirstOrDefault().Values.First());

            if (depo_transfer_fast)
            {
                string str_2 = @"INSERT INTO LANRERO_{0}_FSATIR 
                            (BASLIK_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, YUKLENEN_MIKTAR, BIRIM_FIYAT, INDIRIM_TURU, INDIRIM, KDV_ORAN, KDV_TUTAR, TUTAR, MUSTERI_STOK_KODU, TESLIM_TARIHI, AMBAR_ID, SERI_LOT, LOT_NO, SATIR_NO, REZERV_TARIHI, CARPAN1, CARPAN2, GUI_ID, SATIR_TIP, SIPARIS_BASLIK_ID, SIPARIS_SATIR_ID) 
                            VALUES ('{1}', 52, '{2}', '{3}', {4}, 0, 0, 0, 0, 0, 0, 0, '', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}', '{12}', '{13}', 0, {14}, {15}) 
                            SELECT SCOPE_IDENTITY();";
                FSATIR_ID_IN = convert._to_int(query(string.Format(str_2, firma_kod, FBASLIK_ID, ITEM_ID, BIRIM_ID, convert._to_string(MIKTAR), TARIH, AMBAR_ID2, SERI_LOT, sql_text(LOT_NO), SATIR_NO++, TARIH, convert._to_string(CARPAN1), convert._to_string(CARPAN2), Guid.NewGuid().ToString(), convert._to_string(SIPARIS_BASLIK_ID), convert._to_string(SIPARIS_SATIR_ID))).FirstOrDefault().Values.First());
            }

            if (SERI_LOT == "1")
            {
                int out_;
                string SKT = _SERILOT.get_SKT(firma_kod, LOT_NO, ITEM_ID, BIRIM_ID, AMBAR_ID1);
                // The send save passes "1" with transfer_depo_send, and the receive save passes
                // "0" with transfer_depo_receive. Each save takes the next LOT_SATIR_NO as its
                // text.
                _SERILOT.save(firma_kod, null, FSATIR_ID_OUT, ITEM_ID, BIRIM_ID, MIKTAR, LOT_NO, AMBAR_ID1, KULLANICI_ID, false, "1", out out_, (int)enum_rows_type.transfer_depo_send, (LOT_SATIR_NO++).ToString(), (int)enum_rows_type.transfer_depo_send, SKT);

                if (depo_transfer_fast)
                {
                    _SERILOT.save(firma_kod, null, FSATIR_ID_IN, ITEM_ID, BIRIM_ID, MIKTAR, LOT_NO, AMBAR_ID2, KULLANICI_ID, false, "0", out out_, (int)enum_rows_type.transfer_depo_receive, (LOT_SATIR_NO++).ToString(), (int)enum_rows_type.transfer_depo_receive, SKT);
                }
            }
        }


        /// <summary>
        /// Receives a depot transfer into the user's depot. The rows of header BASLIK_ID are loaded
        /// as the source, and the received FSATIRs_t must pass set_validate_transfers. The header
        /// is then flagged received, and set_transfers_items adds TURU 52 rows to that same header.
        /// The reply always uses the lots template, even when no lot was sent.
        /// </summary>
        public static msg set_transfers(int user_id, string firma_kod, Dictionary<string, string> parameters, string lang)
        {
            msg _msg = new msg();
            F_CLIENT _F_CLIENT = new F_CLIENT(parameters);
            
            KULLANICI _KULLANICI = _KULLANICILAR.get_(user_id);
            int depo_id = _KULLANICI.DEPO_ID;

            List<FSATIR> FSATIRs_db = get_rows(firma_kod, _F_CLIENT.BASLIK_ID);

            _msg = set_validate_transfers(user_id, firma_kod, _F_CLIENT.FSATIRs_t, FSATIRs_db, lang);
            if (!_msg.success)
            {
                return _msg;
            }

            // The received flag is written before the lines, so a header counts as received once
            // validation passes.
            dbc_sql.query($@"UPDATE LANRERO_{firma_kod}_FBASLIK SET TERMINAL_ALINDI = 1, ALINMA_ZAMANI = GETDATE(), TESLIM_ALACAK_PERSONEL_ID = {user_id} WHERE ID = {_F_CLIENT.BASLIK_ID}");

            int lot_inserted = 0;
            set_transfers_items(user_id, firma_kod, _F_CLIENT, FSATIRs_db, depo_id, out lot_inserted);

            _msg.str = _languages.val(lang, "Lots were successfully transferred.");
            _msg.str = _msg.str.Replace("{LOTs}", lot_inserted.ToString());
            _msg.str = _msg.str.Replace("{Items}", _F_CLIENT.FSATIRs_t.Count().ToString());
            _msg.success = true;
            return _msg;
        }
        /// <summary>
        /// Adds one receive row per received line under the existing header. Quantity comes from
        /// YM, factors from the line, and the three reference columns from the first stored row
        /// with the same ITEM_ID and BIRIM_ID. Lot lines go to _SERILOT.set with a running
        /// LOT_SATIR_NO, and address lines are booked with BASLIK_TUR_OUT transfer_depo_receive. A
        /// line whose insert returns no ID is skipped without an error.
        /// </summary>
        public static void set_transfers_items(int user_id, string firma_kod, F_CLIENT _F_CLIENT, List<FSATIR> FSATIRs_db, int AMBAR_ID, out int lot_inserted)
        {
            lot_inserted = 0;
            int SATIR_NO = 1;
            int LOT_SATIR_NO = 1;
            int FSATIR_ID_OUT = 0;
            string TARIH = DateTime.Now.ToString(dt_format);
            foreach (FSATIR_CLIENT row in _F_CLIENT.FSATIRs_t)
            {
                // set_validate_transfers has already rejected pairs missing from FSATIRs_db, so
                // First finds a row here.
                FSATIR FSATIR = FSATIRs_db.First(x => x.ITEM_ID == row.ITEM_ID && x.BIRIM_ID == row.BIRIM_ID);

                int ITEM_ID = row.ITEM_ID;
                double YM = row.YM;
                int BIRIM_ID = row.BIRIM_ID;
                double CARPAN1 = row.CARPAN1;
                double CARPAN2 = row.CARPAN2;
                int SAP_RowID = FSATIR.SAP_RowID;
                string SAP_DocumentNo = FSATIR.SAP_DocumentNo;
                string SAP_FicheNoItem = FSATIR.SAP_FicheNoItem;

                string LOT = String.IsNullOrEmpty(row.LOT_NO) ? "0" : "1";
                // An empty LOT_NO is stored as '' and keeps the lot step below from running.
                string LOT_NO = LOT == "1" ? row.LOT_NO : "";

                var q_out = dbc_sql.query("INSERT INTO LANRERO_" + firma_kod +
                    @"_FSATIR (BASLIK_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, LOT_NO, YUKLENEN_MIKTAR, BIRIM_FIYAT, INDIRIM_TURU, INDIRIM, KDV_ORAN, KDV_TUTAR, TUTAR, MUSTERI_STOK_KODU, TESLIM_TARIHI, AMBAR_ID, SERI_LOT, SATIR_NO, REZERV_TARIHI, CARPAN1, CARPAN2, GUI_ID, SATIR_TIP, SAP_RowID, SAP_DocumentNo, SAP_FicheNoItem) " +
                    $"VALUES ({_F_CLIENT.BASLIK_ID}, 52, {ITEM_ID}, {BIRIM_ID}, {convert._to_string(YM)}, '{sql_text(LOT_NO)}', 0, 0, 0, 0, 0, 0, 0, '', '{TARIH}', {AMBAR_ID}, '{LOT}', {SATIR_NO++}, '{TARIH}', {convert._to_string(CARPAN1)}, {convert._to_string(CARPAN2)}, '{Guid.NewGuid().ToString()}', 0, {SAP_RowID}, '{sql_text(SAP_DocumentNo)}', '{sql_text(SAP_FicheNoItem)}'); " +
                    @"SELECT SCOPE_IDENTITY();"
                );
                if (q_out != null && q_out.FirstOrDefault() != null && q_out.First().Values != null && q_out.First().Values.Count != 0)
                {
                    FSATIR_ID_OUT = convert._to_int(q_out.First().Values.First());

                    if (LOT == "1")
                    {
                        int lot_status = _SERILOT.set(firma_kod, FSATIR_ID_OUT, ITEM_ID, BIRIM_ID, YM, LOT_NO, LOT_SATIR_NO++, AMBAR_ID);
                        lot_inserted++;
                    }

                    if (row.ADRES_ID.HasValue)
                    {
                        int ADRES_ID = row.ADRES_ID.Value;
                        string ADRES_KODU = _ADRESLER.get_code_all(ADRES_ID);
                        string ADRES_ISMI = _ADRESLER.get_name_all(ADRES_ID);
                        int BASLIK_TUR_IN = 0;
                        int BASLIK_TUR_OUT = (int)enum_rows_type.transfer_depo_receive;
                        string USER_DEPOCU_KODU = "";
                        string BARCODE = "";
                        string SKT = "";
                        int ID_2 = 0;
                        string ID_3 = "NULL";
                        string GUI_ID_2 = Guid.NewGuid().ToString();
                        // This is the longer _ADRES_SATIRLARI.set overload that takes the address
                        // code and name, both factors, the user and the date directly.
                        _ADRES_SATIRLARI.set(firma_kod, ADRES_ID, ADRES_KODU, ADRES_ISMI, YM, ITEM_ID, BIRIM_ID, BASLIK_TUR_IN, BASLIK_TUR_OUT, CARPAN1, CARPAN2, user_id, TARIH, FSATIR_ID_OUT, USER_DEPOCU_KODU, BARCODE, LOT_NO, SKT, ID_2, ID_3, GUI_ID_2);
                    }
                }
            }
        }
     

        /// <summary>
        /// Records a production document in the user's depot. Addresses are checked with
        /// set_validate_address, a header with TUR production is inserted, and
        /// set_productions_items writes the lines. Unlike the other writers it sets no reply text.
        /// </summary>
        public static msg set_productions(string firma_kod, int KULLANICI_ID, Dictionary<string, string> parameters)
        {
            KULLANICI _KULLANICI = _KULLANICILAR.get_(KULLANICI_ID);
            F_CLIENT _F_CLIENT = new F_CLIENT(parameters);

            msg _msg = new msg();

            int AMBAR_ID = _KULLANICI.DEPO_ID;
            int TURU = (int)enum_row_parent_type.production;

            _msg = set_validate_address(firma_kod, _F_CLIENT.FSATIRs, AMBAR_ID);
            if (!_msg.success) { return _msg; }

            string TARIH = DateTime.Now.ToString(dt_format);
            long SAAT = stringify.dt_to_saat(DateTime.Now);
            var q_out = dbc_sql.query($@"
                            INSERT INTO LANRERO_{firma_kod}_FBASLIK 
                            (FIS_NO, TARIH, SAAT, AMBAR_ID1, AMBAR_ID2, TUR, MUSTERI_SIPARIS_NO, TESLIM_TARIHI)
                            VALUES ('{sql_text(_F_CLIENT.FIS_NO)}', '{TARIH}', '{SAAT}', {AMBAR_ID}, {AMBAR_ID}, '{TURU}', '', '{TARIH}');
                            SELECT SCOPE_IDENTITY();");
            int FBASLIK_ID = convert._to_int(q_out.FirstOrDefault().Values.First());

            set_productions_items(firma_kod, KULLANICI_ID, _F_CLIENT, AMBAR_ID, FBASLIK_ID, TURU);
            _msg.success = true;
            return _msg;
        }

        /// <summary>
        /// Inserts one production row per line with factors from the unit record. A lot is saved
        /// with type production when a lot number is present, and the quantity is booked on the
        /// address with the entry type.
        /// </summary>
        public static void set_productions_items(string firma_kod, int KULLANICI_ID, F_CLIENT _F_CLIENT, int AMBAR_ID, int FBASLIK_ID, int TURU)
        {
            int SIRA_NO = 1;
            for (int i = 0; i < _F_CLIENT.FSATIRs.Length; i++)
            {
                int ITEM_ID = _F_CLIENT.FSATIRs[i].ITEM_ID;
                int BIRIM_ID = _F_CLIENT.FSATIRs[i].BIRIM_ID;
                int? ADRES_ID = _F_CLIENT.FSATIRs[i].ADRES_ID;
                MALZEME_BIRIMI c = _MALZEME_BIRIMI.get_(firma_kod, BIRIM_ID);
                double CARPAN1 = c != null ? c.CARPAN1 : 1;
                double CARPAN2 = c != null ? c.CARPAN2 : 1;
                double MIKTAR = _F_CLIENT.FSATIRs[i].MIKTAR;
                string TARIH = DateTime.Now.ToString(dt_format);
                string LOT_NO = _F_CLIENT.FSATIRs[i].LOT_NO;
                string SKT = _F_CLIENT.FSATIRs[i].SKT;
                string LOT = string.IsNullOrEmpty(LOT_NO) ? "0" : "1";

                // The IDs and factors are quoted here, unlike the other inserts; only MIKTAR, LOT
                // and SATIR_NO stand bare.
                int FSATIR_ID = convert._to_int(dbc_sql.query($@"
                    INSERT INTO LANRERO_{firma_kod}_FSATIR 
                    (BASLIK_ID, AMBAR_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, YUKLENEN_MIKTAR, MUSTERI_STOK_KODU, SERI_LOT, TESLIM_TARIHI, REZERV_TARIHI, CARPAN1, CARPAN2, SATIR_NO)
                    VALUES ('{FBASLIK_ID}', '{AMBAR_ID}', '{TURU}', '{ITEM_ID}', '{BIRIM_ID}', {convert._to_string(MIKTAR)}, 0, '', {LOT}, '{TARIH}', '{TARIH}', '{convert._to_string(CARPAN1)}', '{convert._to_string(CARPAN2)}', {SIRA_NO++});
                    SELECT SCOPE_IDENTITY();").FirstOrDefault().Values.First());

                if (!String.IsNullOrEmpty(LOT_NO))
                {
                    int out_; _SERILOT.save(firma_kod, null, FSATIR_ID, ITEM_ID, BIRIM_ID, MIKTAR, LOT_NO, AMBAR_ID, KULLANICI_ID, false, "0", out out_, (int)enum_rows_type.production, "", TURU, SKT);
                }
                
                if (ADRES_ID.HasValue)
                {
                    bool ikazi; _ADRES_SATIRLARI.set(firma_kod, KULLANICI_ID, ADRES_ID, MIKTAR, ITEM_ID, BIRIM_ID, AMBAR_ID, (int)enum_rows_type.entry, FSATIR_ID, null, LOT_NO, SKT, null, false, out ikazi, true);
                }
            }
        }

        /// <summary>
        /// Writes consumption documents: one header with TUR 6 per distinct AMBAR_ID among
        /// FSATIRs_t, where lines without an AMBAR_ID go to the user's depot. Example: lines in
        /// depots 3, 3 and none give two headers. If the user's depot is also 3, the null group
        /// still gets its own header. Lot counts of all groups add up for the reply.
        /// </summary>
        public static msg set_consumption(string firma_kod, int KULLANICI_ID, Dictionary<string, string> parameters, string lang)
        {
            msg _msg = new msg();
            F_CLIENT _F_CLIENT = new F_CLIENT(parameters);
            KULLANICI _KULLANICI = _KULLANICILAR.get_(KULLANICI_ID);

            var groups = _F_CLIENT.FSATIRs_t.GroupBy(x => x.AMBAR_ID);

            int lot_inserted = 0;
            foreach (var group in groups)
            {
                int AMBAR_ID = group.Key ?? _KULLANICI.DEPO_ID;

                string TARIH = DateTime.Now.ToString(dt_format);
                long SAAT = stringify.dt_to_saat(DateTime.Now);
                var q_out = dbc_sql.query($@"
                            INSERT INTO LANRERO_{firma_kod}_FBASLIK 
                            (FIS_NO, BELGE_NO, ACIKLAMASI, TARIH, SAAT, AMBAR_ID1, TUR, MUSTERI_SIPARIS_NO, TESLIM_TARIHI, EKLEYEN_ID,
                                EKLEYEN_TARIHI, EKLEYEN_SAATI, REZERV_TARIHI)
                            VALUES ('{sql_text(_F_CLIENT.FIS_NO)}', '', '' ,'{TARIH}','{SAAT}', {AMBAR_ID}, 6, '', '{TARIH}', '{KULLANICI_ID}',
                                '{TARIH}', '{SAAT}', '{TARIH}');
                            SELECT SCOPE_IDENTITY();");
                // A failed header insert returns at once, while documents of earlier groups stay
                // written.
                if (q_out == null || q_out.FirstOrDefault() == null || q_out.FirstOrDefault().Values == null || q_out.FirstOrDefault().Values.Count == 0)
                {
                    _msg.success = false;
                    _msg.str = "FBASLIK_ID insert failed!";
                    return _msg;
                }
                int DOCUMENT_ID = convert._to_int(q_out.FirstOrDefault().Values.First());

                set_consumption_items(firma_kod, KULLANICI_ID, DOCUMENT_ID, group.ToList(), AMBAR_ID, TARIH, SAAT, out int group_lot_inserted);
                lot_inserted += group_lot_inserted;
            }

            if (lot_inserted == 0)
            {
                _msg.str = _languages.val(lang, "Items were successfully submitted.");
            }
            else
            {
                _msg.str = _languages.val(lang, "Lots were successfully transferred.");
                _msg.str = _msg.str.Replace("{LOTs}", lot_inserted.ToString());
                _msg.str = _msg.str.Replace("{Items}", _F_CLIENT.FSATIRs_t.Count().ToString());
            }

            _msg.success = true;
            return _msg;
        }

        // tuketim 
        public static void set_consumption_items(string firma_kod, int KULLANICI_ID, int FBASLIK_ID, List<FSATIR_CLIENT> FSATIRs_t, int AMBAR_ID1, string TARIH, long SAAT, out int lot_inserted)
        {
            // Both counters start at 0 and are pre-incremented, so the first row and the first lot
            // get 1, and LOT_SATIR_NO ends equal to the number of lots saved here.
            int SATIR_NO = 0;
            int LOT_SATIR_NO = 0;
            for (int i = 0; i < FSATIRs_t.Count(); i++)
            {
                int ITEM_ID = FSATIRs_t[i].ITEM_ID;
                int BIRIM_ID = FSATIRs_t[i].BIRIM_ID;
                string SKT = FSATIRs_t[i].SKT;
                MALZEME_BIRIMI c = _MALZEME_BIRIMI.get_(firma_kod, BIRIM_ID);
                double CARPAN1 = c != null ? c.CARPAN1 : 1;
                double CARPAN2 = c != null ? c.CARPAN2 : 1;
                int? ADRES_ID = FSATIRs_t[i].ADRES_ID;

                int? AMBAR_ID = FSATIRs_t[i].AMBAR_ID;
                // A line's own AMBAR_ID wins over the header depot; set_consumption groups by the
                // same value, so both match.
                if (!AMBAR_ID.HasValue) { AMBAR_ID = AMBAR_ID1; }

                String LOT_NO = FSATIRs_t[i].LOT_NO;
                String LOT = "1";
                if (String.IsNullOrEmpty(LOT_NO))
                {
                    LOT = "0";
                }
                double t_miktar = FSATIRs_t[i].YM;
                int FSATIR_ID = convert._to_int(dbc_sql.query($@"INSERT INTO LANRERO_{firma_kod}_FSATIR 
                            (BASLIK_ID, TURU, ITEM_ID, BIRIM_ID, MIKTAR, YUKLENEN_MIKTAR, BIRIM_FIYAT, INDIRIM_TURU, INDIRIM, KDV_ORAN, KDV_TUTAR, TUTAR, MUSTERI_STOK_KODU, TESLIM_TARIHI, AMBAR_ID, SERI_LOT, LOT_NO, SATIR_NO, REZERV_TARIHI, CARPAN1, CARPAN2, GUI_ID) 
                            VALUES ('{FBASLIK_ID}', {6}, '{ITEM_ID}', '{BIRIM_ID}', {convert._to_string(t_miktar)}, 0, 0, 0, 0, 0, 0, 0, '', '{TARIH}', '{AMBAR_ID}', '{LOT}', '{sql_text(LOT_NO)}', '{++SATIR_NO}', '{TARIH}', '{convert._to_string(CARPAN1)}', '{convert._to_string(CARPAN2)}', '{Guid.NewGuid().ToString()}') 
                            SELECT SCOPE_IDENTITY();
                            ").FirstOrDefault().Values.First());

                // lot_created is the out flag of the address booking. When it comes back true, the
                // lot is not saved again below, and that lot is not counted in lot_inserted.
                bool lot_created = false;
                if (ADRES_ID.HasValue)
                {
                    _ADRES_SATIRLARI.set(firma_kod, KULLANICI_ID, ADRES_ID, t_miktar, ITEM_ID, BIRIM_ID, AMBAR_ID.Value, (int)enum_rows_type.consumption, FSATIR_ID, null, LOT_NO, SKT, null, true, out lot_created, true);
                }

                if (LOT == "1" && !lot_created)
                {
                    int out_; _SERILOT.save(firma_kod, null, FSATIR_ID, ITEM_ID, BIRIM_ID, t_miktar, LOT_NO, AMBAR_ID.Value, KULLANICI_ID, false, "1", out out_, (int)enum_rows_type.consumption, (++LOT_SATIR_NO).ToString(), (int)enum_rows_type.consumption, SKT);
                }
            }

            lot_inserted = LOT_SATIR_NO;
        }

        /// <summary>
        /// Returns one page of FSATIR rows of TURU type, with depot, product and unit names,
        /// highest ID first, and sets n to the unpaged count. Both queries widen the window by one
        /// day on each side: day 10 to day 20 becomes TESLIM_TARIHI from day 9 to day 21, formatted
        /// with date_format. address is always an empty string.
        /// </summary>
        public static List<movement_app> get(string firma_kod, int type, out int n, int skip, int take, DateTime dt_from, DateTime dt_to)
        {
            string q2 = $@"
                    SELECT AM.ACIKLAMASI AS depot, MAL.ACIKLAMASI AS product, MB.KODU AS unit, FS.MIKTAR AS amount, FS.LOT_NO AS lot_no, '' AS address
                    FROM LANRERO_{firma_kod}_FSATIR AS FS
                    LEFT OUTER JOIN LANRERO_{firma_kod}_MALZEME AS MAL ON MAL.ID = FS.ITEM_ID
                    LEFT OUTER JOIN LANRERO_{firma_kod}_MALZEME_BIRIMI AS MB ON MB.ID = FS.BIRIM_ID
                    LEFT OUTER JOIN LANRERO_AMBARLAR AS AM ON AM.ID = FS.AMBAR_ID
                    WHERE FS.TURU = {type} AND FS.TESLIM_TARIHI >= '{dt_from.AddDays(-1).ToString(date_format)}' AND FS.TESLIM_TARIHI <= '{dt_to.AddDays(+1).ToString(date_format)}'
                    ORDER BY FS.ID DESC
                    OFFSET     {skip} ROWS
                    FETCH NEXT {take} ROWS ONLY;";

            List<Dictionary<string, object>> q1 = dbc_sql.query(q2);

            string q4 = $@"
                    SELECT COUNT(*)
                    FROM LANRERO_{firma_kod}_FSATIR AS FS
                    WHERE TURU = {type} AND TESLIM_TARIHI >= '{dt_from.AddDays(-1).ToString(date_format)}' AND TESLIM_TARIHI <= '{dt_to.AddDays(+1).ToString(date_format)}'";

            // n comes from a separate COUNT over the same filter, so it ignores skip and take.
            n = convert._to_int(dbc_sql.query(q4).First().Values.First());

            List<movement_app> _movement_apps = q1.Select(x => new movement_app(x)).ToList();
            return _movement_apps;
        }

        /// <summary>
        /// Lists transfer headers with TUR '5152' that are not yet received (TERMINAL_ALINDI 0) and
        /// whose AMBAR_ID2 is the user's depot. Each row carries the sending depot's name from
        /// AMBAR_ID1 and its line count. TARIH is widened by a day on each side, as in get.
        /// </summary>
        public static List<FBASLIK_DTO> get_transfers(int user_id, string firma_kod, DateTime dt_from, DateTime dt_to)
        {
            KULLANICI _KULLANICI = _KULLANICILAR.get_(user_id);
            int depo_id = _KULLANICI.DEPO_ID;

            string q2 = $@"
                    SELECT AM.ACIKLAMASI AS AMBAR, COUNT(FS.ID) AS items_count, FB.ID, FB.FIS_NO, FB.AMBAR_ID2 AS AMBAR_ID, FB.TARIH, FB.SAAT
                    FROM LANRERO_{firma_kod}_FBASLIK AS FB
                    LEFT OUTER JOIN LANRERO_AMBARLAR AS AM ON AM.ID = FB.AMBAR_ID1
                    LEFT OUTER JOIN LANRERO_{firma_kod}_FSATIR AS FS ON FS.BASLIK_ID = FB.ID
                    WHERE TUR = '5152' and TERMINAL_ALINDI = 0 and AMBAR_ID2 = {depo_id} 
                    AND TARIH >= '{dt_from.AddDays(-1).ToString(date_format)}' AND TARIH <= '{dt_to.AddDays(+1).ToString(date_format)}'
                    GROUP BY AM.ACIKLAMASI, FB.ID, FB.FIS_NO, FB.AMBAR_ID2, FB.TARIH, FB.SAAT;";

            List<Dictionary<string, object>> q1 = dbc_sql.query(q2);

            // Every column value is turned into text before FBASLIK_DTO reads it.
            List<FBASLIK_DTO> _FBASLIK_DTOs = q1.Select(x => new FBASLIK_DTO(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();
            return _FBASLIK_DTOs;
        }
        /// <summary>
        /// Lists headers with at least one line that points at the order header. Because the WHERE
        /// filters on FS, headers without such a line drop out, and COUNT counts only that order's
        /// lines.
        /// </summary>
        public static List<FBASLIK_DTO> get_orders(string firma_kod, int SIPARIS_BASLIK_ID)
        {
            string q2 = $@"
                    SELECT AM.ACIKLAMASI AS AMBAR, COUNT(FS.ID) AS items_count, FB.ID, FB.FIS_NO, FB.AMBAR_ID2 AS AMBAR_ID, FB.TARIH, FB.SAAT
                    FROM LANRERO_{firma_kod}_FBASLIK AS FB
                    LEFT OUTER JOIN LANRERO_AMBARLAR AS AM ON AM.ID = FB.AMBAR_ID1
                    LEFT OUTER JOIN LANRERO_{firma_kod}_FSATIR AS FS ON FS.BASLIK_ID = FB.ID
                    WHERE FS.SIPARIS_BASLIK_ID = {SIPARIS_BASLIK_ID}
                    GROUP BY AM.ACIKLAMASI, FB.ID, FB.FIS_NO, FB.AMBAR_ID2, FB.TARIH, FB.SAAT;";

            List<Dictionary<string, object>> q1 = dbc_sql.query(q2);

            List<FBASLIK_DTO> _FBASLIK_DTOs = q1.Select(x => new FBASLIK_DTO(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();
            return _FBASLIK_DTOs;
        }
        /// <summary>
        /// Builds the summary for one header: total MIKTAR, the unit code of the first line, and
        /// the order ID with its NET_ when the first line carries one. A header without lines
        /// returns zeros and an empty unit; without an order the values are the strings "0".
        /// </summary>
        public static Dictionary<string, object> get_detail(string firma_kod, int BASLIK_ID)
        {
            List<FSATIR> _FSATIRs = get_rows(firma_kod, BASLIK_ID);

            if (_FSATIRs.Count() == 0)
            {
                return new Dictionary<string, object> { { "amount_total", 0 }, { "price_total", 0 }, { "order_id", 0 }, { "unit", "" } };
            }

            // SUM adds raw MIKTAR across all lines, whatever their units or factors.
            Dictionary<string, object> r1 = query($@"
                    SELECT SUM(FS.MIKTAR) AS amount_total
                    FROM LANRERO_{firma_kod}_FBASLIK AS FB
                    LEFT OUTER JOIN LANRERO_{firma_kod}_FSATIR AS FS ON FS.BASLIK_ID = FB.ID
                    WHERE FB.ID = {BASLIK_ID}").First();

            MALZEME_BIRIMI _MALZEME_BIRIMI_ROW = _MALZEME_BIRIMI.get_(firma_kod, _FSATIRs.First().BIRIM_ID);
            r1.Add("unit", _MALZEME_BIRIMI_ROW.KODU);

            // Only the first line decides the order; 0 means no order.
            int SIPARIS_BASLIK_ID = _FSATIRs.First().SIPARIS_BASLIK_ID;
            if (SIPARIS_BASLIK_ID != 0)
            {
                r1.Add("order_id", SIPARIS_BASLIK_ID);
                r1.Add("price_total", _SIPARIS.get_(firma_kod, SIPARIS_BASLIK_ID).NET_);
            }
            else
            {
                r1.Add("order_id", "0");
                r1.Add("price_total", "0");
            }
            return r1;
        }

        /// <summary>
        /// Counts and pages a customer's headers, highest ID first, then calls get_detail once per
        /// row, so a page of 20 runs the detail queries 20 times. The defaults take every row from
        /// the start.
        /// </summary>
        public static List<shipment_dto> get_customer(string firma_kod, int CARI_ID, out int n, int take = int.MaxValue, int skip = 0)
        {
            n = convert._to_int(dbc_sql.query(
                    $@"
                    SELECT COUNT(*)
                    FROM LANRERO_{firma_kod}_FBASLIK AS FB
                    WHERE FB.CARI_ID = {CARI_ID}").First().Values.First());

            List<Dictionary<string, object>> q1 = dbc_sql.query(
                    $@"
                    SELECT FB.ID as id, FB.FIS_NO as code, FB.TARIH as date
                    FROM LANRERO_{firma_kod}_FBASLIK AS FB
                    WHERE FB.CARI_ID = {CARI_ID}
                    ORDER BY ID DESC
                    OFFSET     {skip} ROWS
                    FETCH NEXT {take} ROWS ONLY;");

            List<shipment_dto> q2 = q1.Select(x => new shipment_dto(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();

            foreach (var row in q2)
            {
                Dictionary<string, object> row_d = get_detail(firma_kod, row.id);
                row.set(row_d);
            }
            return q2;
        }

        /// <summary>
        /// Maps the full header row, with each value as text; returns null when no header has the
        /// ID.
        /// </summary>
        public static FBASLIK get__org(string firma_kod, int BASLIK_ID)
        {
            List<Dictionary<string, object>> q2 = dbc_sql.query($@"
                    SELECT *
                    FROM LANRERO_{firma_kod}_FBASLIK
                    WHERE ID = {BASLIK_ID};");

            if (q2 == null || q2.Count() == 0)
            {
                return null;
            }

            FBASLIK _FBASLIK = new FBASLIK(q2.First().ToDictionary(x=> x.Key, x=> x.Value.ToString()));
            return _FBASLIK;
        }

        /// <summary>
        /// Returns the header with the sending depot's name and its line count, or null when no
        /// header matches.
        /// </summary>
        public static FBASLIK_DTO get_(string firma_kod, int BASLIK_ID)
        {
            List<Dictionary<string, object>> q2 = dbc_sql.query($@"
                    SELECT AM.ACIKLAMASI AS AMBAR, COUNT(FS.ID) AS items_count, FB.ID, FB.FIS_NO, FB.AMBAR_ID2 AS AMBAR_ID, FB.TARIH, FB.SAAT
                    FROM LANRERO_{firma_kod}_FBASLIK AS FB
                    LEFT OUTER JOIN LANRERO_AMBARLAR AS AM ON AM.ID = FB.AMBAR_ID1
                    LEFT OUTER JOIN LANRERO_{firma_kod}_FSATIR AS FS ON FS.BASLIK_ID = FB.ID
                    WHERE FB.ID = {BASLIK_ID}
                    GROUP BY AM.ACIKLAMASI, FB.ID, FB.FIS_NO, FB.AMBAR_ID2, FB.TARIH, FB.SAAT;");

            if (q2 == null || q2.Count() == 0)
            {
                return null;
            }

            FBASLIK_DTO _FBASLIK_DTO = new FBASLIK_DTO(q2.First().ToDictionary(x => x.Key, x => x.Value.ToString()));
            return _FBASLIK_DTO;
        }

        /// <summary>
        /// Returns 0 for a null or empty result at each level instead of throwing.
        /// </summary>
        public static int get_rows_count(string firma_kod, int BASLIK_ID)
        {
            var q_out = dbc_sql.query($@"SELECT COUNT(*)
                FROM LANRERO_{firma_kod}_FSATIR
                WHERE BASLIK_ID = {BASLIK_ID}");
            if (q_out == null) { return 0; }
            if (q_out.FirstOrDefault() == null) { return 0; }
            if (q_out.FirstOrDefault().Values.Count == 0) { return 0; }
            if (q_out.FirstOrDefault().Values.FirstOrDefault() == null) { return 0; }
            return convert._to_int(q_out.FirstOrDefault().Values.First());
        }

        /// <summary>
        /// Finds the line of a header tied to one order row; set_items uses it to merge lines. Only
        /// the first match is used, and null means none.
        /// </summary>
        public static FSATIR get_(string firma_kod, int FBASLIK_ID, int SIPARIS_SATIR_ID)
        {
            var q_out = dbc_sql.query($@"SELECT * FROM LANRERO_{firma_kod}_FSATIR 
                            WHERE BASLIK_ID = {FBASLIK_ID} AND SIPARIS_SATIR_ID = {SIPARIS_SATIR_ID};").FirstOrDefault();
            if (q_out == null || q_out.Count() == 0) { return null; }
            return new FSATIR(q_out);
        }
        /// <summary>
        /// All FSATIR rows of a header, mapped to FSATIR; the list is empty when none exist.
        /// </summary>
        public static List<FSATIR> get_rows(string firma_kod, int BASLIK_ID)
        {
            var q_out = dbc_sql.query($@"SELECT * FROM LANRERO_{firma_kod}_FSATIR WHERE BASLIK_ID = {BASLIK_ID}");
            return q_out.Select(x => new FSATIR(x)).ToList();
        }
        /// <summary>
        /// A lighter line list for display: ID, MIKTAR, and product and unit names.
        /// </summary>
        public static List<waybill_item_dto> get_rows_2(string firma_kod, int BASLIK_ID)
        {
            var q_out = dbc_sql.query($@"
                SELECT FS.ID AS id, FS.MIKTAR AS amount, MAL.ACIKLAMASI AS product, MB.KODU AS unit  
                FROM LANRERO_{firma_kod}_FSATIR AS FS
                LEFT OUTER JOIN LANRERO_{firma_kod}_MALZEME AS MAL ON MAL.ID = FS.ITEM_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_MALZEME_BIRIMI AS MB ON MB.ID = FS.BIRIM_ID
                WHERE BASLIK_ID = {BASLIK_ID}");
            return q_out.Select(x => new waybill_item_dto(x)).ToList();
        }
        /// <summary>
        /// Combines the header DTO and its rows; the DTO is null when the header does not exist.
        /// </summary>
        public static FBASLIK_DTO_COMP get_comp(string firma_kod, int BASLIK_ID)
        {
            FBASLIK_DTO _FBASLIK_DTO = get_(firma_kod, BASLIK_ID);
            List<FSATIR> _FSATIR = get_rows(firma_kod, BASLIK_ID);
            return new FBASLIK_DTO_COMP(_FBASLIK_DTO, _FSATIR);
        }
        // siparis shipment
        public static List<report_shipment_dto> shipment(string firma_kod, string s, int skip, int take, DateTime dt_start, DateTime dt_end, out int n)
        {
            // Counts the [Cari Bilgisi] groups in the per-company shipment view between the two
            // dates, filtered by the search text and excluding one fixed CariKodu; this count
            // becomes n for paging.
            List<Dictionary<string, object>> n_ = dbc_sql.query($@"SELECT Count(*)
                    FROM (
                            SELECT '' AS tz, [Cari Bilgisi]
                            FROM vw_Sevkiyatlar{firma_kod}
                            WHERE [Tarih] IS NOT NULL 
                                AND CONVERT(DATE, [Tarih]) BETWEEN CONVERT(DATE, '{convert._to_string(dt_start)}') AND CONVERT(DATE, '{convert._to_string(dt_end)}')
                                AND [Cari Bilgisi] LIKE '%{sql_text(s)}%' AND CariKodu <> '120.02.181'
                            GROUP BY [Cari Bilgisi]
                        ) Y");
            if (n_.Count == 0 || n_.First().Count() == 0)
            {
                n = 0;
            }
            else
            {
                n = convert._to_int(n_.First().Values.First());
            }

            // The interpolated string turns {{0}} to {{3}} into literal {0} to {3} while {skip}
            // and {take} are filled at once. string.Format then inserts the company code, the
            // dates and the escaped search text. Only customer and amount_total carry data; the
            // other columns are empty strings.
            string q2 = string.Format(
                    $@"SELECT '' AS code, '' AS shipment_address, [Cari Bilgisi] AS customer, '' AS shipment_staff,
                            '' AS delivery_date, '' AS shipment_date, SUM(Miktar) AS amount_total
                    FROM vw_Sevkiyatlar{{0}} 
                    WHERE CONVERT(DATE, [Tarih]) BETWEEN CONVERT(DATE, '{{1}}') AND CONVERT(DATE, '{{2}}') 
                        AND [Cari Bilgisi] LIKE '%{{3}}%' AND CariKodu <> '120.02.181'
                    GROUP BY [Cari Bilgisi]
                    ORDER BY [Cari Bilgisi] ASC
                    OFFSET     {skip} ROWS
                    FETCH NEXT {take} ROWS ONLY;", firma_kod, convert._to_string(dt_start), convert._to_string(dt_end), sql_text(s));

            List<Dictionary<string, object>> q1 = dbc_sql.query(q2);

            List<report_shipment_dto> q2_ = q1.Select(x => new report_shipment_dto(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();

            return q2_;
        }

        // depo shipment
        public static List<report_shipment_dto> shipment_dep(string firma_kod, int skip, int take, DateTime dt_start, DateTime dt_end, out int n)
        {
            // Groups TUR 7 headers in the range by customer and TARIH; n is the number of groups,
            // since each group yields one COUNT row.
            List<Dictionary<string, object>> n_ = dbc_sql.query($@"SELECT Count(*)
                    FROM LANRERO_{firma_kod}_FBASLIK AS FB WITH(NOLOCK) 
                    LEFT OUTER JOIN LANRERO_{firma_kod}_FSATIR AS FS WITH(NOLOCK) ON FB.ID = FS.BASLIK_ID 
                    LEFT OUTER JOIN LANRERO_{firma_kod}_SIPARIS_B AS SB WITH(NOLOCK) ON SB.ID = FS.SIPARIS_BASLIK_ID 
                    LEFT OUTER JOIN LANRERO_{firma_kod}_CARILER AS CR WITH(NOLOCK) ON SB.CARI_ID = CR.ID 
                    WHERE CONVERT(DATE, FB.TARIH) BETWEEN CONVERT(DATE, '{convert._to_string(dt_start)}') AND CONVERT(DATE, '{convert._to_string(dt_end)}') 
                        AND FB.TUR = 7
                GROUP BY CR.ACIKLAMASI, FB.TARIH");
            if (n_.Count == 0 || n_.First().Count() == 0)
            {
                n = 0;
            }
            else
            {
                n = n_.Count;
            }

            // The text is already complete after interpolation, and Format gets no arguments. Rows
            // are grouped per document number, customer, address and both dates, newest TARIH
            // first.
            string q2 = string.Format(
                    $@"SELECT FB.FIS_NO AS code, CR.ACIKLAMASI AS [customer], SUM(FS.MIKTAR) [amount_total], SA.ADRES AS shipment_address, FB.TARIH AS shipment_date,
                            SB.TESLIM_TARIHI AS delivery_date
                    FROM LANRERO_{firma_kod}_FBASLIK AS FB WITH(NOLOCK) 
                    LEFT OUTER JOIN LANRERO_{firma_kod}_FSATIR AS FS WITH(NOLOCK) ON FB.ID = FS.BASLIK_ID 
                    LEFT OUTER JOIN LANRERO_{firma_kod}_SIPARIS_B AS SB WITH(NOLOCK) ON SB.ID = FS.SIPARIS_BASLIK_ID 
                    LEFT OUTER JOIN LANRERO_{firma_kod}_CARILER AS CR WITH(NOLOCK) ON SB.CARI_ID = CR.ID 
                    LEFT OUTER JOIN LANRERO_{firma_kod}_SEVKIYAT_ADRESLERI AS SA WITH(NOLOCK) ON SB.SEVKIYAT_ID = SA.ID 
                    WHERE CONVERT(DATE, FB.TARIH) BETWEEN CONVERT(DATE, '{convert._to_string(dt_start)}') AND CONVERT(DATE, '{convert._to_string(dt_end)}') 
                        AND FB.TUR = 7
                    GROUP BY CR.ACIKLAMASI, SA.ADRES, FB.TARIH, SB.TESLIM_TARIHI, FB.FIS_NO
                    ORDER BY FB.TARIH DESC
                    OFFSET     {skip} ROWS
                    FETCH NEXT {take} ROWS ONLY;");

            List<Dictionary<string, object>> q1 = dbc_sql.query(q2);

            List<report_shipment_dto> q2_ = q1.Select(x => new report_shipment_dto(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();

            return q2_;
        }

        // amount
        public static double amount(string firma_kod, DateTime dt_start, DateTime dt_end, int type)
        {
            // Sums line MIKTAR for headers of the given TUR dated in the range. The company code
            // fills both {0} and {1}, and the sum passes through convert._to_int before it is
            // returned as a double.
            double d = 0;
            List<Dictionary<string, object>> n_ = dbc_sql.query(string.Format($@"SELECT SUM(FS.MIKTAR)
                    FROM LANRERO_{{0}}_FBASLIK AS FB WITH(NOLOCK) 
                    LEFT OUTER JOIN LANRERO_{{1}}_FSATIR AS FS WITH(NOLOCK) ON FB.ID = FS.BASLIK_ID 
                    WHERE CONVERT(DATE, FB.TARIH) BETWEEN CONVERT(DATE, '{{2}}') AND CONVERT(DATE, '{{3}}') 
                        AND FB.TUR = {{4}}", new object[5] { firma_kod, firma_kod, convert._to_string(dt_start), convert._to_string(dt_end), type}));
            if (n_.Count == 0 || n_.First().Count() == 0)
            {
                d = 0;
            }
            else
            {
                d = convert._to_int(n_.First().Values.First());
            }
            return d;
        }

        // amount belterex
        public static double amount_belterex(string firma_kod, DateTime dt_start, DateTime dt_end)
        {
            double d = 0;
            // Sums Miktar from a per-company view for the date range, comparing dates only; the
            // result also passes through convert._to_int.
            List<Dictionary<string, object>> n_ = dbc_sql.query($@"SELECT SUM(Miktar)
                    FROM vw_DonerUretimi{firma_kod}
                    WHERE CONVERT(DATE, Tarih) BETWEEN CONVERT(DATE, '{convert._to_string(dt_start)}') AND CONVERT(DATE, '{convert._to_string(dt_end)}') 
                ");
            if (n_.Count == 0 || n_.First().Count() == 0)
            {
                d = 0;
            }
            else
            {
                d = convert._to_int(n_.First().Values.First());
            }
            return d;
        }

        // amounts belterex
        public static List<product_dto_report> amounts_belterex(string firma_kod, DateTime dt_start, DateTime dt_end)
        {
            // Per-material Miktar sums from the same view, with price_total fixed at 0.
            List<Dictionary<string, object>> n_ = dbc_sql.query($@"SELECT SUM(Miktar) AS amount, Malzeme AS name, 0 AS price_total
                    FROM vw_DonerUretimi{firma_kod}
                    WHERE CONVERT(DATE, Tarih) BETWEEN CONVERT(DATE, '{convert._to_string(dt_start)}') AND CONVERT(DATE, '{convert._to_string(dt_end)}') 
                    GROUP BY Malzeme");

            List<product_dto_report> r = n_.Select(x => new product_dto_report(x)).ToList();
            return r;
        }

        // wastage amount carcass
        public static double wastage_amount_carcass_dep(string firma_kod, DateTime dt_start, DateTime dt_end)
        {
            double d = 0;
            // Sums MIKTAR of lines under TUR 5 headers whose material has OZELKODU1 'K'; both
            // values are fixed Format arguments.
            List<Dictionary<string, object>> n_ = dbc_sql.query(string.Format($@"SELECT SUM(FS.MIKTAR)
                    FROM LANRERO_{{0}}_FBASLIK AS FB WITH(NOLOCK) 
                    LEFT OUTER JOIN LANRERO_{{1}}_FSATIR AS FS WITH(NOLOCK) ON FB.ID = FS.BASLIK_ID 
                    LEFT OUTER JOIN LANRERO_{{2}}_MALZEME AS MAL WITH(NOLOCK) ON FS.ITEM_ID = MAL.ID
                    WHERE CONVERT(DATE, FB.TARIH) BETWEEN CONVERT(DATE, '{{3}}') AND CONVERT(DATE, '{{4}}') 
                        AND FB.TUR = {{5}} AND MAL.OZELKODU1 = '{{6}}'", new object[7] { firma_kod, firma_kod, firma_kod, convert._to_string(dt_start), convert._to_string(dt_end), 5, "K" }));
            if (n_.Count == 0 || n_.First().Count() == 0)
            {
                d = 0;
            }
            else
            {
                d = convert._to_int(n_.First().Values.First());
            }
            return d;
        }

        public static double wastage_amount_carcass(string firma_kod, DateTime dt_start, DateTime dt_end)
        {
            double d = 0;
            // The dates go in as SQL parameters, so BETWEEN compares the full date and time values
            // as given.
            List<Dictionary<string, object>> n_ = dbc_sql.query($@"SELECT SUM(Fire) AS Fire
                    FROM vw_KasapKaydi{firma_kod}
                    WHERE Tarih BETWEEN @dt_start AND @dt_end", new Dictionary<string, object> { { "@dt_start", dt_start }, { "@dt_end", dt_end } });
            if (n_.Count == 0 || n_.First().Count() == 0)
            {
                d = 0;
            }
            else
            {
                d = convert._to_double(n_.First().Values.First());
            }
            return d;
        }

        public static List<model.dto.report_wastage> wastage_amount_carcass_list(string firma_kod, DateTime dt_start, DateTime dt_end)
        {
            List<model.dto.report_wastage> items = new List<model.dto.report_wastage>();
            List<Dictionary<string, object>> n_ = dbc_sql.query($@"SELECT Malzeme AS name, SUM(Fire) AS amount
                    FROM vw_KasapKaydi{firma_kod}
                    WHERE Tarih BETWEEN @dt_start AND @dt_end
                    GROUP BY Malzeme", new Dictionary<string, object> { { "@dt_start", dt_start }, { "@dt_end", dt_end } });
            // A null result leaves the empty list created above.
            if (n_ != null)
            {
                items = n_.Select(x => new model.dto.report_wastage(x)).ToList();
            }
            return items;
        }

        public static double wastage_amount_carcass_percent(string firma_kod, DateTime dt_start, DateTime dt_end)
        {
            double d = 0;
            // SUM divided by COUNT(*) is the plain average of [Fire Oranı] over the matching rows,
            // e.g. 4 and 6 give 5.
            List<Dictionary<string, object>> n_ = dbc_sql.query($@"SELECT SUM([Fire Oranı]) / COUNT(*) AS Fire_Orani
                    FROM vw_KasapKaydi{firma_kod}
                    WHERE Tarih BETWEEN @dt_start AND @dt_end", new Dictionary<string, object> { { "@dt_start", dt_start }, { "@dt_end", dt_end } });
            if (n_.Count == 0 || n_.First().Count() == 0)
            {
                d = 0;
            }
            else
            {
                d = convert._to_double(n_.First().Values.First());
            }
            return d;
        }

        // used amount
        public static List<model.dto.report_used> used_amount_dep(string firma_kod, int skip, int take, DateTime dt_start, DateTime dt_end, out int n)
        {
            // n is the number of materials with lines in TUR 2, 5 or 6 headers in the range, one
            // COUNT row per MAL.ID group.
            List<Dictionary<string, object>> n_ = dbc_sql.query(
                    $@"SELECT COUNT(*) 
                    FROM LANRERO_{firma_kod}_MALZEME AS MAL
                    LEFT OUTER JOIN LANRERO_{firma_kod}_FSATIR AS FS ON FS.ITEM_ID = MAL.ID
                    LEFT OUTER JOIN LANRERO_{firma_kod}_FBASLIK AS FB ON FB.ID = FS.BASLIK_ID
                    WHERE CONVERT(DATE, FB.TARIH) BETWEEN CONVERT(DATE, '{convert._to_string(dt_start)}') AND CONVERT(DATE, '{convert._to_string(dt_end)}') 
                        AND FB.TUR IN (2, 5, 6)
                    GROUP BY MAL.ID");
            if (n_.Count == 0 || n_.First().Count() == 0)
            {
                n = 0;
            }
            else
            {
                n = n_.Count;
            }

            // The page of materials is ordered by ID, highest first, and only ID and ACIKLAMASI
            // are read.
            List<Dictionary<string, object>> q1 = dbc_sql.query(
                    $@"SELECT MAL.ID, MAL.ACIKLAMASI
                    FROM LANRERO_{firma_kod}_MALZEME AS MAL
                    LEFT OUTER JOIN LANRERO_{firma_kod}_FSATIR AS FS ON FS.ITEM_ID = MAL.ID
                    LEFT OUTER JOIN LANRERO_{firma_kod}_FBASLIK AS FB ON FB.ID = FS.BASLIK_ID
                    WHERE CONVERT(DATE, FB.TARIH) BETWEEN CONVERT(DATE, '{convert._to_string(dt_start)}') AND CONVERT(DATE, '{convert._to_string(dt_end)}') 
                        AND FB.TUR IN (2, 5, 6)
                    GROUP BY MAL.ID, MAL.ACIKLAMASI
                    ORDER BY ID DESC
                    OFFSET     {skip} ROWS
                    FETCH NEXT {take} ROWS ONLY");

            List<model.dto.report_used> r = new List<model.dto.report_used>();
            foreach (var row in q1)
            {
                int ID = convert._to_int(row["ID"]);
                string ACIKLAMASI = row["ACIKLAMASI"].ToString();
                // For each material, two more queries sum MIKTAR × CARPAN1 × CARPAN2 in base
                // units, e.g. 3 × 12 × 1 = 36: one over TUR 2 and one over TUR 5 and 6.
                List<Dictionary<string, object>> q_temp_2 = dbc_sql.query(
                    $@"SELECT SUM(FS.MIKTAR * FS.CARPAN1 * FS.CARPAN2)
                        FROM LANRERO_{firma_kod}_FSATIR AS FS
                        LEFT OUTER JOIN LANRERO_{firma_kod}_FBASLIK AS FB ON FB.ID = FS.BASLIK_ID
                        WHERE CONVERT(DATE, FB.TARIH) BETWEEN CONVERT(DATE, '{convert._to_string(dt_start)}') AND CONVERT(DATE, '{convert._to_string(dt_end)}') 
                            AND FB.TUR IN (2) AND FS.ITEM_ID = {ID}");
                List<Dictionary<string, object>> q_temp = dbc_sql.query(
                    $@"SELECT SUM(FS.MIKTAR * FS.CARPAN1 * FS.CARPAN2)
                        FROM LANRERO_{firma_kod}_FSATIR AS FS
                        LEFT OUTER JOIN LANRERO_{firma_kod}_FBASLIK AS FB ON FB.ID = FS.BASLIK_ID
                        WHERE CONVERT(DATE, FB.TARIH) BETWEEN CONVERT(DATE, '{convert._to_string(dt_start)}') AND CONVERT(DATE, '{convert._to_string(dt_end)}') 
                            AND FB.TUR IN (5, 6) AND FS.ITEM_ID = {ID}");

                // The TUR 5 and 6 sum goes into report_used as the second argument and the TUR 2
                // sum as the third, with the current time last.
                r.Add(new model.dto.report_used(ACIKLAMASI, convert._to_double(q_temp.First().Values.First()), convert._to_double(q_temp_2.First().Values.First()), DateTime.Now));
            }

            return r;
        }

        // used amount
        public static List<model.dto.report_used> used_amount(string firma_kod, int skip, int take, DateTime dt_start, DateTime dt_end, out int n)
        {
            // n counts the distinct Malzeme values in the three per-company views for the range.
            List<Dictionary<string, object>> n_ = dbc_sql.query($@"
                    SELECT Count(*) FROM
                        (SELECT Malzeme FROM
                            (
                                SELECT * FROM vw_KofteHarciUretimi{firma_kod}
                                    UNION
                                    SELECT * FROM vw_MarinasyonUretimi{firma_kod}
                                    UNION
                                    SELECT * FROM vw_KofteUretimi{firma_kod}
                            ) Y 
                        WHERE CONVERT(DATE, Tarih) BETWEEN CONVERT(DATE, '{convert._to_string(dt_start)}') AND CONVERT(DATE, '{convert._to_string(dt_end)}')
                        GROUP BY Malzeme
                        ) X");
            if (n_.Count == 0 || n_.First().Count() == 0)
            {
                n = 0;
            }
            else
            {
                n = convert._to_int(n_.First().Values.First());
            }

            // UNION ALL keeps equal rows from different views, so all their Miktar values count in
            // the sum.
            List<Dictionary<string, object>> q1 = dbc_sql.query(
                $@"
                SELECT SUM(Miktar) AS Miktar, Malzeme FROM (
                    SELECT * FROM vw_KofteHarciUretimi{firma_kod}
                    UNION ALL
                    SELECT * FROM vw_MarinasyonUretimi{firma_kod}
                    UNION ALL
                    SELECT * FROM vw_KofteUretimi{firma_kod}
                    ) Y
                WHERE CONVERT(DATE, Tarih) BETWEEN CONVERT(DATE, '{convert._to_string(dt_start)}') AND CONVERT(DATE, '{convert._to_string(dt_end)}')
                GROUP BY Malzeme
                ORDER BY Malzeme DESC
                OFFSET     {skip} ROWS
                FETCH NEXT {take} ROWS ONLY");

            List<model.dto.report_used> r = new List<model.dto.report_used>();
            foreach (var row in q1)
            {
                string Malzeme = row["Malzeme"].ToString();
                double miktar_used = convert._to_double(row["Miktar"]);
                // For each material, a second sum is read over two other per-company views,
                // matched by name through sql_text.
                List<Dictionary<string, object>> q_temp = dbc_sql.query(
                    $@"
                    SELECT SUM(Miktar) FROM (
                        SELECT Miktar FROM vw_KofteHarciTuketimi{firma_kod} WHERE Malzeme = '{sql_text(Malzeme)}'
                        UNION ALL
                        SELECT Miktar FROM vw_MarinasyonTuketimi{firma_kod} WHERE Malzeme = '{sql_text(Malzeme)}'
                        ) Y");
                double miktar_produce = 0;
                if (q_temp.Any() && q_temp.First().Any())
                {
                    miktar_produce = convert._to_double(q_temp.First().Values.First());
                }
                // When that sum is 0 or missing, the first sum takes its place, e.g. 12 and 0 give
                // 12 for both report values.
                if (miktar_produce == 0) { miktar_produce = miktar_used; }
                r.Add(new model.dto.report_used(Malzeme, miktar_produce, miktar_used, DateTime.Now));
            }

            return r;
        }
    }
}
