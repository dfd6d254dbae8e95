/*
 * Reads and writes per-address stock movements in a firm's ADRES_SATIRLARI table. Reads turn the
 * signed sum of in and out rows into a balance: quantity_MALZEME gives it in main units, while
 * suggest gives it in the line unit. Writes go through two set overloads that fill a complete
 * column dictionary and hand it to insert, which builds the SQL from the dictionary's keys.
 * set_between_addr checks every address and every balance before it writes any pair of out and in
 * rows.
 */
using DORROLOR.model;
using DORROLOR.model.dto;
using DORROLOR.db;
using DORROLOR.business;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.data
{
    /// <summary>
    /// Stock by storage address: LANRERO_{f}_ADRES_SATIRLARI holds one row per movement at an
    /// address (a LANRERO_BOLUMLER id), MIKTAR in the line's unit and G_C 0 in, 1 out.
    /// Quantities read back are in main units (MIKTAR * CARPAN1 * CARPAN2).
    /// </summary>
    public class _ADRES_SATIRLARI
    {
        /// <summary>
        /// Resolves a section barcode to its BOLUM, KAT, KAPI, CADDE, ALAN and AMBAR descriptions,
        /// but only inside the given warehouse. A barcode of another warehouse gives null. Only
        /// shared LANRERO_ tables are read, so firma_kod plays no part in the query.
        /// </summary>
        public static ADRES scan(string firma_kod, string BARKOD, int AMBAR_ID)
        {
            var result = dbc_sql.query($@"SELECT BOL.ID, BOL.ID AS BOLUM_ID, BOL.BARKOD, BOL.ACIKLAMASI AS BOLUM, KAT.ACIKLAMASI AS KAT, KAPI.ACIKLAMASI AS KAPI,
                    CADDE.ACIKLAMASI AS CADDE, ALAN.ACIKLAMASI AS ALAN, AM.ACIKLAMASI AS AMBAR
                FROM LANRERO_BOLUMLER AS BOL {_ADRESLER.join_up_to_alan}
                INNER JOIN LANRERO_AMBARLAR AS AM ON AM.ID = ALAN.AMBAR_ID
                WHERE BOL.BARKOD = @BARKOD AND ALAN.AMBAR_ID = @AMBAR_ID",
                new Dictionary<string, object> { { "@BARKOD", BARKOD }, { "@AMBAR_ID", AMBAR_ID } });
            if (result == null || result.Count() == 0)
            {
                return null;
            }
            // Every column value is turned into text for ADRES. BOL.ID is selected twice, so the
            // row carries both ID and BOLUM_ID.
            return new ADRES(result.First().ToDictionary(x => x.Key, x => x.Value.ToString()));
        }

        /// <summary>
        /// The net quantity of an item (of a lot and a unit, when given) at an address; null when
        /// no address is given or nothing ever moved there.
        /// </summary>
        public static ADRES_MALZEME quantity_MALZEME(string firma_kod, int ITEM_ID, int? ADRESID, string LOT_NO, int? BIRIM_ID = null)
        {
            // Without an address there is nothing to sum, so this gives the same null as an
            // address with no rows.
            if (!ADRESID.HasValue)
            {
                return null;
            }
            var parameters = new Dictionary<string, object> { { "@ADRESID", ADRESID.Value }, { "@ITEM_ID", ITEM_ID } };
            string whr_ = "";
            // The lot and unit filters are added only when given. An empty LOT_NO sums every lot,
            // and a missing BIRIM_ID sums every unit, which the factor conversion below makes
            // comparable.
            if (!String.IsNullOrEmpty(LOT_NO))
            {
                whr_ += " AND ADS.LOT_NO = @LOT_NO";
                parameters.Add("@LOT_NO", LOT_NO);
            }
            if (BIRIM_ID.HasValue)
            {
                whr_ += " AND ADS.BIRIM_ID = @BIRIM_ID";
                parameters.Add("@BIRIM_ID", BIRIM_ID.Value);
            }
            // Each row adds MIKTAR when G_C is 0 and subtracts it otherwise, times its own
            // factors. For example, 3 boxes in with CARPAN1 12 and CARPAN2 1, then 10 out with
            // both factors 1, gives 36 - 10 = 26. Address and item are fixed, so the grouping
            // yields one row.
            var result = dbc_sql.query($@"SELECT ADS.ADRESID, BOL.ACIKLAMASI AS ADDRESS_NAME, MZ.KODU AS PRODUCT_CODE,
                    SUM(CASE ADS.G_C WHEN 0 THEN ADS.MIKTAR ELSE -ADS.MIKTAR END * ADS.CARPAN1 * ADS.CARPAN2) AS QTY
                FROM LANRERO_{firma_kod}_ADRES_SATIRLARI AS ADS
                INNER JOIN LANRERO_BOLUMLER AS BOL ON BOL.ID = ADS.ADRESID
                INNER JOIN LANRERO_{firma_kod}_MALZEME AS MZ ON MZ.ID = ADS.ITEM_ID
                WHERE ADS.ADRESID = @ADRESID AND ADS.ITEM_ID = @ITEM_ID{whr_}
                GROUP BY ADS.ADRESID, BOL.ACIKLAMASI, MZ.KODU", parameters);
            if (result == null || result.Count() == 0)
            {
                return null;
            }
            var item = new ADRES_MALZEME(result.First());
            // The query does not select LOT_NO, so the argument is copied in. It is empty when no
            // lot filter was used.
            item.LOT_NO = LOT_NO ?? "";
            return item;
        }

        /// <summary>
        /// Asks _SERILOT for the warehouse's stock of the item in that unit and keeps the entries
        /// at ADRES_ID. The result is true only when their MIKTAR adds up to more than zero, and
        /// false when _SERILOT gives null.
        /// </summary>
        public static bool has_stock(string firma_kod, int AMBAR_ID, int ITEM_ID, int BIRIM_ID, int ADRES_ID)
        {
            var depot = _SERILOT.get_all_depot(firma_kod, AMBAR_ID, ITEM_ID, BIRIM_ID);
            return depot != null && depot.Where(x => x.ADRES_ID == ADRES_ID).Sum(x => x.MIKTAR) > 0;
        }

        /// <summary>
        /// The addresses of the warehouse that hold the item in this unit, fullest first.
        /// </summary>
        public static List<ADRES_MALZEME_MIKTAR> suggest(string firma_kod, int AMBAR_ID, int ITEM_ID, int BIRIM_ID)
        {
            // The balance here is in the line unit, without factors; the BIRIM_ID filter keeps
            // units from mixing. HAVING drops addresses whose ins and outs cancel or go below
            // zero, and the largest balance comes first. Grouping also by UZUN_ACIKLAMA and
            // ADRES_KODU lets one address appear more than once when its rows carry different
            // codes or names, as rows written with with_names false do.
            var result = dbc_sql.query($@"SELECT BOL.BARKOD, ADS.UZUN_ACIKLAMA AS ACIKLAMASI, ADS.ADRES_KODU AS KODU,
                    SUM(CASE ADS.G_C WHEN 0 THEN ADS.MIKTAR ELSE -ADS.MIKTAR END) AS MIKTAR
                FROM LANRERO_{firma_kod}_ADRES_SATIRLARI AS ADS
                INNER JOIN LANRERO_BOLUMLER AS BOL ON BOL.ID = ADS.ADRESID
                WHERE ADS.AMBAR_ID = @AMBAR_ID AND ADS.ITEM_ID = @ITEM_ID AND ADS.BIRIM_ID = @BIRIM_ID
                GROUP BY ADS.ADRESID, BOL.BARKOD, ADS.UZUN_ACIKLAMA, ADS.ADRES_KODU
                HAVING SUM(CASE ADS.G_C WHEN 0 THEN ADS.MIKTAR ELSE -ADS.MIKTAR END) > 0
                ORDER BY MIKTAR DESC",
                new Dictionary<string, object> { { "@AMBAR_ID", AMBAR_ID }, { "@ITEM_ID", ITEM_ID }, { "@BIRIM_ID", BIRIM_ID } });
            // A failed query and no stock both give an empty list, never null.
            if (result == null)
            {
                return new List<ADRES_MALZEME_MIKTAR>();
            }
            return result.Select(x => new ADRES_MALZEME_MIKTAR(x)).ToList();
        }

        /// <summary>
        /// True when the section id lies in the given warehouse, following the join chain from
        /// BOLUMLER up to ALAN. set_between_addr calls this for each address of a transfer.
        /// </summary>
        static bool in_depo(int ADRES_ID, int AMBAR_ID)
        {
            var result = dbc_sql.query($@"SELECT BOL.ID FROM LANRERO_BOLUMLER AS BOL {_ADRESLER.join_up_to_alan}
                WHERE BOL.ID = @ADRES_ID AND ALAN.AMBAR_ID = @AMBAR_ID",
                new Dictionary<string, object> { { "@ADRES_ID", ADRES_ID }, { "@AMBAR_ID", AMBAR_ID } });
            return result != null && result.Any();
        }

        /// <summary>
        /// Moves stock inside the user's warehouse: each line of FSATIRs leaves its ADRES_ID (an
        /// out row) and enters ADRES_ID2 (an in row).
        /// </summary>
        public static msg set_between_addr(string firma_kod, int KULLANICI_ID, Dictionary<string, string> parameters)
        {
            msg _msg = new msg();
            // The user's DEPO_ID is the warehouse used both for the address checks and for the
            // rows written.
            KULLANICI _KULLANICI = ctrl._KULLANICILAR.get_(KULLANICI_ID);
            int ADRES_ID2 = convert._to_int(parameters["ADRES_ID2"]);
            // Both keys must be present in parameters, or the indexer throws. FSATIRs comes as a
            // JSON array, and ADRES_ID2 is the one target for every line.
            FSATIR_CLIENT[] FSATIRs = JsonConvert.DeserializeObject<FSATIR_CLIENT[]>(parameters["FSATIRs"]);

            if (FSATIRs == null || FSATIRs.Length == 0)
            {
                _msg.str = "Items are empty!";
                return _msg;
            }
            // Every source address, plus the target, is checked. A line without ADRES_ID, or any
            // address outside the user's warehouse, rejects the whole request before anything is
            // written.
            if (FSATIRs.Select(x => x.ADRES_ID).Append(ADRES_ID2).Any(x => !x.HasValue || !in_depo(x.Value, _KULLANICI.DEPO_ID)))
            {
                _msg.str = "Invalid address";
                return _msg;
            }
            foreach (var row in FSATIRs)
            {
                // All balances are checked before the first write, so one short line stops the
                // transfer with nothing moved. The comparison is in main units: 2 boxes with
                // CARPAN1 12 and CARPAN2 1 need a QTY of at least 24 at ADRES_ID for that lot and
                // unit.
                ADRES_MALZEME _ADRES_MALZEME = quantity_MALZEME(firma_kod, row.ITEM_ID, row.ADRES_ID, row.LOT_NO, row.BIRIM_ID);
                if (_ADRES_MALZEME == null || _ADRES_MALZEME.QTY < row.MIKTAR * row.CARPAN1 * row.CARPAN2)
                {
                    _msg.str = "Requested quantity is greater than depo quantity!";
                    return _msg;
                }
            }
            // Each line writes an out row at its source (G_C true) and an in row at ADRES_ID2 (G_C
            // false). Both rows carry the transfer types, the same lot and expiry, FSATIR_ID 0,
            // and the address code and name.
            foreach (var row in FSATIRs)
            {
                bool ikazi;
                set(firma_kod, KULLANICI_ID, row.ADRES_ID, row.MIKTAR, row.ITEM_ID, row.BIRIM_ID, _KULLANICI.DEPO_ID, (int)entity.enum_rows_type.transfer_depo_send, 0, null, row.LOT_NO, row.SKT, null, true, out ikazi, true);
                set(firma_kod, KULLANICI_ID, ADRES_ID2, row.MIKTAR, row.ITEM_ID, row.BIRIM_ID, _KULLANICI.DEPO_ID, (int)entity.enum_rows_type.transfer_depo_receive, 0, null, row.LOT_NO, row.SKT, null, false, out ikazi, true);
            }
            _msg.success = true;
            _msg.str = "Items were successfully submitted.";
            return _msg;
        }

        /// <summary>
        /// Writes one movement at an address, with the address code and name and the unit's
        /// factors looked up. lot_created is always false: the caller records the lot itself.
        /// </summary>
        public static bool set(string firma_kod, int KULLANICI_ID, int? ADRES_ID, double MIKTAR, int ITEM_ID, int BIRIM_ID, int AMBAR_ID, int TURU, int FSATIR_ID, int? SIPARIS_SATIR_ID, string LOT_NO, string SKT, int? ID_3, bool G_C, out bool lot_created, bool with_names)
        {
            lot_created = false;
            if (!ADRES_ID.HasValue)
            {
                return false;
            }
            // The factors come from the unit record, not from the caller, and default to 1 when
            // the unit is not found. They are what quantity_MALZEME multiplies MIKTAR by.
            MALZEME_BIRIMI c = _MALZEME_BIRIMI.get_(firma_kod, BIRIM_ID);
            // With with_names false, ADRES_KODU and UZUN_ACIKLAMA are written empty and the two
            // address lookups are skipped. TARIH is the current time as text in entity.dt_format,
            // and each row gets a fresh GUID. DEPOCU_KODU, BARKOD and ID_2 get fixed empty or zero
            // values.
            return insert(firma_kod, new Dictionary<string, object> {
                { "@ADRESID", ADRES_ID.Value },
                { "@ADRES_KODU", with_names ? _ADRESLER.get_code_all(ADRES_ID.Value) : "" },
                { "@UZUN_ACIKLAMA", with_names ? _ADRESLER.get_name_all(ADRES_ID.Value) : "" },
                { "@AMBAR_ID", AMBAR_ID },
                { "@ITEM_ID", ITEM_ID },
                { "@BIRIM_ID", BIRIM_ID },
                { "@LOT_NO", LOT_NO ?? "" },
                { "@SKT", db_date(SKT) },
                { "@MIKTAR", MIKTAR },
                { "@G_C", G_C },
                { "@CARPAN1", c != null ? c.CARPAN1 : 1 },
                { "@CARPAN2", c != null ? c.CARPAN2 : 1 },
                { "@TURU", TURU },
                { "@FSATIR_ID", FSATIR_ID },
                { "@SIPARIS_SATIR_ID", (object)SIPARIS_SATIR_ID ?? DBNull.Value },
                { "@KULLANICI_ID", KULLANICI_ID },
                { "@TARIH", DateTime.Now.ToString(entity.dt_format) },
                { "@DEPOCU_KODU", "" },
                { "@BARKOD", "" },
                { "@ID_2", 0 },
                { "@ID_3", (object)ID_3 ?? DBNull.Value },
                { "@GUI_ID", Guid.NewGuid().ToString() } });
        }

        /// <summary>
        /// Writes one movement at an address with every value given; BASLIK_TUR_IN is the
        /// direction (0 in, 1 out), BASLIK_TUR_OUT the movement type. The warehouse is the one the
        /// address belongs to.
        /// </summary>
        public static bool set(string firma_kod, int ADRES_ID, string ADRES_KODU, string ADRES_ISMI, double MIKTAR, int ITEM_ID, int BIRIM_ID, int BASLIK_TUR_IN, int BASLIK_TUR_OUT, double CARPAN1, double CARPAN2, int KULLANICI_ID, string TARIH, int FSATIR_ID, string USER_DEPOCU_KODU, string BARCODE, string LOT_NO, string SKT, int ID_2, string ID_3, string GUI_ID)
        {
            // The warehouse is found by walking up from the section through KAT, KAPI and CADDE to
            // ALAN. A null at any level makes the next property read throw, and nothing here
            // catches it.
            BOLUM bolum = _ADRESLER.bolum_get_(ADRES_ID);
            KAT kat = _ADRESLER.kat_get_(bolum.KAT_ID);
            KAPI kapi = _ADRESLER.kapi_get_(kat.KAPI_ID);
            CADDE cadde = _ADRESLER.cadde_get_(kapi.CADDE_ID);
            ALAN alan = _ADRESLER.alan_get_(cadde.ALAN_ID);
            // Here the caller supplies codes, names, factors, time and GUID, and SIPARIS_SATIR_ID
            // is always NULL. Any non-zero BASLIK_TUR_IN stores G_C true. An ID_3 that does not
            // parse as a number is stored as NULL.
            return insert(firma_kod, new Dictionary<string, object> {
                { "@ADRESID", ADRES_ID },
                { "@ADRES_KODU", ADRES_KODU },
                { "@UZUN_ACIKLAMA", ADRES_ISMI },
                { "@AMBAR_ID", alan.AMBAR_ID },
                { "@ITEM_ID", ITEM_ID },
                { "@BIRIM_ID", BIRIM_ID },
                { "@LOT_NO", LOT_NO ?? "" },
                { "@SKT", db_date(SKT) },
                { "@MIKTAR", MIKTAR },
                { "@G_C", BASLIK_TUR_IN != 0 },
                { "@CARPAN1", CARPAN1 },
                { "@CARPAN2", CARPAN2 },
                { "@TURU", BASLIK_TUR_OUT },
                { "@FSATIR_ID", FSATIR_ID },
                { "@SIPARIS_SATIR_ID", DBNull.Value },
                { "@KULLANICI_ID", KULLANICI_ID },
                { "@TARIH", TARIH },
                { "@DEPOCU_KODU", USER_DEPOCU_KODU ?? "" },
                { "@BARKOD", BARCODE ?? "" },
                { "@ID_2", ID_2 },
                { "@ID_3", convert._to_int_(ID_3) is int id_3 ? id_3 : DBNull.Value },
                { "@GUI_ID", GUI_ID } });
        }

        private static bool insert(string firma_kod, Dictionary<string, object> parameters)
        {
            var result = dbc_sql.query($@"INSERT INTO LANRERO_{firma_kod}_ADRES_SATIRLARI
                    ({string.Join(", ", parameters.Keys.Select(x => x.Substring(1)))})
                    VALUES ({string.Join(", ", parameters.Keys)});
                    SELECT SCOPE_IDENTITY();", parameters);
            // Any non-null result counts as success. The new id returned by SCOPE_IDENTITY() is
            // not read.
            return result != null;
        }

        /// <summary>
        /// Expiry text becomes a string in entity.dt_format for the query, or DBNull when it is
        /// empty or does not parse.
        /// </summary>
        private static object db_date(string dt)
        {
            DateTime? _dt = convert._to_datetime_(dt);
            return String.IsNullOrEmpty(dt) || !_dt.HasValue ? DBNull.Value : _dt.Value.ToString(entity.dt_format);
        }
    }
}
