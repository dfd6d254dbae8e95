/*
 * Reads and writes lot and serial-number records for one company, whose code is pasted into every
 * table and view name: LANRERO_{code}_SERILOT holds the lot movements,
 * LANRERO_{code}_SERILOT_SAYIMI holds the counted lots and LotListesi{code} serves as the summed
 * stock source. Every query is built as SQL text. The company code first passes check_firma_kod,
 * text values go through sql_str and numbers are formatted in directly; only the expiry date (SKT)
 * travels as the @SKT parameter. Most lookups match the lot number both as given and with its
 * leading zeros removed. Several readers take the warehouse lot total from get_amount and then
 * replace it with the address quantity from _ADRES_SATIRLARI.quantity_MALZEME. The writers either
 * add to the MIKTAR of a matching row or insert a new row and return its identity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORROLOR.model;
using DORROLOR.db;
using MyLibrary;
using System.Data.SqlClient;
using DORROLOR.business;

namespace DORROLOR.data
{
    /// <summary>
    /// Has no fields, so calls share no state. Each method runs its own dbc_sql.query calls and
    /// builds model objects from the returned column-name dictionaries.
    /// </summary>
    public class _SERILOT
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// O'NEIL becomes O''NEIL. Null comes back as null, and both string.Format and + render
        /// null as empty text, so a null lot number ends up as '' in the query.
        /// </summary>
        private static string sql_str(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The company code is pasted into table and view names, not into literals, so only
        /// letters, digits and the characters _ @ # $ are let through. Any other character throws
        /// ArgumentException before a query is built. A null code skips the check.
        /// </summary>
        private static void check_firma_kod(string firma_kod)
        {
            if (firma_kod != null && !firma_kod.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$'))
            {
                throw new ArgumentException("Invalid company code.", nameof(firma_kod));
            }
        }

        /// <summary>
        /// Returns every count row for the lot. With an address, the count rows are joined to their
        /// count lines in DEPOSAYIMS. Because the WHERE clause tests DSS.ADRES_ID, only rows whose
        /// count line exists and carries that address are kept, even though the join is written as
        /// an outer join.
        /// </summary>
        public static List<SERILOT_SAYIMI> get_sayim(string firma_kod, string LOT_NO, int? ADRES_ID)
        {
            check_firma_kod(firma_kod);
            List<Dictionary<string, object>> result;
            if (ADRES_ID == null)
            {
                result = dbc_sql.query(@"SELECT * FROM LANRERO_" + firma_kod + @"_SERILOT_SAYIMI
                        WHERE LOT_NO = '" + sql_str(LOT_NO) + @"'");
            }
            else
            {
                result = dbc_sql.query(string.Format(@"SELECT * FROM LANRERO_{0}_SERILOT_SAYIMI AS SS
                        LEFT OUTER JOIN LANRERO_{1}_DEPOSAYIMS AS DSS ON SS.SAYIM_SATIR_ID = DSS.ID
                        WHERE SS.LOT_NO = '{2}' AND DSS.ADRES_ID = {3}", firma_kod, firma_kod, sql_str(LOT_NO), ADRES_ID));
            }
            // A null query result becomes an empty list, so callers such as get_or_default can
            // call Any() on the result directly.
            if (result == null) { return new List<SERILOT_SAYIMI>(); }
            return result.Select(x => new SERILOT_SAYIMI(x)).ToList();
        }

        /// <summary>
        /// Lists the lot movement rows attached to one document line (SATIR_ID), without looking at
        /// the lot number.
        /// </summary>
        public static List<SERILOT> get(string firma_kod, int row_id)
        {
            check_firma_kod(firma_kod);
            List<Dictionary<string, object>> result = dbc_sql.query(string.Format(@"SELECT * FROM LANRERO_{0}_SERILOT WHERE SATIR_ID = {1}", firma_kod, row_id));
            return result.Select(x => new SERILOT(x)).ToList();
        }
        /// <summary>
        /// Looks the lot up in the movement table first and turns to the count table only when that
        /// table has no row. Count rows found this way are still mapped into SERILOT objects.
        /// ADRES_ID takes no part in either query.
        /// </summary>
        public static List<SERILOT> get(string firma_kod, string LOT_NO, int? ADRES_ID)
        {
            check_firma_kod(firma_kod);
            List<Dictionary<string, object>> result = dbc_sql.query(@"SELECT * FROM LANRERO_" + firma_kod + @"_SERILOT
                    WHERE LOT_NO = '" + sql_str(LOT_NO) + @"'");
            // The count table is queried only when the first query returned nothing, so a lot that
            // has movements never yields count rows.
            if (!result.Any())
            {
                result = dbc_sql.query(@"SELECT * FROM LANRERO_" + firma_kod + @"_SERILOT_SAYIMI
                    WHERE LOT_NO = '" + sql_str(LOT_NO) + @"'");
            }
            if (result == null) { return new List<SERILOT>(); }
            return result.Select(x => new SERILOT(x)).ToList();
        }

        /// <summary>
        /// Finds the first count row whose lot equals LOT_NO or its zero-trimmed form, then
        /// replaces the stored MIKTAR with a live quantity. It returns null when no count row
        /// matches, before any quantity query runs.
        /// </summary>
        public static SERILOT_SAYIMI get__sayim(string firma_kod, string LOT_NO, int ITEM_ID, int? ADRES_ID, int AMBAR_ID)
        {
            check_firma_kod(firma_kod);
            // Removes leading zeros only, so "000123" also matches a stored "123". The untrimmed
            // value is what get_amount and quantity_MALZEME receive later.
            string LOT_NO_ = LOT_NO.TrimStart('0');
            Dictionary<string, object> result = dbc_sql.query(@"SELECT * FROM LANRERO_" + firma_kod + @"_SERILOT_SAYIMI
                                    WHERE LOT_NO = '" + sql_str(LOT_NO) + @"' OR LOT_NO = '" + sql_str(LOT_NO_) + @"'").FirstOrDefault();
            if (result == null) { return null; };
            SERILOT_SAYIMI sl = new SERILOT_SAYIMI(result);
            // Order matters here. The warehouse lot total from get_amount, which is -1 when no row
            // comes back, is set first. It is overwritten only when an address record exists, so
            // an address quantity always wins.
            sl.MIKTAR = get_amount(firma_kod, LOT_NO, ITEM_ID, AMBAR_ID);
            ADRES_MALZEME adr_malzeme = _ADRES_SATIRLARI.quantity_MALZEME(firma_kod, ITEM_ID, ADRES_ID, LOT_NO);
            if (adr_malzeme != null)
            {
                sl.MIKTAR = adr_malzeme.QTY;
            }
            return sl;
        }

        /// <summary>
        /// Follows the same steps as get__sayim but fills a lot_counting, whose amount field takes
        /// the place of MIKTAR.
        /// </summary>
        public static lot_counting get__sayim_v2(string firma_kod, string LOT_NO, int ITEM_ID, int? ADRES_ID, int AMBAR_ID)
        {
            check_firma_kod(firma_kod);
            string LOT_NO_ = LOT_NO.TrimStart('0');
            Dictionary<string, object> result = dbc_sql.query(@"SELECT * FROM LANRERO_" + firma_kod + @"_SERILOT_SAYIMI
                                    WHERE LOT_NO = '" + sql_str(LOT_NO) + @"' OR LOT_NO = '" + sql_str(LOT_NO_) + @"'").FirstOrDefault();
            if (result == null) { return null; };
            lot_counting sl = new lot_counting(result);
            sl.amount = get_amount(firma_kod, LOT_NO, ITEM_ID, AMBAR_ID);
            ADRES_MALZEME adr_malzeme = _ADRES_SATIRLARI.quantity_MALZEME(firma_kod, ITEM_ID, ADRES_ID, LOT_NO);
            if (adr_malzeme != null)
            {
                sl.amount = adr_malzeme.QTY;
            }
            return sl;
        }

        /// <summary>
        /// Fetches one lot row (TOP 1) for the item in the warehouse, joined to the material and to
        /// its unit code and CARPAN1/CARPAN2. It then settles the quantity. A null or empty lot
        /// number returns null before any query.
        /// </summary>
        public static SERILOT_VIEW get_(string firma_kod, int AMBAR_ID, string LOT_NO, int ITEM_ID, int? BIRIM_ID, int? ADRES_ID)
        {
            check_firma_kod(firma_kod);
            if (string.IsNullOrEmpty(LOT_NO)) { return null; }
            // With no unit, nothing is appended and any unit matches. Otherwise " AND BIRIM_ID =
            // n" is placed at {7}, after the rest of the WHERE clause.
            string BIRIM_ID_s = "";
            if (BIRIM_ID != null)
            {
                BIRIM_ID_s = string.Format(" AND BIRIM_ID = {0}", BIRIM_ID);
            }
            string LOT_NO_ = LOT_NO.TrimStart('0');
            string x = string.Format(@"SELECT TOP (1) SL.*, MAL.*, MB.KODU AS BIRIM, MB.CARPAN1, MB.CARPAN2
                                    FROM LANRERO_{0}_SERILOT AS SL
                                    LEFT OUTER JOIN LANRERO_{1}_MALZEME AS MAL ON MAL.ID = SL.ITEM_ID
                                    LEFT OUTER JOIN LANRERO_{2}_MALZEME_BIRIMI AS MB ON MB.ID = SL.BIRIM_ID
                                    WHERE (SL.LOT_NO = '{3}' OR SL.LOT_NO = '{4}') AND SL.ITEM_ID = '{5}' AND AMBAR_ID = {6}
                                    {7}", firma_kod, firma_kod, firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), ITEM_ID, AMBAR_ID, BIRIM_ID_s);
            Dictionary<string, object> result = dbc_sql.query(x).FirstOrDefault();
            if (result == null)
            {
                return null;
            }
            SERILOT_VIEW sl = new SERILOT_VIEW(result);
            sl.MIKTAR = get_amount(firma_kod, LOT_NO, ITEM_ID, AMBAR_ID);
            ADRES_MALZEME adr_malzeme = _ADRES_SATIRLARI.quantity_MALZEME(firma_kod, ITEM_ID, ADRES_ID, LOT_NO, BIRIM_ID);
            // The quantity is chosen in three cases. An address is given but no address record is
            // found: 0, meaning nothing sits at that address. An address record is found: its QTY.
            // No address and no record: the get_amount total is kept. For example, ADRES_ID 5 with
            // no record gives 0, while a record with QTY 12 gives 12.
            if (ADRES_ID != null && adr_malzeme == null)
            {
                sl.MIKTAR = 0;
            }
            else if (adr_malzeme != null)
            {
                sl.MIKTAR = adr_malzeme.QTY;
            }
            return sl;
        }
        /// <summary>
        /// Uses the same query and quantity rule as get_, but returns a lot_view and writes into
        /// amount. An empty lot number is not screened out first.
        /// </summary>
        public static lot_view get_v2(string firma_kod, int AMBAR_ID, string LOT_NO, int ITEM_ID, int? BIRIM_ID, int? ADRES_ID)
        {
            check_firma_kod(firma_kod);
            string BIRIM_ID_s = "";
            if (BIRIM_ID != null)
            {
                BIRIM_ID_s = string.Format(" AND BIRIM_ID = {0}", BIRIM_ID);
            }
            string LOT_NO_ = LOT_NO.TrimStart('0');
            string x = string.Format(@"SELECT TOP (1) SL.*, MAL.*, MB.KODU AS BIRIM, MB.CARPAN1, MB.CARPAN2
                                    FROM LANRERO_{0}_SERILOT AS SL
                                    LEFT OUTER JOIN LANRERO_{1}_MALZEME AS MAL ON MAL.ID = SL.ITEM_ID
                                    LEFT OUTER JOIN LANRERO_{2}_MALZEME_BIRIMI AS MB ON MB.ID = SL.BIRIM_ID
                                    WHERE (SL.LOT_NO = '{3}' OR SL.LOT_NO = '{4}') AND SL.ITEM_ID = '{5}' AND AMBAR_ID = {6}
                                    {7}", firma_kod, firma_kod, firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), ITEM_ID, AMBAR_ID, BIRIM_ID_s);
            Dictionary<string, object> result = dbc_sql.query(x).FirstOrDefault();
            if (result == null)
            {
                return null;
            }
            lot_view sl = new lot_view(result);
            sl.amount = get_amount(firma_kod, LOT_NO, ITEM_ID, AMBAR_ID);
            ADRES_MALZEME adr_malzeme = _ADRES_SATIRLARI.quantity_MALZEME(firma_kod, ITEM_ID, ADRES_ID, LOT_NO, BIRIM_ID);
            if (ADRES_ID != null && adr_malzeme == null)
            {
                sl.amount = 0;
            }
            else if (adr_malzeme != null)
            {
                sl.amount = adr_malzeme.QTY;
            }
            return sl;
        }

        /// <summary>
        /// Sums the base quantity ([ANA MİKTAR]) from LotListesi per item, base unit, lot and
        /// expiry date within the warehouse. It maps the first group into a SERILOT_VIEW and
        /// returns null when there is none. CARPAN1 and CARPAN2 are fixed at 1 because the sum is
        /// already in the base unit.
        /// </summary>
        public static SERILOT_VIEW get__view_ayirma(string firma_kod, int ITEM_ID, int AMBAR_ID, string LOT_NO, bool fast)
        {
            check_firma_kod(firma_kod);
            string LOT_NO_ = LOT_NO.TrimStart('0');
            // An ITEM_ID of 0 drops the item filter, so any item carrying this lot in the
            // warehouse matches. The query has no ORDER BY, so when several items match, the
            // database decides which group comes first.
            string item_sql = string.Format(" AND ITEM_ID = {0}", ITEM_ID);
            if (ITEM_ID == 0) { item_sql = ""; };
            string sql = string.Format(@"SELECT SUM([ANA MİKTAR]) AS MIKTAR, KATEGORİ AS KATEGORI, ACIKLAMASI, KODU, [URUN ANA BİRİM ID] AS BIRIM_ID,
                                    'true' AS SERI_LOT, [ANA BİRİM] AS BIRIM, ITEM_ID, LOT_NO, AMBAR_ID, 1 AS CARPAN1, 1 AS CARPAN2, SKT
                                FROM LotListesi{0}
                                WHERE (LOT_NO = '{1}' OR LOT_NO = '{2}') AND AMBAR_ID = {3}{4}
                                GROUP BY [ANA BİRİM], ITEM_ID, AMBAR_ID, LOT_NO, KATEGORİ, ACIKLAMASI, KODU, [URUN ANA BİRİM ID], SKT", firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), AMBAR_ID, item_sql);
            Dictionary<string, object> d = dbc_sql.query(sql).FirstOrDefault();
            if (d == null)
            {
                return null;
            }
            return new SERILOT_VIEW(d);
        }

        /// <summary>
        /// Sums the lot quantity into MIKTAR_LOT like get__view_ayirma, but leaves out SKT. It then
        /// adds the item's whole warehouse stock and, when an address is given, its stock at that
        /// address before building the product_dto_comp. ITEM_ID is also aliased as ID so the item
        /// id fills the ID field.
        /// </summary>
        public static product_dto_comp get__view_ayirma_v2(string firma_kod, int ITEM_ID, int AMBAR_ID, int? ADRES_ID, string LOT_NO, bool fast)
        {
            check_firma_kod(firma_kod);
            string LOT_NO_ = LOT_NO.TrimStart('0');
            string item_sql = string.Format(" AND ITEM_ID = {0}", ITEM_ID);
            if (ITEM_ID == 0) { item_sql = ""; };
            string sql = string.Format(@"SELECT SUM([ANA MİKTAR]) AS MIKTAR_LOT, KATEGORİ AS KATEGORI, ACIKLAMASI, KODU, [URUN ANA BİRİM ID] AS BIRIM_ID,
                                    'true' AS SERI_LOT, [ANA BİRİM] AS BIRIM, ITEM_ID AS ID, ITEM_ID, LOT_NO, AMBAR_ID, 1 AS CARPAN1, 1 AS CARPAN2
                                FROM LotListesi{0}
                                WHERE (LOT_NO = '{1}' OR LOT_NO = '{2}') AND AMBAR_ID = {3}{4}
                                GROUP BY [ANA BİRİM], ITEM_ID, AMBAR_ID, LOT_NO, KATEGORİ, ACIKLAMASI, KODU, [URUN ANA BİRİM ID]", firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), AMBAR_ID, item_sql);
            Dictionary<string, object> d = dbc_sql.query(sql).FirstOrDefault();
            if (d == null)
            {
                return null;
            }
            // The two quantities are stored as text in the row dictionary under keys that the
            // query does not produce, so Add does not collide. The item id comes from the returned
            // row, so it also works when ITEM_ID was passed as 0. A null address to get_QTY asks
            // for the whole warehouse.
            d.Add("MIKTAR_DEPO", convert._to_string(_MALZEME.get_QTY(firma_kod, convert._to_int(d["ITEM_ID"]), AMBAR_ID, null)));
            if (ADRES_ID.HasValue)
            {
                d.Add("MIKTAR_ADRES", convert._to_string(_MALZEME.get_QTY(firma_kod, convert._to_int(d["ITEM_ID"]), AMBAR_ID, ADRES_ID)));
            }

            return new product_dto_comp(d);
        }

        /// <summary>
        /// Builds the same grouped lot sum. The expiry date is selected and grouped only when the
        /// party expiry setting is 1, and ORDER BY MIKTAR DESC makes the largest group the one
        /// returned.
        /// </summary>
        public static SERILOT_VIEW get__view_fast(string firma_kod, int ITEM_ID, int AMBAR_ID, string LOT_NO)
        {
            check_firma_kod(firma_kod);
            string LOT_NO_ = LOT_NO.TrimStart('0');
            // skt_sql fills both {0} (the select list) and {6} (the GROUP BY), so the two always
            // agree and the query stays valid whichever way the setting goes.
            bool check_party_exp_date = _GENEL_PARAMETERLER.get_check_party_exp_date() == 1;
            string skt_sql = check_party_exp_date ? ", SKT" : "";
            string item_sql = string.Format(" AND ITEM_ID = {0}", ITEM_ID);
            if (ITEM_ID == 0) { item_sql = ""; };
            string sql = string.Format(@"SELECT SUM([ANA MİKTAR]) AS MIKTAR, KATEGORİ AS KATEGORI, ACIKLAMASI, KODU, [URUN ANA BİRİM ID] AS BIRIM_ID,
                                    'true' AS SERI_LOT, [ANA BİRİM] AS BIRIM, ITEM_ID, LOT_NO, AMBAR_ID, 1 AS CARPAN1, 1 AS CARPAN2{0} 
                                FROM LotListesi{1}
                                WHERE (LOT_NO = '{2}' OR LOT_NO = '{3}') AND AMBAR_ID = {4}{5}
                                GROUP BY [ANA BİRİM], ITEM_ID, AMBAR_ID, LOT_NO, KATEGORİ, ACIKLAMASI, KODU, [URUN ANA BİRİM ID]{6}
                                ORDER BY MIKTAR DESC", skt_sql, firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), AMBAR_ID, item_sql, skt_sql);
            Dictionary<string, object> d = dbc_sql.query(sql).FirstOrDefault();
            if (d == null)
            {
                return null;
            }
            return new SERILOT_VIEW(d);
        }

        /// <summary>
        /// Same query as get__view_fast, with the first row mapped into a lot_view.
        /// </summary>
        public static lot_view get__view_fast_v2(string firma_kod, int ITEM_ID, int AMBAR_ID, string LOT_NO)
        {
            check_firma_kod(firma_kod);
            string LOT_NO_ = LOT_NO.TrimStart('0');
            bool check_party_exp_date = _GENEL_PARAMETERLER.get_check_party_exp_date() == 1;
            string skt_sql = check_party_exp_date ? ", SKT" : "";
            string item_sql = string.Format(" AND ITEM_ID = {0}", ITEM_ID);
            if (ITEM_ID == 0) { item_sql = ""; };
            string sql = string.Format(@"SELECT SUM([ANA MİKTAR]) AS MIKTAR, KATEGORİ AS KATEGORI, ACIKLAMASI, KODU, [URUN ANA BİRİM ID] AS BIRIM_ID,
                                    'true' AS SERI_LOT, [ANA BİRİM] AS BIRIM, ITEM_ID, LOT_NO, AMBAR_ID, 1 AS CARPAN1, 1 AS CARPAN2{0} 
                                FROM LotListesi{1}
                                WHERE (LOT_NO = '{2}' OR LOT_NO = '{3}') AND AMBAR_ID = {4}{5}
                                GROUP BY [ANA BİRİM], ITEM_ID, AMBAR_ID, LOT_NO, KATEGORİ, ACIKLAMASI, KODU, [URUN ANA BİRİM ID]{6}
                                ORDER BY MIKTAR DESC", skt_sql, firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), AMBAR_ID, item_sql, skt_sql);
            Dictionary<string, object> d = dbc_sql.query(sql).FirstOrDefault();
            if (d == null)
            {
                return null;
            }
            return new lot_view(d);
        }

        /// <summary>
        /// Lists the lot across every warehouse and item, grouped like get__view_fast. Groups whose
        /// summed MIKTAR is zero or negative are dropped after mapping. A null query result gives
        /// null, not an empty list.
        /// </summary>
        public static List<SERILOT_VIEW> get_all(string firma_kod, string LOT_NO)
        {
            check_firma_kod(firma_kod);
            bool check_party_exp_date = _GENEL_PARAMETERLER.get_check_party_exp_date() == 1;
            string skt_sql = check_party_exp_date ? ", SKT" : "";
            string LOT_NO_ = LOT_NO.TrimStart('0');
            string query = @"SELECT SUM([ANA MİKTAR]) AS MIKTAR, KATEGORİ AS KATEGORI, ACIKLAMASI, KODU,
                                    [URUN ANA BİRİM ID] AS BIRIM_ID, 'true' AS SERI_LOT, 
                                    [ANA BİRİM] AS BIRIM, ITEM_ID, LOT_NO, AMBAR_ID, 1 AS CARPAN1, 1 AS CARPAN2" + skt_sql + @" 
                                FROM LotListesi" + firma_kod + @"
                                WHERE (LOT_NO = '" + sql_str(LOT_NO) + "' OR LOT_NO = '" + sql_str(LOT_NO_) + @"')
                                GROUP BY [ANA BİRİM], ITEM_ID, AMBAR_ID, LOT_NO, KATEGORİ, ACIKLAMASI, KODU, [URUN ANA BİRİM ID]" + skt_sql + @"
                                ORDER BY MIKTAR DESC";
            List<Dictionary<string, object>> result = dbc_sql.query(query);

            if (result != null)
            {
                // The filter runs on the mapped objects, not in SQL. For example, a group that
                // nets to 0 after an issue is left out of the list.
                return result.Select(x => new SERILOT_VIEW(x)).Where(x => x.MIKTAR > 0).ToList();
            }
            return null;
        }

        /// <summary>
        /// Same as get_all, except it maps into lot_view and filters on amount.
        /// </summary>
        public static List<lot_view> get_all_v2(string firma_kod, string LOT_NO)
        {
            check_firma_kod(firma_kod);
            bool check_party_exp_date = _GENEL_PARAMETERLER.get_check_party_exp_date() == 1;
            string skt_sql = check_party_exp_date ? ", SKT" : "";
            string LOT_NO_ = LOT_NO.TrimStart('0');
            string query = @"SELECT SUM([ANA MİKTAR]) AS MIKTAR, KATEGORİ AS KATEGORI, ACIKLAMASI, KODU,
                                    [URUN ANA BİRİM ID] AS BIRIM_ID, 'true' AS SERI_LOT, 
                                    [ANA BİRİM] AS BIRIM, ITEM_ID, LOT_NO, AMBAR_ID, 1 AS CARPAN1, 1 AS CARPAN2" + skt_sql + @" 
                                FROM LotListesi" + firma_kod + @"
                                WHERE (LOT_NO = '" + sql_str(LOT_NO) + "' OR LOT_NO = '" + sql_str(LOT_NO_) + @"')
                                GROUP BY [ANA BİRİM], ITEM_ID, AMBAR_ID, LOT_NO, KATEGORİ, ACIKLAMASI, KODU, [URUN ANA BİRİM ID]" + skt_sql + @"
                                ORDER BY MIKTAR DESC";
            List<Dictionary<string, object>> result = dbc_sql.query(query);

            if (result != null)
            {
                return result.Select(x => new lot_view(x)).Where(x => x.amount > 0).ToList();
            }
            return null;
        }

        /// <summary>
        /// Works out net stock per storage address from the address lines. A line with G_C 0 counts
        /// as incoming and adds its MIKTAR, and any other G_C value subtracts it. For example, a
        /// receipt of 10 and an issue of 3 at one address give 7. Only lines with an address and
        /// the exact lot number (no zero trimming) are summed, at most 20 groups come back, and
        /// zero or negative groups are not filtered.
        /// </summary>
        public static List<SERILOT_VIEW> get_all_depot(string firma_kod, string LOT_NO, int AMBAR_ID, int ITEM_ID, int BIRIM_ID)
        {
            check_firma_kod(firma_kod);
            string LOT_NO_ = LOT_NO.TrimStart('0');

            string query = string.Format(@"SELECT DISTINCT TOP 20 SUM(CASE G_C WHEN 0 THEN MIKTAR ELSE - 1 * MIKTAR END) AS MIKTAR, ADS.LOT_NO, 'true' AS SERI_LOT, MAL.ACIKLAMASI, MAL.KODU, MB.KODU AS BIRIM,
                            ADS.AMBAR_ID, ADS.ADRESID AS ADRES_ID, ADS.ITEM_ID, ADS.BIRIM_ID, 1 AS CARPAN1, 1 AS CARPAN2, ADS.UZUN_ACIKLAMA AS ADRES
                        FROM LANRERO_{0}_ADRES_SATIRLARI AS ADS
                        LEFT OUTER JOIN LANRERO_{1}_MALZEME AS MAL ON MAL.ID = ADS.ITEM_ID
                        LEFT OUTER JOIN LANRERO_{2}_MALZEME_BIRIMI AS MB ON MB.ID = ADS.BIRIM_ID
                        WHERE (ADS.LOT_NO = '{3}') AND  ADS.ADRESID is NOT NULL AND ADS.AMBAR_ID = {4} AND ADS.ITEM_ID = {5} AND ADS.BIRIM_ID = {6}
                        GROUP BY ADS.AMBAR_ID, ADS.ADRESID, ADS.ITEM_ID, ADS.BIRIM_ID, ADS.LOT_NO, MAL.ACIKLAMASI, MAL.KODU, MB.KODU, ADS.UZUN_ACIKLAMA;", firma_kod, firma_kod, firma_kod, sql_str(LOT_NO), AMBAR_ID, ITEM_ID, BIRIM_ID);

            List<Dictionary<string, object>> result = dbc_sql.query(query);

            if (result != null)
            {
                return result.Select(x => new SERILOT_VIEW(x)).ToList();
            }
            return null;
        }

        /// <summary>
        /// Same address-level query as get_all_depot, mapped into lot_view.
        /// </summary>
        public static List<lot_view> get_all_depot_v2(string firma_kod, string LOT_NO, int AMBAR_ID, int ITEM_ID, int BIRIM_ID)
        {
            check_firma_kod(firma_kod);
            string LOT_NO_ = LOT_NO.TrimStart('0');

            string query = string.Format(@"SELECT DISTINCT TOP 20 SUM(CASE G_C WHEN 0 THEN MIKTAR ELSE - 1 * MIKTAR END) AS MIKTAR, ADS.LOT_NO, 'true' AS SERI_LOT, MAL.ACIKLAMASI, MAL.KODU, MB.KODU AS BIRIM,
                            ADS.AMBAR_ID, ADS.ADRESID AS ADRES_ID, ADS.ITEM_ID, ADS.BIRIM_ID, 1 AS CARPAN1, 1 AS CARPAN2, ADS.UZUN_ACIKLAMA AS ADRES
                        FROM LANRERO_{0}_ADRES_SATIRLARI AS ADS
                        LEFT OUTER JOIN LANRERO_{1}_MALZEME AS MAL ON MAL.ID = ADS.ITEM_ID
                        LEFT OUTER JOIN LANRERO_{2}_MALZEME_BIRIMI AS MB ON MB.ID = ADS.BIRIM_ID
                        WHERE (ADS.LOT_NO = '{3}') AND  ADS.ADRESID is NOT NULL AND ADS.AMBAR_ID = {4} AND ADS.ITEM_ID = {5} AND ADS.BIRIM_ID = {6}
                        GROUP BY ADS.AMBAR_ID, ADS.ADRESID, ADS.ITEM_ID, ADS.BIRIM_ID, ADS.LOT_NO, MAL.ACIKLAMASI, MAL.KODU, MB.KODU, ADS.UZUN_ACIKLAMA;", firma_kod, firma_kod, firma_kod, sql_str(LOT_NO), AMBAR_ID, ITEM_ID, BIRIM_ID);

            List<Dictionary<string, object>> result = dbc_sql.query(query);

            if (result != null)
            {
                return result.Select(x => new lot_view(x)).ToList();
            }
            return null;
        }

        /// <summary>
        /// Same signed per-address sum as the other get_all_depot, but without a lot filter, so
        /// each lot of the item and unit gets its own group per address.
        /// </summary>
        public static List<SERILOT_VIEW> get_all_depot(string firma_kod, int AMBAR_ID, int ITEM_ID, int BIRIM_ID)
        {
            check_firma_kod(firma_kod);
            string query = string.Format(@"SELECT DISTINCT TOP 20 SUM(CASE G_C WHEN 0 THEN MIKTAR ELSE - 1 * MIKTAR END) AS MIKTAR, ADS.LOT_NO, 'true' AS SERI_LOT, MAL.ACIKLAMASI, MAL.KODU, MB.KODU AS BIRIM,
                            ADS.AMBAR_ID, ADS.ADRESID AS ADRES_ID, ADS.ITEM_ID, ADS.BIRIM_ID, 1 AS CARPAN1, 1 AS CARPAN2, ADS.UZUN_ACIKLAMA AS ADRES
                        FROM LANRERO_{0}_ADRES_SATIRLARI AS ADS
                        LEFT OUTER JOIN LANRERO_{1}_MALZEME AS MAL ON MAL.ID = ADS.ITEM_ID
                        LEFT OUTER JOIN LANRERO_{2}_MALZEME_BIRIMI AS MB ON MB.ID = ADS.BIRIM_ID
                        WHERE ADS.ADRESID is NOT NULL AND ADS.AMBAR_ID = {3} AND ADS.ITEM_ID = {4} AND ADS.BIRIM_ID = {5}
                        GROUP BY ADS.AMBAR_ID, ADS.ADRESID, ADS.ITEM_ID, ADS.BIRIM_ID, ADS.LOT_NO, MAL.ACIKLAMASI, MAL.KODU, MB.KODU, ADS.UZUN_ACIKLAMA;", firma_kod, firma_kod, firma_kod, AMBAR_ID, ITEM_ID, BIRIM_ID);

            List<Dictionary<string, object>> result = dbc_sql.query(query);

            if (result != null)
            {
                return result.Select(x => new SERILOT_VIEW(x)).ToList();
            }
            return null;
        }

        /// <summary>
        /// Returns the lot quantity for the item in the warehouse. It first sums MİKTAR over rows
        /// whose line unit ([SATIR BİRİM ID]) is BIRIM_ID. If that gives nothing usable, it sums
        /// [ANA MİKTAR] over rows whose base unit is BIRIM_ID. It returns -1 only when no row comes
        /// back at all.
        /// </summary>
        public static double get_amount(string firma_kod, string LOT_NO, int ITEM_ID, int BIRIM_ID, int AMBAR_ID)
        {
            check_firma_kod(firma_kod);
            string LOT_NO_ = LOT_NO.TrimStart('0');
            bool check_party_exp_date = _GENEL_PARAMETERLER.get_check_party_exp_date() == 1;
            // When the expiry setting is 1, the sum is split per SKT and ordered largest first.
            // Only the first value is read, so the result is the largest single expiry group, not
            // the lot total; for example, groups of 8 and 5 give 8.
            string skt_sql = check_party_exp_date ? "GROUP BY SKT" : "";
            Dictionary<string, object> d = dbc_sql.query(string.Format(@"SELECT SUM(MİKTAR) AS MIKTAR FROM LotListesi{0}
                                    WHERE (LOT_NO = '{1}' OR LOT_NO = '{2}') AND ITEM_ID = '{3}'
                                     AND [SATIR BİRİM ID] = '{4}' AND AMBAR_ID = '{5}'
                                    {6}
                                    ORDER BY MIKTAR DESC", firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), ITEM_ID, BIRIM_ID, AMBAR_ID, skt_sql)).FirstOrDefault();
            // Falls back when no row came back, when the column is missing, or when the value
            // renders as empty text, as a SUM over no matching rows does. That covers a lot
            // recorded only in its base unit.
            if (d == null || !d.ContainsKey("MIKTAR") || string.IsNullOrEmpty(d["MIKTAR"].ToString()))
            {
                d = dbc_sql.query(string.Format(@"SELECT SUM([ANA MİKTAR]) AS MIKTAR FROM LotListesi{0}
                                    WHERE (LOT_NO = '{1}' OR LOT_NO = '{2}') AND ITEM_ID = '{3}'
                                     AND [URUN ANA BİRİM ID] = '{4}' AND AMBAR_ID = '{5}'", firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), ITEM_ID, BIRIM_ID, AMBAR_ID)).FirstOrDefault();
            }
            // The value is read positionally as the first column of the first row, which is the
            // only column either query selects.
            if (d == null || d.Count() == 0) { return -1; }
            return convert._to_double(d.Values.First());
        }

        /// <summary>
        /// Returns the expiry date of the lot as text, or "" when the expiry setting is 0 or
        /// nothing is found. ORDER BY SKT DESC makes the latest date the one returned.
        /// </summary>
        public static string get_SKT(string firma_kod, string LOT_NO, int ITEM_ID, int BIRIM_ID, int AMBAR_ID)
        {
            check_firma_kod(firma_kod);
            if (_GENEL_PARAMETERLER.get_check_party_exp_date() == 0)
            {
                return "";
            }
            string LOT_NO_ = LOT_NO.TrimStart('0');
            Dictionary<string, object> d = dbc_sql.query(string.Format(@"SELECT SKT AS SKT FROM LotListesi{0}
                                    WHERE (LOT_NO = '{1}' OR LOT_NO = '{2}') AND ITEM_ID = '{3}' 
                                    AND [SATIR BİRİM ID] = '{4}' AND AMBAR_ID = '{5}'
                                    ORDER BY SKT DESC", firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), ITEM_ID, BIRIM_ID, AMBAR_ID)).FirstOrDefault();
            // If the line-unit query returns no row, the method returns "" at once. The base-unit
            // query runs only when a row came back with an empty SKT.
            if (d == null || d.Count() == 0) { return ""; }
            if (!d.ContainsKey("SKT") || string.IsNullOrEmpty(d["SKT"].ToString()))
            {
                d = dbc_sql.query(string.Format(@"SELECT SKT AS SKT FROM LotListesi{0}
                                    WHERE (LOT_NO = '{1}' OR LOT_NO = '{2}') AND ITEM_ID = '{3}' 
                                    AND [URUN ANA BİRİM ID] = '{4}' AND AMBAR_ID = '{5}'
                                    ORDER BY SKT DESC", firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), ITEM_ID, BIRIM_ID, AMBAR_ID)).FirstOrDefault();
            }
            if (d == null || d.Count() == 0) { return ""; }
            return d.Values.First().ToString();
        }

        /// <summary>
        /// Sums the base quantity of the lot for the item in the warehouse, across all units. With
        /// expiry grouping, the largest expiry group is returned, as in the five-argument overload.
        /// The result is -1 when no row comes back.
        /// </summary>
        public static double get_amount(string firma_kod, string LOT_NO, int ITEM_ID, int AMBAR_ID)
        {
            check_firma_kod(firma_kod);
            bool check_party_exp_date = _GENEL_PARAMETERLER.get_check_party_exp_date() == 1;
            string skt_sql = check_party_exp_date ? "GROUP BY SKT" : "";
            string LOT_NO_ = LOT_NO.TrimStart('0');
            Dictionary<string, object> d = dbc_sql.query(string.Format(@"SELECT SUM([ANA MİKTAR]) AS MIKTAR FROM LotListesi{0}
                                    WHERE (LOT_NO = '{1}' OR LOT_NO = '{2}') AND ITEM_ID = '{3}' AND AMBAR_ID = '{4}'
                                    {5}
                                    ORDER BY MIKTAR DESC", firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), ITEM_ID, AMBAR_ID, skt_sql)).FirstOrDefault();
            if (d == null || d.Count() == 0) { return -1; }
            return convert._to_double(d.Values.First());
        }

        /// <summary>
        /// Sums the base quantity of the lot across every item and warehouse. The result is -1 only
        /// when the query returns no row.
        /// </summary>
        public static double get_amount(string firma_kod, string LOT_NO)
        {
            check_firma_kod(firma_kod);
            string LOT_NO_ = LOT_NO.TrimStart('0');
            Dictionary<string, object> d = dbc_sql.query(@"SELECT SUM([ANA MİKTAR]) AS MIKTAR FROM LotListesi" + firma_kod + @"
                                    WHERE (LOT_NO = '" + sql_str(LOT_NO) + @"' OR LOT_NO = '" + sql_str(LOT_NO_) + @"')
                                    ORDER BY MIKTAR DESC").FirstOrDefault();
            if (d == null || d.Count() == 0) { return -1; }
            return convert._to_double(d.Values.First());
        }

        /// <summary>
        /// Matches the exact lot number with no zero trimming. The first row, or null when none
        /// matches, goes straight to the SERILOT constructor.
        /// </summary>
        public static SERILOT get_(string firma_kod, string LOT_NO, int ITEM_ID, int AMBAR_ID)
        {
            check_firma_kod(firma_kod);
            Dictionary<string, object> d = dbc_sql.query(string.Format(@"SELECT * FROM LANRERO_{0}_SERILOT WHERE LOT_NO = '{1}' AND ITEM_ID = '{2}' AND AMBAR_ID = '{3}'", firma_kod, sql_str(LOT_NO), ITEM_ID, AMBAR_ID)).FirstOrDefault();
            return new SERILOT(d);
        }

        /// <summary>
        /// Finds the count row for the lot on one count line and returns null when there is none.
        /// get_or_new_sayim relies on this to decide whether to insert.
        /// </summary>
        public static SERILOT_SAYIMI get_sayim_(string firma_kod, string LOT_NO, int SAYIM_SATIR_ID)
        {
            check_firma_kod(firma_kod);
            Dictionary<string, object> d = dbc_sql.query(string.Format(@"SELECT * FROM LANRERO_{0}_SERILOT_SAYIMI
                WHERE LOT_NO = '{1}' AND SAYIM_SATIR_ID = {2}", firma_kod, sql_str(LOT_NO), SAYIM_SATIR_ID)).FirstOrDefault();
            if (d == null) { return null; }
            return new SERILOT_SAYIMI(d);
        }

        /// <summary>
        /// Returns the first count row for the lot, filtered by address when one is given. If there
        /// is none, it returns a SERILOT_SAYIMI built from 0 and the lot number. Nothing is written
        /// to the database in that case.
        /// </summary>
        public static SERILOT_SAYIMI get_or_default(string firma_kod, int? ADRES_ID, string LOT_NO)
        {
            List<SERILOT_SAYIMI> serilot_sayimlar = get_sayim(firma_kod, LOT_NO, ADRES_ID);
            if (serilot_sayimlar.Any())
            {
                return serilot_sayimlar.First();
            }
            return new SERILOT_SAYIMI(0, LOT_NO);
        }

        /// <summary>
        /// Returns the count row for the lot and count line, creating it first if it is missing.
        /// inserted tells the caller which path ran. An existing row is returned unchanged, and
        /// MIKTAR is not added to it.
        /// </summary>
        public static SERILOT_SAYIMI get_or_new_sayim(string firma_kod, int SAYIM_SATIR_ID, double MIKTAR, string LOT_NO, string SKT, out bool inserted)
        {
            check_firma_kod(firma_kod);
            SERILOT_SAYIMI serilot_sayim = get_sayim_(firma_kod, LOT_NO, SAYIM_SATIR_ID);
            inserted = false;
            if (serilot_sayim == null)
            {
                inserted = true;
                // An empty or null expiry date is sent as DBNull so the column is stored as NULL,
                // not as empty text.
                var SKT_ = new Dictionary<string, object> { { "@SKT", string.IsNullOrEmpty(SKT) ? DBNull.Value : SKT } };
                string gid = System.Guid.NewGuid().ToString();
                dbc_sql.query(string.Format(@"INSERT INTO LANRERO_{0}_SERILOT_SAYIMI 
                                (SAYIM_SATIR_ID, MIKTAR, SKT, LOT_NO, GUI)
                                VALUES
                                ({1}, {2}, @SKT, '{3}', '{4}')", firma_kod, SAYIM_SATIR_ID, convert._to_string(MIKTAR), sql_str(LOT_NO), gid), SKT_);
                // The row is read back after the insert so the returned object carries the columns
                // the database fills in, such as its ID. The generated GUID is written to the GUI
                // column.
                serilot_sayim = get_sayim_(firma_kod, LOT_NO, SAYIM_SATIR_ID);
            }
            return serilot_sayim;
        }

        /// <summary>
        /// True when at least one movement row has this exact lot, item and unit, in any warehouse.
        /// </summary>
        public static bool exist(string firma_kod, string LOT_NO, int ITEM_ID, int BIRIM_ID)
        {
            check_firma_kod(firma_kod);
            bool exist = dbc_sql.query(string.Format(@"SELECT * FROM LANRERO_{0}_SERILOT
                            WHERE LOT_NO = '{1}' AND ITEM_ID = '{2}' AND BIRIM_ID = {3}", firma_kod, sql_str(LOT_NO), ITEM_ID, BIRIM_ID)).Any();
            return exist;
        }

        /// <summary>
        /// Records a lot quantity in one of two places. With no count line (SAYIM_SATIR_ID null) it
        /// adds to or creates a movement row keyed by lot, item, unit and FSATIR_ID, and returns
        /// the row id through ID. With a count line it adds to or creates the count row, and ID
        /// stays 0. Before that, it works out the customer from the order and normalises the expiry
        /// date. The return value is true on every path that finishes.
        /// </summary>
        public static bool save(string firma_kod, int? SAYIM_SATIR_ID, int? FSATIR_ID, int ITEM_ID, int BIRIM_ID, double MIKTAR, string LOT_NO,
            int AMBAR_ID, int PERSONEL_ID, bool SATINALMA, string G_C, out int ID, int type = 0, string ACIKLAMA = "", int TURU = (int)entity.enum_rows_type.order_purchase, string SKT = @"NULL", string OKUNMA_TARIHI = "")
        {
            check_firma_kod(firma_kod);
            ID = 0;
            string MIKTAR_ = convert._to_string(MIKTAR);
            string CARI_ = "";
            // Only `type` decides whether the customer is looked up; TURU is what gets stored on
            // the row. Transfers (send or receive), production and consumption skip the lookup and
            // leave CARI_ as "", which is then written as ''.
            if (FSATIR_ID != null && type != (int)entity.enum_rows_type.transfer_depo_send && type != (int)entity.enum_rows_type.transfer_depo_receive
            && type != (int)entity.enum_rows_type.production
            && type != (int)entity.enum_rows_type.consumption)
            {
                // Follows the document line to its order line (SIPARIS_S), then to the order
                // header (SIPARIS_B), to read the customer id (CARI_ID).
                string SIPARIS_SATIR_ID = dbc_sql.query(string.Format(@"SELECT SIPARIS_SATIR_ID FROM LANRERO_{0}_FSATIR WHERE ID = '{1}'", firma_kod, FSATIR_ID)).FirstOrDefault()["SIPARIS_SATIR_ID"].ToString();
                Dictionary<string, object> SIPARIS_S_row = dbc_sql.query(@"SELECT * FROM LANRERO_" + firma_kod + @"_SIPARIS_S WHERE ID = '" + SIPARIS_SATIR_ID + @"'").FirstOrDefault();
                string BASLIKID = SIPARIS_S_row["BASLIK_ID"].ToString();
                Dictionary<string, object> SIPARIS_B_row = dbc_sql.query(@"SELECT * FROM LANRERO_" + firma_kod + @"_SIPARIS_B WHERE ID = '" + BASLIKID + @"'").FirstOrDefault();
                CARI_ = SIPARIS_B_row["CARI_ID"].ToString();
            }

            // "NULL" serves as the in-code marker for "no expiry date". It is turned into DBNull
            // when the parameter dictionary is built below.
            if (string.IsNullOrEmpty(SKT))
            {
                SKT = "NULL";
            }
            // The date is parsed with entity.date_format and rewritten in entity.dt_format only
            // when the expiry setting is 1. With any other setting, a non-empty SKT is passed on
            // as the caller gave it. A year before 2000 is treated as no date.
            if (SKT != "NULL")
            {
                try
                {
                    if (_GENEL_PARAMETERLER.get_check_party_exp_date() == 1 && !string.IsNullOrEmpty(SKT))
                    {
                        DateTime dt = DateTime.ParseExact(SKT, entity.date_format, null);
                        if (dt.Year < 2000)
                        {
                            SKT = "NULL";
                        }
                        else
                        {
                            SKT = dt.ToString(entity.dt_format);
                        }
                    }
                }
                catch (Exception)
                {
                    // Reached when the exact-format parse throws. It retries with DateTime.Parse
                    // under the current culture, applies the same year rule, and falls back to
                    // NULL if that parse also fails.
                    try
                    {
                        DateTime dt = DateTime.Parse(SKT);
                        if (dt.Year < 2000)
                        {
                            SKT = "NULL";
                        }
                        else
                        {
                            SKT = dt.ToString(entity.dt_format);
                        }
                    }
                    catch (Exception)
                    {
                        SKT = "NULL";
                    }
                }
            }

            // The expiry date goes to the database as a parameter, whether or not it was checked above.
            var SKT_ = new Dictionary<string, object> { { "@SKT", SKT == "NULL" ? DBNull.Value : SKT } };

            // The movement-row branch. The IF EXISTS batch returns one row either way: the
            // existing row's ID after the update, or SCOPE_IDENTITY() after the insert.
            if (SAYIM_SATIR_ID == null)
            {
                List<Dictionary<string, object>> result = dbc_sql.query(string.Format(@"IF EXISTS (SELECT * FROM LANRERO_{0}_SERILOT WHERE LOT_NO = '{1}' AND ITEM_ID = '{2}' AND BIRIM_ID = {3} AND SATIR_ID = {4})
                                            BEGIN
                                                UPDATE LANRERO_{5}_SERILOT SET MIKTAR = MIKTAR + '{6}' WHERE LOT_NO = '{7}' AND ITEM_ID = {8} AND BIRIM_ID = {9} AND SATIR_ID = {10};
                                                SELECT ID FROM LANRERO_{11}_SERILOT WHERE LOT_NO = '{12}' AND ITEM_ID = {13} AND BIRIM_ID = {14} AND SATIR_ID = {15}
                                            END
                                        ELSE 
                                            BEGIN
                                                INSERT INTO LANRERO_{16}_SERILOT 
                                                (TURU, SATIR_ID, ITEM_ID, BIRIM_ID, MIKTAR, LOT_NO, G_C, SKT, AMBAR_ID, PERSONEL_ID, FIS_KILIT, CARI_ID, ACIKLAMA)
                                                VALUES
                                                ({17}, '{18}', '{19}', '{20}', '{21}', '{22}', '{23}', @SKT, '{24}', '{25}', 0, '{26}', '{27}');
                                                SELECT SCOPE_IDENTITY();
                                            END", firma_kod, sql_str(LOT_NO), ITEM_ID, BIRIM_ID, FSATIR_ID, firma_kod, MIKTAR_, sql_str(LOT_NO), ITEM_ID, BIRIM_ID, FSATIR_ID, firma_kod, sql_str(LOT_NO), ITEM_ID, BIRIM_ID, FSATIR_ID, firma_kod, TURU, FSATIR_ID, ITEM_ID, BIRIM_ID, MIKTAR_, sql_str(LOT_NO), sql_str(G_C), AMBAR_ID, PERSONEL_ID, CARI_, sql_str(ACIKLAMA)), SKT_);
                // ID stays 0 when the batch returns no row or a null first value.
                if (result.Any() && result.First().Values.First() != null)
                {
                    ID = convert._to_int(result.First().Values.First());
                }
            }
            else
            {
                // The count-row branch. An existing row only has MIKTAR increased, so the new SKT
                // and OKUNMA_TARIHI apply to inserted rows only. The batch returns nothing, so ID
                // is left at 0.
                dbc_sql.query(string.Format(@"IF EXISTS (SELECT * FROM LANRERO_{0}_SERILOT_SAYIMI WHERE LOT_NO = '{1}' AND SAYIM_SATIR_ID = '{2}')
                                            UPDATE LANRERO_{3}_SERILOT_SAYIMI SET MIKTAR = MIKTAR + '{4}' WHERE LOT_NO = '{5}' AND SAYIM_SATIR_ID = '{6}'
                                        ELSE 
                                            BEGIN
                                                --
                                                INSERT INTO LANRERO_{7}_SERILOT_SAYIMI
                                                (SAYIM_SATIR_ID, MIKTAR, LOT_NO, SKT, OKUNMA_TARIHI)
                                                VALUES
                                                ('{8}', '{9}', '{10}', @SKT, '{11}');
                                                --
                                            END", firma_kod, sql_str(LOT_NO), SAYIM_SATIR_ID, firma_kod, MIKTAR_, sql_str(LOT_NO), SAYIM_SATIR_ID, firma_kod, SAYIM_SATIR_ID, MIKTAR_, sql_str(LOT_NO), sql_str(OKUNMA_TARIHI)), SKT_);
            }
            return true;

        }

        /// <summary>
        /// Runs the same add-or-insert on movement rows as save's first branch. The customer id is
        /// supplied by the caller, and no expiry date or description is written. ID returns the
        /// existing or newly inserted row id.
        /// </summary>
        public static bool save_teltalio(string firma_kod, int? FSATIR_ID, int ITEM_ID, int BIRIM_ID, double MIKTAR, string LOT_NO,
    int AMBAR_ID, int PERSONEL_ID, int TURU, bool G_C, int? CARI_ID, out int ID)
        {
            check_firma_kod(firma_kod);
            // When the quantity is above 1, the key values are written to the console before the
            // query runs. This has no effect on the data.
            if (MIKTAR > 1)
            {
                Console.WriteLine("FSATIR_ID: " + FSATIR_ID);
                Console.WriteLine("ITEM_ID: " + ITEM_ID);
                Console.WriteLine("BIRIM_ID: " + BIRIM_ID);
                Console.WriteLine("MIKTAR: " + MIKTAR);
                Console.WriteLine("LOT_NO: " + LOT_NO);
            }
            ID = 0;
            string MIKTAR_ = convert._to_string(MIKTAR);
            // G_C arrives as a bool and is written unquoted as 1 or 0. In save it is a caller
            // string written in quotes.
            string G_C_ = G_C ? "1" : "0";
            List<Dictionary<string, object>> result = dbc_sql.query(string.Format(@"IF EXISTS (SELECT * FROM LANRERO_{0}_SERILOT WHERE LOT_NO = '{1}' AND ITEM_ID = '{2}' AND BIRIM_ID = {3} AND SATIR_ID = {4})
                                        BEGIN
                                            UPDATE LANRERO_{5}_SERILOT SET MIKTAR = MIKTAR + '{6}' WHERE LOT_NO = '{7}' AND ITEM_ID = {8} AND BIRIM_ID = {9} AND SATIR_ID = {10};
                                            SELECT ID FROM LANRERO_{11}_SERILOT WHERE LOT_NO = '{12}' AND ITEM_ID = {13} AND BIRIM_ID = {14} AND SATIR_ID = {15}
                                        END
                                    ELSE 
                                        BEGIN
                                            INSERT INTO LANRERO_{16}_SERILOT 
                                            (TURU, SATIR_ID, ITEM_ID, BIRIM_ID, MIKTAR, LOT_NO, G_C, AMBAR_ID, PERSONEL_ID, FIS_KILIT, CARI_ID)
                                            VALUES
                                            ({17}, '{18}', '{19}', '{20}', '{21}', '{22}', {23}, '{24}', '{25}', 0, '{26}');
                                            SELECT SCOPE_IDENTITY();
                                        END", firma_kod, sql_str(LOT_NO), ITEM_ID, BIRIM_ID, FSATIR_ID, firma_kod, MIKTAR_, sql_str(LOT_NO), ITEM_ID, BIRIM_ID, FSATIR_ID, firma_kod, sql_str(LOT_NO), ITEM_ID, BIRIM_ID, FSATIR_ID, firma_kod, TURU, FSATIR_ID, ITEM_ID, BIRIM_ID, MIKTAR_, sql_str(LOT_NO), G_C_, AMBAR_ID, PERSONEL_ID, CARI_ID));
            // As in save, the first value of the first returned row is the updated row's ID or the
            // new identity.
            if (result.Any() && result.First().Values.First() != null)
            {
                ID = convert._to_int(result.First().Values.First());
            }
            return true;
        }

        /// <summary>
        /// Always inserts a new movement row with TURU 52, no customer and G_C 0. lotSatirNo is
        /// written into the ACIKLAMA column. It returns the new identity, or -1 when the batch
        /// returns no usable value.
        /// </summary>
        public static int set(string firma_kod, int inserted_id, int ITEM_ID, int BIRIM_ID, double MIKTAR, string LOT_NO, int lotSatirNo, int AMBAR_ID)
        {
            check_firma_kod(firma_kod);
            List<Dictionary<string, object>> result = dbc_sql.query(string.Format(@"INSERT INTO LANRERO_{0}_SERILOT
                            (TURU, SATIR_ID, ITEM_ID, BIRIM_ID, MIKTAR, LOT_NO, ACIKLAMA,  AMBAR_ID, FIS_KILIT, G_C)
                            VALUES (52, {1}, {2}, {3}, '{4}', '{5}', {6}, {7}, 0, 0);
                            SELECT SCOPE_IDENTITY();", firma_kod, inserted_id, ITEM_ID, BIRIM_ID, convert._to_string(MIKTAR), sql_str(LOT_NO), lotSatirNo, AMBAR_ID));
            if (result == null || result.Count() == 0 || result.FirstOrDefault() == null || result.First().Values.FirstOrDefault() == null) { return -1; };
            return convert._to_int(result.First().Values.First());
        }

        /// <summary>
        /// Treats LOT_NO as a prefix (LIKE 'value%'), so "ABC" also matches "ABC001". It replaces
        /// the caller's LOT_NO with the stored lot number of the first match and returns that row's
        /// item id, or null when nothing matches. Any % or _ inside LOT_NO also acts as a LIKE
        /// wildcard.
        /// </summary>
        public static int? get_item_id(string firma_kod, ref string LOT_NO)
        {
            check_firma_kod(firma_kod);
            List<Dictionary<string, object>> r = dbc_sql.query("SELECT * FROM LANRERO_" + firma_kod + @"_SERILOT WHERE LOT_NO LIKE '" + sql_str(LOT_NO) + @"%'");
            if (!r.Any()) { return null; }
            LOT_NO = r.First()["LOT_NO"].ToString();
            return convert._to_int(r.First()["ITEM_ID"]);
        }

        /// <summary>
        /// Resolves the lot by prefix in the same way, then sums BOY (converted to INT) from
        /// LotListesi for the given item, warehouse and resolved lot and returns it through height.
        /// The returned item id comes from the lot row, not from the ITEM_ID argument, which only
        /// filters the height query.
        /// </summary>
        public static int? get_item_id(string firma_kod, int ITEM_ID, int AMBAR_ID, ref string LOT_NO, out double height)
        {
            check_firma_kod(firma_kod);
            height = 0;
            List<Dictionary<string, object>> r = dbc_sql.query("SELECT * FROM LANRERO_" + firma_kod + @"_SERILOT WHERE LOT_NO LIKE '" + sql_str(LOT_NO) + @"%'");
            if (!r.Any()) { return null; }
            LOT_NO = r.First()["LOT_NO"].ToString();
            List<Dictionary<string, object>> r2 = dbc_sql.query(string.Format(@"SELECT CONVERT(INT, SUM(BOY)) [BOY] 
                                            FROM DBO.LotListesi{0} WHERE ITEM_ID = {1} and AMBAR_ID = {2} AND LOT_NO = '{3}'", firma_kod, ITEM_ID, AMBAR_ID, sql_str(LOT_NO)));
            height = r2.Any() ? convert._to_double(r2.First()["BOY"]) : 0;
            return convert._to_int(r.First()["ITEM_ID"]);
        }

        /// <summary>
        /// True when any count row for the lot hangs off a count line under count header SAYIM_ID.
        /// The lot is matched on the LOTNO column, and the header is checked through the joined
        /// DEPOSAYIMS row.
        /// </summary>
        public static bool already_counted(string firma_kod, string LOT_NO, int SAYIM_ID)
        {
            check_firma_kod(firma_kod);
            List<Dictionary<string, object>> r = dbc_sql.query(string.Format(@"SELECT * FROM LANRERO_{0}_SERILOT_SAYIMI AS SS
                                        LEFT OUTER JOIN LANRERO_{1}_DEPOSAYIMS AS DSS ON SS.SAYIM_SATIR_ID = DSS.ID
                                        WHERE LOTNO = '{2}' AND DSS.BASLIK_ID = {3}", firma_kod, firma_kod, sql_str(LOT_NO), SAYIM_ID));
            if (!r.Any()) { return false; }
            return true;
        }

        /// <summary>
        /// Creates a lot number that no movement row uses yet, trying up to 10000 candidates and
        /// returning null if every one is taken. When the config value is_yukselen is "true", each
        /// candidate is a random number from 1 to 999998 padded to six digits, such as 000042.
        /// Otherwise it is a 19-character timestamp made of year, month, day, seconds and seven
        /// fraction digits, followed by the literal characters 00.
        /// </summary>
        public static string get_new_lot(string firma_kod)
        {
            check_firma_kod(firma_kod);
            Random random_generator = new Random();
            bool lot_number_is_serial = _io._config_value("is_yukselen") == "true";
            string LOT_NO;
            for (int i = 0; i < 10000; i++)
            {
                if (lot_number_is_serial)
                {
                    LOT_NO = random_generator.Next(1, 999999).ToString().PadLeft(6, '0');
                }
                else
                {
                    LOT_NO = DateTime.Now.ToString("yyyyMMddssfffffff00");
                }
                // Only the movement table is checked for collisions. The candidate is built from
                // digits alone, so it is quoted without sql_str.
                if (dbc_sql.query("SELECT * from LANRERO_" + firma_kod + "_SERILOT WHERE LOT_NO = '" + LOT_NO + "'").Any())
                {
                    continue;
                }
                return LOT_NO;
            }
            return null;
        }

        /// <summary>
        /// Returns raw rows describing what is left of a lot of the item in the warehouse. The
        /// column set depends on the is_yukselen config value, so callers must read the row to
        /// match the mode.
        /// </summary>
        public static List<Dictionary<string, object>> get_lot_weight(string firma_kod, int depo_id, int item_id, string lot)
        {
            check_firma_kod(firma_kod);
            bool lot_number_is_serial = _io._config_value("is_yukselen") == "true";
            string query = "";
            if (lot_number_is_serial)
            {
                // Serial mode gives KALAN_BOY and KALAN_KILO and ignores rows with TUR 12. By SQL
                // precedence, * -1 applies only to the second SUM, so incoming 10 and outgoing 4
                // give 10 - (4 * -1) = 14.
                query = string.Format(@"SELECT SUM(CASE FB.G_C WHEN 0 THEN BOY ELSE 0 END)-SUM(CASE FB.G_C WHEN 0 THEN 0 ELSE BOY END) * -1 AS [KALAN_BOY],
                                             SUM(CASE FB.G_C WHEN 0 THEN [ANA MİKTAR] ELSE 0 END) - SUM(CASE FB.G_C WHEN 0 THEN 0 ELSE [ANA MİKTAR] END) * -1 [KALAN_KILO]
                                    FROM DBO.LotListesi{0} AS FB
                                    WHERE ITEM_ID = {1} and AMBAR_ID = {2} AND LOT_NO='{3}' AND FB.TUR<>12", firma_kod, item_id, depo_id, sql_str(lot));
            }
            else
            {
                // The other mode returns one row per BOY_GKT value with the base quantity summed.
                // The sum column has no alias, so it comes back under whatever name the database
                // gives it.
                query = string.Format(@"SELECT BOY_GKT BOY, SUM([ANA MİKTAR]) FROM DBO.LotListesi{0} WHERE ITEM_ID = {1} AND
                                            AMBAR_ID = {2}
                                            AND LOT_NO = '{3}' GROUP BY BOY_GKT", firma_kod, item_id, depo_id, sql_str(lot));
            }
            return dbc_sql.query(query);
        }

        /// <summary>
        /// Sums the base quantity of the lot for one item in the warehouse, adds the material's
        /// OZELKODU2 through the join, and builds a product_dto_comp from the first group. It
        /// returns null when nothing matches.
        /// </summary>
        public static product_dto_comp get__view_v2(string firma_kod, int AMBAR_ID, int ITEM_ID, string LOT_NO)
        {
            check_firma_kod(firma_kod);
            string LOT_NO_ = LOT_NO.TrimStart('0');
            string sql = string.Format(@"SELECT SUM([ANA MİKTAR]) AS MIKTAR, KATEGORİ AS KATEGORI, LL.ACIKLAMASI, LL.KODU, [URUN ANA BİRİM ID] AS BIRIM_ID,
                                    'true' AS SERI_LOT, [ANA BİRİM] AS BIRIM, LL.ITEM_ID, LOT_NO, AMBAR_ID, 1 AS CARPAN1, 1 AS CARPAN2, MAL.OZELKODU2
                                FROM LotListesi{0} AS LL
                                LEFT OUTER JOIN LANRERO_{1}_MALZEME AS MAL ON MAL.ID = LL.ITEM_ID
                                WHERE (LOT_NO = '{2}' OR LOT_NO = '{3}') AND LL.ITEM_ID = {4} AND AMBAR_ID = {5}
                                GROUP BY [ANA BİRİM], LL.ITEM_ID, AMBAR_ID, LOT_NO, KATEGORİ, LL.ACIKLAMASI, LL.KODU, [URUN ANA BİRİM ID], MAL.OZELKODU2
                                ORDER BY LL.ITEM_ID DESC", firma_kod, firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), ITEM_ID, AMBAR_ID);
            Dictionary<string, object> d = dbc_sql.query(sql).FirstOrDefault();
            if (d == null)
            {
                return null;
            }
            return new product_dto_comp(d, true);
        }

        /// <summary>
        /// Matches the lot for any item in the warehouse and returns the same sum under both MIKTAR
        /// and MIKTAR_LOT. ORDER BY LL.ITEM_ID DESC makes the group with the highest item id the
        /// one returned.
        /// </summary>
        public static product_dto_comp get__view_fast(string firma_kod, int AMBAR_ID, string LOT_NO)
        {
            check_firma_kod(firma_kod);
            string LOT_NO_ = LOT_NO.TrimStart('0');
            string sql = string.Format(@"SELECT SUM([ANA MİKTAR]) AS MIKTAR, SUM([ANA MİKTAR]) AS MIKTAR_LOT, KATEGORİ AS KATEGORI, LL.ACIKLAMASI, LL.KODU, [URUN ANA BİRİM ID] AS BIRIM_ID,
                                    'true' AS SERI_LOT, [ANA BİRİM] AS BIRIM, LL.ITEM_ID, LOT_NO, AMBAR_ID, 1 AS CARPAN1, 1 AS CARPAN2, MAL.OZELKODU2
                                FROM LotListesi{0} AS LL
                                LEFT OUTER JOIN LANRERO_{1}_MALZEME AS MAL ON MAL.ID = LL.ITEM_ID
                                WHERE (LOT_NO = '{2}' OR LOT_NO = '{3}') AND AMBAR_ID = {4}
                                GROUP BY [ANA BİRİM], LL.ITEM_ID, AMBAR_ID, LOT_NO, KATEGORİ, LL.ACIKLAMASI, LL.KODU, [URUN ANA BİRİM ID], MAL.OZELKODU2
                                ORDER BY LL.ITEM_ID DESC", firma_kod, firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), AMBAR_ID);
            Dictionary<string, object> d = dbc_sql.query(sql).FirstOrDefault();
            if (d == null)
            {
                return null;
            }
            return new product_dto_comp(d, true);
        }

        /// <summary>
        /// Same query as get__view_fast(firma_kod, AMBAR_ID, LOT_NO), but without the MIKTAR_LOT
        /// column. When several items share the lot, the highest item id again comes first.
        /// </summary>
        public static product_dto_comp get__view_v2(string firma_kod, int AMBAR_ID, string LOT_NO)
        {
            check_firma_kod(firma_kod);
            string LOT_NO_ = LOT_NO.TrimStart('0');
            string sql = string.Format(@"SELECT SUM([ANA MİKTAR]) AS MIKTAR, KATEGORİ AS KATEGORI, LL.ACIKLAMASI, LL.KODU, [URUN ANA BİRİM ID] AS BIRIM_ID,
                                    'true' AS SERI_LOT, [ANA BİRİM] AS BIRIM, LL.ITEM_ID, LOT_NO, AMBAR_ID, 1 AS CARPAN1, 1 AS CARPAN2, MAL.OZELKODU2
                                FROM LotListesi{0} AS LL
                                LEFT OUTER JOIN LANRERO_{1}_MALZEME AS MAL ON MAL.ID = LL.ITEM_ID
                                WHERE (LOT_NO = '{2}' OR LOT_NO = '{3}') AND AMBAR_ID = {4}
                                GROUP BY [ANA BİRİM], LL.ITEM_ID, AMBAR_ID, LOT_NO, KATEGORİ, LL.ACIKLAMASI, LL.KODU, [URUN ANA BİRİM ID], MAL.OZELKODU2
                                ORDER BY LL.ITEM_ID DESC", firma_kod, firma_kod, sql_str(LOT_NO), sql_str(LOT_NO_), AMBAR_ID);
            Dictionary<string, object> d = dbc_sql.query(sql).FirstOrDefault();
            if (d == null)
            {
                return null;
            }
            return new product_dto_comp(d, true);
        }
    }
}
