/*
 * Reads item (material) data for one firm from SQL Server tables and views whose names embed the
 * firm code, and maps each result row into a DTO. Every public method builds its own SQL text,
 * runs it through dbc_sql.query, and wraps the returned column dictionaries in a DTO. List methods
 * take skip and take for OFFSET/FETCH paging, and most of them also run a separate COUNT query
 * with the same filter to fill an out total. get_QTY is the only method that delegates to other
 * data classes to pick a stock figure for a warehouse, an address or a lot.
 */
using DORROLOR.business;
using DORROLOR.db;
using DORROLOR.model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.data
{
    /// <summary>
    /// Stateless set of static queries; nothing is cached between calls, so each call hits the
    /// database again.
    /// </summary>
    public class _MALZEME
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal without ending
        /// it early, for example O'Neil becomes O''Neil; null passes through unchanged.
        /// </summary>
        private static string sql_str(string v)
        {
            return v == null ? null : v.Replace("'", "''");
        }

        /// <summary>
        /// Returns one page of items matching s by name or code (substring) or by exact barcode or
        /// lot number, optionally only items with positive total stock; n receives the total number
        /// of matching items for paging.
        /// </summary>
        public static List<product_dto_min> search(string firma_kod, string s, int skip, int take, bool check_stock, out int n)
        {
            // The conversion runs before quote-doubling, so the doubling is applied to the
            // converted text that actually goes into the SQL.
            s = stringify.utf8_encode(s);
            s = sql_str(s);

            // w stays empty when s is empty and check_stock is false, which leaves the query with
            // no WHERE clause and pages over every item.
            string w = "";
            if (!string.IsNullOrEmpty(s))
            {
                w = "WHERE (MAL.ACIKLAMASI LIKE '%" + s + "%' OR MAL.KODU LIKE '%" + s + "%' OR BAR.BARKOD = '" + s + "' OR SL.LOT_NO = '" + s + "')";

                // The stock condition is appended with AND only when a text filter already exists;
                // with an empty s the branch below makes it the whole WHERE clause instead.
                if (check_stock)
                {
                    w += " AND (SELECT COALESCE(SUM([BIRIM ADET]), 0) FROM LANRERO_VW_" + firma_kod + "_STOK WHERE ITEM_ID = MAL.ID) > 0";
                }
            }
            else if (check_stock)
            {
                w = "WHERE (SELECT COALESCE(SUM([BIRIM ADET]), 0) FROM LANRERO_VW_" + firma_kod + "_STOK WHERE ITEM_ID = MAL.ID) > 0";
            }

            // The barcode and lot joins can yield several rows per item, and GROUP BY folds them
            // back to one; amount_total is a correlated subquery, so it is not multiplied by those
            // joins. OFFSET/FETCH needs the ORDER BY, and with skip 20 and take 10 it returns the
            // 21st to 30th item by ID.
            string q = string.Format(@"
                SELECT MAL.ID AS id, MAL.KODU AS code, MAL.ACIKLAMASI AS name, MAL.KRITIK_STOK AS critical,
                    (SELECT COALESCE(SUM([BIRIM ADET]), 0) FROM LANRERO_VW_{0}_STOK WHERE ITEM_ID = MAL.ID) AS amount_total,
                    MAL.SERI_LOT AS has_party, MB.KODU AS unit_main
                From LANRERO_{1}_MALZEME AS MAL
                LEFT OUTER JOIN LANRERO_{2}_BARKOD AS BAR ON BAR.ITEM_ID = MAL.ID
                LEFT OUTER JOIN LANRERO_{3}_SERILOT AS SL ON SL.ITEM_ID = MAL.ID
                LEFT OUTER JOIN LANRERO_{4}_MALZEME_BIRIMI AS MB ON MB.ID = MAL.ANABIRIM_ID
                {5}
                GROUP BY MAL.ID, MAL.KODU, MAL.ACIKLAMASI, MAL.SERI_LOT, MB.KODU, MAL.KRITIK_STOK
                ORDER BY MAL.ID
                OFFSET     {6} ROWS
                FETCH NEXT {7} ROWS ONLY;", firma_kod, firma_kod, firma_kod, firma_kod, firma_kod, w, skip, take);

            List<Dictionary<string, object>> resultSet = dbc_sql.query(q);

            // Fallback total: if the count query below fails, n is only the size of this page, not
            // the full match count.
            n = resultSet.Count();

            try
            {
                // Groups by item and counts the groups, so n is the number of distinct matching
                // items; it reuses w, so any change to the filter must keep both queries built
                // from the same string.
                List<Dictionary<string, object>> x = dbc_sql.query(@"SELECT COUNT(row)
                                        FROM (
                                            SELECT COUNT(*) as row From LANRERO_" + firma_kod + @"_MALZEME AS MAL
                                            LEFT OUTER JOIN LANRERO_" + firma_kod + @"_BARKOD AS BAR ON BAR.ITEM_ID = MAL.ID
                                            LEFT OUTER JOIN LANRERO_" + firma_kod + @"_SERILOT AS SL ON SL.ITEM_ID = MAL.ID
                                            " + w + @"
                                            GROUP BY MAL.ID
                                        ) rows");

                n = convert._to_int(x.First().Values.First());
            }
            catch (Exception)
            {

            }

            return resultSet.Select(x => new product_dto_min(x)).ToList();
        }

        /// <summary>
        /// Counts the firm's warehouses where this item's stock total is below that warehouse's
        /// critical quantity.
        /// </summary>
        public static int get_critical_depo_count(string firma_kod, int FIRMA_ID, int ID)
        {
            // COALESCE makes a warehouse with no stock rows count as 0. When no critical row
            // exists, the comparison with NULL is not true, so the CASE yields 0 for that
            // warehouse.
            string q = string.Format(@"SELECT SUM(critik) AS critik_count FROM 
                        (
                            SELECT 
                                CASE WHEN 
                                    (SELECT COALESCE(SUM(COALESCE([BIRIM ADET], 0)), 0) FROM LANRERO_VW_{0}_STOK WHERE ITEM_ID = {1} AND AMBAR_ID = AM.ID) 
                                    < (SELECT MIKTAR FROM LANRERO_{2}_KRITIK_STOK WHERE ITEM_ID = {3} AND AMBAR_ID = AM.ID) THEN 1
                                    ELSE 0 END
                                    AS critik
                            From LANRERO_AMBARLAR AS AM
                            WHERE AM.FIRMA_ID = {4}
                        ) critik;", firma_kod, ID, firma_kod, ID, FIRMA_ID);

            int n = convert._to_int(dbc_sql.query(q).First().Values.First());

            return n;
        }

        /// <summary>
        /// Returns the raw row for one item with its stock summed across all stock rows, or null
        /// through FirstOrDefault when the ID does not exist.
        /// </summary>
        public static Dictionary<string, object> get__product(string firma_kod, int ID)
        {
            // The left join to the stock view gives an item without stock one row with NULL
            // quantity, which COALESCE turns into a total of 0. DISTINCT on the lot subquery keeps
            // at most one lot row per item, so that join does not multiply the stock rows before
            // SUM.
            string q = string.Format(@"
                SELECT MAL.ID AS id, MAL.KODU AS code, MAL.ACIKLAMASI AS name, SUM(COALESCE([BIRIM ADET], 0)) AS amount_total,
                    MAL.SERI_LOT AS has_party, MB.KODU AS unit_main
                From LANRERO_{0}_MALZEME AS MAL
                LEFT OUTER JOIN (SELECT DISTINCT ITEM_ID FROM LANRERO_{1}_SERILOT) AS SL ON SL.ITEM_ID = MAL.ID
                LEFT OUTER JOIN LANRERO_VW_{2}_STOK AS STK ON STK.ITEM_ID = MAL.ID
                LEFT OUTER JOIN LANRERO_{3}_MALZEME_BIRIMI AS MB ON MB.ID = MAL.ANABIRIM_ID
                WHERE MAL.ID = {4}
                GROUP BY MAL.ID, MAL.KODU, MAL.ACIKLAMASI, MAL.SERI_LOT, MB.KODU", firma_kod, firma_kod, firma_kod, firma_kod, ID);

            List<Dictionary<string, object>> resultSet = dbc_sql.query(q);

            return resultSet.FirstOrDefault();
        }

        /// <summary>
        /// One row per warehouse of the firm, with this item's quantity in it; the amount SUM has
        /// no outer COALESCE, so a warehouse with no stock rows gives NULL rather than 0.
        /// </summary>
        public static List<product_dto_depot> get_per_depo(string firma_kod, int FIRMA_ID, int ID)
        {
            string q = string.Format(@"
                SELECT AM.ID AS depot_id, AM.ACIKLAMASI AS depot_name, (SELECT SUM(COALESCE([BIRIM ADET], 0)) FROM LANRERO_VW_{0}_STOK WHERE ITEM_ID = {1} AND AMBAR_ID = AM.ID) AS amount,
                    (SELECT MB.KODU 
                    FROM LANRERO_{2}_MALZEME AS MAL
                    LEFT OUTER JOIN LANRERO_{3}_MALZEME_BIRIMI AS MB ON MB.ID = MAL.ANABIRIM_ID
                    WHERE ITEM_ID = {4}) AS unit_main
                From LANRERO_AMBARLAR AS AM
                WHERE AM.FIRMA_ID = {5};", firma_kod, ID, firma_kod, firma_kod, ID, FIRMA_ID);

            List<Dictionary<string, object>> resultSet = dbc_sql.query(q);

            return resultSet.Select(x => new product_dto_depot(x)).ToList();
        }

        /// <summary>
        /// Lot breakdown of one item in one warehouse, summing the main-unit quantity per lot
        /// number and unit from the LotListesi view of the firm.
        /// </summary>
        public static List<product_dto_party> get_per_depot_party(string firma_kod, int ID, int AMBAR_ID)
        {
            string q = string.Format(@"
                SELECT LOT_NO as party_no, SUM(COALESCE([ANA MİKTAR], 0)) as amount, [ANA BİRİM] as unit_main
                FROM LotListesi{0} 
                WHERE ITEM_ID = {1} AND AMBAR_ID = {2}
                GROUP BY LOT_NO, [ANA BİRİM]", firma_kod, ID, AMBAR_ID);

            List<Dictionary<string, object>> resultSet = dbc_sql.query(q);

            return resultSet.Select(x => new product_dto_party(x)).ToList();
        }

        /// <summary>
        /// Full item row by ID, or null when no row matches.
        /// </summary>
        public static MALZEME get_(string firma_kod, int ID)
        {
            List<Dictionary<string, object>> q = db.dbc_sql.query("select * From LANRERO_" + firma_kod + "_MALZEME" + string.Format(" WHERE ID = {0}", ID));

            if (!q.Any()) return null;

            return new MALZEME(q.First());
        }

        /// <summary>
        /// Looks an item up by its code and a unit code together. The code is also echoed back as
        /// the BARKOD column of the result.
        /// </summary>
        public static product_dto_comp get_(string firma_kod, string code, string unit)
        {
            code = sql_str(code);
            unit = sql_str(unit);

            // Because the WHERE tests MAL_BIR.KODU, items without a matching unit row drop out, so
            // the left join behaves like an inner join here. Only the first matching row is used.
            List<Dictionary<string, object>> q = db.dbc_sql.query(@"select MAL.*, MAL.ID AS ITEM_ID, '" + code + @"' AS BARKOD, MAL_BIR.ID AS BIRIM_ID, MAL_BIR.KODU AS BIRIM, KTG.ACIKLAMA AS KATEGORI, MAL_BIR.CARPAN1, MAL_BIR.CARPAN2, 
                    MAL_BIR.EN, MAL_BIR.BOY, MAL_BIR.DERINLIK, MAL_BIR.AGIRLIK
                    From LANRERO_" + firma_kod + @"_MALZEME AS MAL
                    LEFT OUTER JOIN LANRERO_" + firma_kod + @"_MALZEME_BIRIMI AS MAL_BIR ON MAL.ID = MAL_BIR.ITEM_ID
                    LEFT OUTER JOIN LANRERO_" + firma_kod + @"_KATEGORI AS KTG ON KTG.ID = MAL.KATEGORI_ID
                    WHERE MAL.KODU = '" + code + @"' AND MAL_BIR.KODU = '" + unit + "'");

            if (!q.Any()) return null;

            return new product_dto_comp(q.First());
        }

        /// <summary>
        /// Item plus one specific unit row, with its two multipliers; returns null when the ID and
        /// unit ID pair does not match.
        /// </summary>
        public static MALZEME_DTO get_(string firma_kod, int ID, int BIRIM_ID)
        {
            List<Dictionary<string, object>> q = db.dbc_sql.query(string.Format(@"select MAL.ID, MAL.ACIKLAMASI, MB.KODU AS BIRIM, MB.ID AS BIRIM_ID, MB.CARPAN1, MB.CARPAN2 
                                            From LANRERO_{0}_MALZEME AS MAL
                                            LEFT OUTER JOIN LANRERO_{1}_MALZEME_BIRIMI AS MB ON MB.ITEM_ID = MAL.ID
                                            WHERE MAL.ID = {2} AND MB.ID = {3}", firma_kod, firma_kod, ID, BIRIM_ID));

            if (!q.Any()) return null;

            return new MALZEME_DTO(q.First());
        }

        /// <summary>
        /// Runs the same query as the overload above and differs only in the DTO it builds from the
        /// first row.
        /// </summary>
        public static product_dto_v2 get_v2(string firma_kod, int ID, int BIRIM_ID)
        {
            List<Dictionary<string, object>> q = db.dbc_sql.query(string.Format(@"select MAL.ID, MAL.ACIKLAMASI, MB.KODU AS BIRIM, MB.ID AS BIRIM_ID, MB.CARPAN1, MB.CARPAN2 
                                            From LANRERO_{0}_MALZEME AS MAL
                                            LEFT OUTER JOIN LANRERO_{1}_MALZEME_BIRIMI AS MB ON MB.ITEM_ID = MAL.ID
                                            WHERE MAL.ID = {2} AND MB.ID = {3}", firma_kod, firma_kod, ID, BIRIM_ID));

            if (!q.Any()) return null;

            return new product_dto_v2(q.First());
        }

        /// <summary>
        /// Item details with supplier, origin and shape descriptions, all taken from the category
        /// table through three separate aliases.
        /// </summary>
        public static MALZEME_DTO_STEEL get_info(string firma_kod, int ID)
        {
            // The unit join is on ITEM_ID, not on the main unit, so an item with several units
            // yields several rows. Only the first is used, and with no ORDER BY which unit it
            // carries is not fixed.
            List<Dictionary<string, object>> q = db.dbc_sql.query(string.Format(@"SELECT TM.ID, TM.KALITE, TM.ACIKLAMASI AS ACIKLAMA, MB.KODU AS BIRIM,
                                        TM.KODU AS TORMEVIO_KODU, TEDARIKCI.ACIKLAMA AS TEDARIKCI, MENSEI.ACIKLAMA AS MENSEI, SEKIL.ACIKLAMA AS SEKIL,
                                        TM.YUZEY, TM.EN_ET, TM.CAP_KALINLIK,
                                        TM.LOGO_KODU AS FATURA_KODU, TM.ANABIRIM_ID AS BIRIM_ID, TM.SERI_LOT
                                    FROM LANRERO_{0}_MALZEME AS TM 
                                    LEFT OUTER JOIN LANRERO_{1}_KATEGORI AS TEDARIKCI ON TM.TEDARIKCI_ID = TEDARIKCI.ID 
                                    LEFT OUTER JOIN LANRERO_{2}_KATEGORI AS MENSEI ON TM.MENSEI_ID = MENSEI.ID 
                                    LEFT OUTER JOIN LANRERO_{3}_KATEGORI AS SEKIL ON TM.SEKIL_ID = SEKIL.ID 
                                    LEFT OUTER JOIN LANRERO_{4}_MALZEME_BIRIMI AS MB ON TM.ID = MB.ITEM_ID 
                                    WHERE TM.ID = {5}", firma_kod, firma_kod, firma_kod, firma_kod, firma_kod, ID));

            if (!q.Any()) return null;

            return new MALZEME_DTO_STEEL(q.First());
        }

        /// <summary>
        /// Finds active items (DURUMU = 0, SERI_LOT = 0) with the given quality, shape and
        /// dimensions that belong to groups tied to the given count ID. It returns null rather than
        /// an empty list when nothing matches.
        /// </summary>
        public static List<MALZEME_DTO_STEEL> get(string firma_kod, int SAYIM_ID, int SEKIL_ID, string KALITE, double CAP_KALINLIK, double EN_ET)
        {
            // EN_ET and CAP_KALINLIK are compared as quoted text built by convert._to_string, so
            // matching depends on the stored values having the same textual form as that
            // conversion produces. KALITE is quote-doubled before it is inserted.
            List<Dictionary<string, object>> q = db.dbc_sql.query(string.Format(@"SELECT TM.ID, TM.KALITE, TM.ACIKLAMASI AS ACIKLAMA, MB.KODU AS BIRIM,
                                            TM.KODU AS TORMEVIO_KODU, TEDARIKCI.ACIKLAMA AS TEDARIKCI, MENSEI.ACIKLAMA AS MENSEI, SEKIL.ACIKLAMA AS SEKIL,
                                            TM.YUZEY, TM.EN_ET, TM.CAP_KALINLIK,
                                            TM.LOGO_KODU AS FATURA_KODU, TM.ANABIRIM_ID AS BIRIM_ID, TM.SERI_LOT
                                        FROM LANRERO_{0}_MALZEME AS TM 
                                        LEFT OUTER JOIN LANRERO_{1}_KATEGORI AS TEDARIKCI ON TM.TEDARIKCI_ID = TEDARIKCI.ID 
                                        LEFT OUTER JOIN LANRERO_{2}_KATEGORI AS MENSEI ON TM.MENSEI_ID = MENSEI.ID 
                                        LEFT OUTER JOIN LANRERO_{3}_KATEGORI AS SEKIL ON TM.SEKIL_ID = SEKIL.ID 
                                        LEFT OUTER JOIN LANRERO_{4}_MALZEME_BIRIMI AS MB ON TM.ID = MB.ITEM_ID 
                                        LEFT OUTER JOIN LANRERO_{5}_SAYILACAK_GRUPLAR AS SG ON TM.UST_GRUP = SG.UST_GRUP_ID 
                                        WHERE TM.DURUMU = 0 AND TM.KALITE = '{6}' AND TM.SEKIL_ID = {7} AND TM.EN_ET = '{8}' 
                                            AND TM.CAP_KALINLIK = '{9}' AND SG.SAYIM_ID = {10} AND TM.SERI_LOT = 0", firma_kod, firma_kod, firma_kod, firma_kod, firma_kod, firma_kod, sql_str(KALITE), SEKIL_ID, convert._to_string(EN_ET), convert._to_string(CAP_KALINLIK), SAYIM_ID));

            if (!q.Any()) return null;

            return q.Select(x => new MALZEME_DTO_STEEL(x)).ToList();
        }

        /// <summary>
        /// Picks the available quantity of an item from one of three sources: the lot total, the
        /// warehouse total, or the address line. Which source is used depends on whether the
        /// warehouse tracks addresses and whether an address or lot is given. The result is 0 when
        /// the chosen source has nothing positive.
        /// </summary>
        public static double get_QTY(string firma_kod, int ITEM_ID, int AMBAR_ID, int? ADRESID, string LOT_NO = null)
        {
            ADRES_MALZEME ADRES_MALZEME = new ADRES_MALZEME();
            AMBAR_QUANTITY AMBAR_QUANTITY = new AMBAR_QUANTITY();

            // The warehouse is looked up by ID alone; its ADRESLEMELI_TAKIP flag decides the
            // branch below.
            AMBAR _AMBAR = _AMBARLAR.get_(AMBAR_ID);
            // Without address tracking, or without an address ID, the quantity comes from
            // warehouse-level data. A given lot number returns the lot amount directly and skips
            // the checks at the end.
            if (!_AMBAR.ADRESLEMELI_TAKIP || !ADRESID.HasValue)
            {
                if (!string.IsNullOrEmpty(LOT_NO))
                {
                    return _SERILOT.get_amount(firma_kod, LOT_NO, ITEM_ID, AMBAR_ID);
                }
                else
                {
                    AMBAR_QUANTITY = _AMBARLAR.quantity_MALZEME(firma_kod, ITEM_ID, AMBAR_ID);
                    if (AMBAR_QUANTITY != null)
                    {
                        // When UNIT_QTY is positive it overwrites QTY, so the final check below
                        // returns the unit quantity in preference to the plain one.
                        if (AMBAR_QUANTITY.UNIT_QTY > 0)
                            AMBAR_QUANTITY.QTY = AMBAR_QUANTITY.UNIT_QTY;
                    }
                }
            }
            else
            {
                // Address branch; the lot number, possibly null, is passed through so the address
                // lookup can narrow by lot.
                ADRES_MALZEME = _ADRES_SATIRLARI.quantity_MALZEME(firma_kod, ITEM_ID, ADRESID, LOT_NO);
            }

            // In the address branch AMBAR_QUANTITY is still the instance created at the top, so it
            // is checked before the address result. The address result is returned only if that
            // instance's QTY is not positive.
            if (AMBAR_QUANTITY != null)
            {
                if (AMBAR_QUANTITY.QTY > 0)
                    return AMBAR_QUANTITY.QTY;
            }

            if (ADRES_MALZEME != null)
            {
                if (ADRES_MALZEME.QTY > 0)
                    return ADRES_MALZEME.QTY;
            }

            return 0;
        }

        /// <summary>
        /// Latest price for the item in the given unit, by highest row ID among rows with CARI_KNT
        /// = 0, MIKTAR_KNT = 0 and TURU 0 or 1; it returns 0 when no such row exists.
        /// </summary>
        public static double get_price_(string firma_kod, int ITEM_ID, int BIRIM_ID)
        {
            string q = string.Format(@"
                SELECT TOP 1 FIYAT 
                FROM LANRERO_{0}_SATISFIYATLARI 
                WHERE BIRIM_ID = {1} AND ITEM_ID = {2} AND CARI_KNT = 0 AND MIKTAR_KNT = 0 AND TURU IN (0, 1) ORDER BY ID DESC", firma_kod, BIRIM_ID, ITEM_ID);

            List<Dictionary<string, object>> resultSet = dbc_sql.query(q);

            if (!resultSet.Any()) return 0;

            double p = convert._to_double(resultSet.First().Values.First());

            return p;
        }

        /// <summary>
        /// Single item for app display, with price, tax, main unit and image, or null when the ID
        /// is not found.
        /// </summary>
        public static product_dto_app get_with_image(string firma_kod, int ID)
        {
            // The price join applies the same selection as get_price_, but inline and for the
            // item's main unit. Several image rows would give several result rows, and only the
            // first is kept.
            string q = string.Format(@"
                SELECT MAL.ID AS id, MAL.ACIKLAMASI AS name, MAL.KDV AS tax, MB.KODU AS unit, SF.FIYAT AS price, MR.RESIM AS image
                FROM LANRERO_{0}_MALZEME AS MAL
                LEFT OUTER JOIN LANRERO_{1}_MALZEME_BIRIMI AS MB ON MB.ID = MAL.ANABIRIM_ID
                LEFT OUTER JOIN LANRERO_{2}_SATISFIYATLARI AS SF ON SF.ID = (SELECT TOP 1 ID FROM LANRERO_{2}_SATISFIYATLARI
                    WHERE ITEM_ID = MAL.ID AND BIRIM_ID = MAL.ANABIRIM_ID AND CARI_KNT = 0 AND MIKTAR_KNT = 0 AND TURU IN (0, 1) ORDER BY ID DESC)
                LEFT OUTER JOIN LANRERO_{3}_MALZEME_RESIMLER AS MR ON MR.MALZEME_ID = MAL.ID
                WHERE MAL.ID = {4}", firma_kod, firma_kod, firma_kod, firma_kod, ID);

            List<Dictionary<string, object>> resultSet = dbc_sql.query(q);

            if (!resultSet.Any()) return null;

            return new product_dto_app(resultSet.First());
        }

        /// <summary>
        /// Returns one page of active items in a category whose name contains s and whose price
        /// function gives a non-zero value for the customer; n is the total before paging.
        /// </summary>
        public static List<product_dto_app> get_by_category(string firma_kod, int KATEGORI_ID, string s, int skip, int take, out int n, int? customer_id = null)
        {
            // A missing customer is passed to the price function as 0, in both the count and the
            // page query.
            if (!customer_id.HasValue) customer_id = 0;

            s = sql_str(s);

            // The count uses the same joins and WHERE as the page query below, so n matches the
            // number of rows that paging walks over; both must be changed together.
            string f = string.Format(@"
                SELECT COUNT(*)
                FROM LANRERO_{0}_MALZEME AS MAL
                LEFT OUTER JOIN LANRERO_{1}_MALZEME_BIRIMI AS MB ON MB.ID = MAL.ANABIRIM_ID
                LEFT OUTER JOIN LANRERO_{2}_MALZEME_RESIMLER AS MR ON MR.MALZEME_ID = MAL.ID
                WHERE MAL.KATEGORI_ID = {3} AND MAL.ACIKLAMASI LIKE '%{4}%' AND MAL.DURUMU = 0 AND dbo.func_Satis_Fiyat_{5}(MAL.ID, {6}) <> 0", firma_kod, firma_kod, firma_kod, KATEGORI_ID, s, firma_kod, customer_id);

            n = convert._to_int(dbc_sql.query(f).First().Values.First());

            // Filters on ACIKLAMASI but returns UZUN_ACIKLAMASI as the name, and orders by
            // OZELKODU24. The price function is evaluated twice per row, once in the select and
            // once in the filter.
            string q = string.Format(@"
                SELECT MAL.ID AS id, MAL.UZUN_ACIKLAMASI AS name, MAL.KDV AS tax, MB.KODU AS unit, dbo.func_Satis_Fiyat_{0}(MAL.ID, {1}) AS price, MR.RESIM AS image
                FROM LANRERO_{2}_MALZEME AS MAL
                LEFT OUTER JOIN LANRERO_{3}_MALZEME_BIRIMI AS MB ON MB.ID = MAL.ANABIRIM_ID
                LEFT OUTER JOIN LANRERO_{4}_MALZEME_RESIMLER AS MR ON MR.MALZEME_ID = MAL.ID
                WHERE MAL.KATEGORI_ID = {5} AND MAL.ACIKLAMASI LIKE '%{6}%' AND MAL.DURUMU = 0 AND dbo.func_Satis_Fiyat_{7}(MAL.ID, {8}) <> 0
                ORDER BY MAL.OZELKODU24
                OFFSET     {9} ROWS
                FETCH NEXT {10} ROWS ONLY", firma_kod, customer_id, firma_kod, firma_kod, firma_kod, KATEGORI_ID, s, firma_kod, customer_id, skip, take);

            List<Dictionary<string, object>> resultSet = dbc_sql.query(q);

            return resultSet.Select(x => new product_dto_app(x)).ToList();
        }

        /// <summary>
        /// Returns one page of items ranked by sales amount in the date range. Both ends are
        /// compared as dates, so BETWEEN includes every time on the start and end days. There is no
        /// total count.
        /// </summary>
        public static List<product_income_dep> report_income_dep(string firma_kod, int skip, int take, DateTime dt_start, DateTime dt_end)
        {
            // Sum of positive order-header NET_ values in the same date range, computed once and
            // handed to every row's constructor.
            double total_income = convert._to_double(dbc_sql.query(@"
                SELECT SUM(SB.NET_) AS total_income
                FROM LANRERO_" + firma_kod + @"_SIPARIS_B AS SB
                WHERE CONVERT(DATE, SB.TARIH) BETWEEN CONVERT(DATE, '" + convert._to_string(dt_start) + @"') AND CONVERT(DATE, '" + convert._to_string(dt_end) + @"')
                    AND SB.NET_ > 0").First().Values.First());

            // Conditions on SS and SB in the WHERE drop items without matching order lines, so the
            // left joins act as inner joins. Sold quantity is MIKTAR times both multipliers, for
            // example 2 × 12 × 1 = 24.
            string q = string.Format(@"
                SELECT MAL.ACIKLAMASI AS name, SUM(SS.MIKTAR * SS.CARPAN1 * SS.CARPAN2) AS amount_sold, SUM(SS.TUTAR) AS income
                FROM LANRERO_{0}_MALZEME AS MAL
                LEFT OUTER JOIN LANRERO_{1}_SIPARIS_S AS SS ON SS.ITEM_ID = MAL.ID
                LEFT OUTER JOIN LANRERO_{2}_SIPARIS_B AS SB ON SB.ID = SS.BASLIK_ID
                WHERE SS.TUTAR > 0 AND SS.MIKTAR > 0 AND 
                    CONVERT(DATE, SB.TARIH) BETWEEN CONVERT(DATE, '{3}') AND CONVERT(DATE, '{4}')
                GROUP BY MAL.ACIKLAMASI
                ORDER BY SUM(SS.TUTAR) DESC
                OFFSET     {5} ROWS
                FETCH NEXT {6} ROWS ONLY;", firma_kod, firma_kod, firma_kod, convert._to_string(dt_start), convert._to_string(dt_end), skip, take);

            List<Dictionary<string, object>> resultSet = dbc_sql.query(q);

            // An empty page returns null, not an empty list.
            if (!resultSet.Any()) return null;

            return resultSet.Select(x => new product_income_dep(x, total_income)).ToList();
        }

        /// <summary>
        /// Row-level sales listing for the date range, newest first; n counts raw rows, not groups.
        /// </summary>
        public static List<product_income> report_income_v2(string firma_kod, int skip, int take, DateTime dt_start, DateTime dt_end, out int n)
        {
            n = convert._to_int(dbc_sql.query(@"
                SELECT Count(*)
                FROM vw_LogoSatisSatinalmaListesi" + firma_kod + @"
                WHERE CONVERT(DATE, Tarih) BETWEEN CONVERT(DATE, '" + convert._to_string(dt_start) + @"') AND CONVERT(DATE, '" + convert._to_string(dt_end) + @"')
                ").First().Values.First());

            string q = string.Format(@"
                SELECT Ürün AS name, Tarih AS date, Müşteri AS customer, Miktar AS amount, Fiyat AS price, Toplam AS price_total
                FROM vw_LogoSatisSatinalmaListesi{0}
                WHERE CONVERT(DATE, Tarih) BETWEEN CONVERT(DATE, '{1}') AND CONVERT(DATE, '{2}')
                ORDER BY Tarih DESC
                OFFSET     {3} ROWS
                FETCH NEXT {4} ROWS ONLY;", firma_kod, convert._to_string(dt_start), convert._to_string(dt_end), skip, take);

            List<Dictionary<string, object>> resultSet = dbc_sql.query(q);

            if (!resultSet.Any()) return null;

            return resultSet.Select(x => new product_income(x)).ToList();
        }

        /// <summary>
        /// Sales grouped per product. The count query wraps the same grouped select, so n is the
        /// number of product groups; for example, 50 lines over 7 products give n = 7.
        /// </summary>
        public static List<product_income> report_income(string firma_kod, int skip, int take, DateTime dt_start, DateTime dt_end, out int n)
        {
            n = convert._to_int(dbc_sql.query(@"
                SELECT COUNT(*) FROM (
                    SELECT Ürün AS name, SUM(Miktar) AS amount, SUM(Fiyat) AS price, SUM(Toplam) AS price_total
                    FROM vw_LogoSatisSatinalmaListesi" + firma_kod + @"
                    WHERE CONVERT(DATE, Tarih) BETWEEN CONVERT(DATE, '" + convert._to_string(dt_start) + @"') AND CONVERT(DATE, '" + convert._to_string(dt_end) + @"')
                    GROUP BY URUN_REF, Ürün
                ) Y
                ").First().Values.First());

            // Groups by both URUN_REF and Ürün, so two references with the same product name stay
            // as separate rows.
            string q = string.Format(@"
                SELECT Ürün AS name, SUM(Miktar) AS amount, SUM(Fiyat) AS price, SUM(Toplam) AS price_total
                FROM vw_LogoSatisSatinalmaListesi{0}
                WHERE CONVERT(DATE, Tarih) BETWEEN CONVERT(DATE, '{1}') AND CONVERT(DATE, '{2}')
                GROUP BY URUN_REF, Ürün
                ORDER BY Ürün ASC
                OFFSET     {3} ROWS
                FETCH NEXT {4} ROWS ONLY;", firma_kod, convert._to_string(dt_start), convert._to_string(dt_end), skip, take);

            List<Dictionary<string, object>> resultSet = dbc_sql.query(q);

            if (!resultSet.Any()) return null;

            return resultSet.Select(x => new product_income(x)).ToList();
        }

        /// <summary>
        /// Returns one page of the inventory view filtered by a product-name substring, with unit
        /// cost taken from the cost table where G_C = 0. The count query uses the same join and
        /// filter.
        /// </summary>
        public static List<product_dto_inventory> report_inventory(string firma_kod, string s, int skip, int take, out int n)
        {
            s = sql_str(s);

            n = convert._to_int(dbc_sql.query(@"
                select Count(*)
                from vw_EnvanterListesi" + firma_kod + @" AS FS 
                LEFT OUTER JOIN LANRERO_BIRIM_MALIYET AS BM ON FS.ID = BM.ITEM_ID AND BM.G_C = 0
                WHERE Ürün LIKE '%" + s + @"%'
                ").First().Values.First());

            // A product without a cost row gets NULL cost and a NULL cost_total, since the
            // multiplication with NULL yields NULL.
            string q = string.Format(@"
                select FS.ID as id, KODU as code, Ürün AS name, Miktar as amount, Birim as unit_, Sayı as count, BM.MALIYET AS cost,
                     Miktar * BM.MALIYET cost_total
                from vw_EnvanterListesi{0} AS FS 
                LEFT OUTER JOIN LANRERO_BIRIM_MALIYET AS BM ON FS.ID = BM.ITEM_ID AND BM.G_C = 0
                WHERE Ürün LIKE '%{1}%'
                ORDER BY Ürün ASC
                OFFSET     {2} ROWS
                FETCH NEXT {3} ROWS ONLY;", firma_kod, s, skip, take);

            List<Dictionary<string, object>> resultSet = dbc_sql.query(q);

            if (!resultSet.Any()) return null;

            return resultSet.Select(x => new product_dto_inventory(x)).ToList();
        }

        /// <summary>
        /// Total inventory value over the whole view, with no name filter; rows without a cost add
        /// nothing to SUM.
        /// </summary>
        public static double report_inventory_total(string firma_kod)
        {
            double n = convert._to_double(dbc_sql.query(@"
                select SUM(Miktar * BM.MALIYET) AS cost_total
                from vw_EnvanterListesi" + firma_kod + @" AS FS 
                LEFT OUTER JOIN LANRERO_BIRIM_MALIYET AS BM ON FS.ID = BM.ITEM_ID AND BM.G_C = 0
                ").First().Values.First());

            return n;
        }

        /// <summary>
        /// Purchases per product in the date range; n counts product groups through the wrapped
        /// grouped query.
        /// </summary>
        public static List<product_dto_report> report_buying(string firma_kod, int skip, int take, DateTime dt_start, DateTime dt_end, out int n)
        {
            n = convert._to_int(dbc_sql.query(@"
                SELECT COUNT(*) FROM (
                    SELECT SUM([Tutar]) AS amount, Urun AS name
                    FROM vw_LogoSatinalmaUrunBazli" + firma_kod + @"
                    WHERE CONVERT(DATE, Tarih) BETWEEN CONVERT(DATE, '" + convert._to_string(dt_start) + @"') AND CONVERT(DATE, '" + convert._to_string(dt_end) + @"')
                    GROUP BY Urun
                ) Y
                ").First().Values.First());

            string q = string.Format(@"
                SELECT  SUM([Miktar]) AS amount, SUM([Tutar]) AS price_total, Urun AS name
                FROM vw_LogoSatinalmaUrunBazli{0}
                WHERE CONVERT(DATE, Tarih) BETWEEN CONVERT(DATE, '{1}') AND CONVERT(DATE, '{2}')
                GROUP BY Urun
                ORDER BY Urun ASC
                OFFSET     {3} ROWS
                FETCH NEXT {4} ROWS ONLY;", firma_kod, convert._to_string(dt_start), convert._to_string(dt_end), skip, take);

            List<Dictionary<string, object>> resultSet = dbc_sql.query(q);

            // This tests for null, not for an empty result, so an empty page gives an empty list
            // here, while the other report methods return null for an empty page.
            if (resultSet == null) return null;

            return resultSet.Select(x => new product_dto_report(x)).ToList();
        }
    }
}
