/*
 * Looks up boxes (KUTU_NO) and lots in a firm's SERILOT, ELLECLEME and MALZEME tables, which are
 * joined through ELLECLEME.LOT_ID and SERILOT.ITEM_ID, and records new box-to-lot links. Net
 * movement is computed as a sum over lot rows where G_C = 0 adds 1 and any other G_C value
 * subtracts 1. get_ and get_v2 run the same box query and differ only in the type they build.
 * get_lot and get__lot share one lot query and return all rows or just the first. get_info
 * searches four fixed table sets instead of taking a firm code, and set inserts one handling row.
 */
using DORROLOR.business;
using DORROLOR.db;
using DORROLOR.model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.data
{
    public class _AYIRMA
    {
        /// <summary>
        /// Brackets the table name and doubles closing brackets, as in _AMBARLAR.
        /// </summary>
        private static string quote_name(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Groups a box's lot rows in one warehouse by item, lot number and expiry. VARMI is the
        /// net movement: two rows with G_C 0 and one with G_C 1 give 1. Because of the descending
        /// ORDER BY, the group with the highest VARMI comes first. The AYIRMA gets the unescaped
        /// KUTU_NO.
        /// </summary>
        public static AYIRMA get_(string firma_kod, int AMBAR_ID, string KUTU_NO)
        {
            // Quote doubling keeps the box number inside its SQL literal. A null KUTU_NO makes the
            // filter compare with an empty literal.
            string safe_kutu_no = KUTU_NO?.Replace("'", "''");
            string lot_table = quote_name("LANRERO_" + firma_kod + "_SERILOT");
            string handling_table = quote_name("LANRERO_" + firma_kod + "_ELLECLEME");
            string item_table = quote_name("LANRERO_" + firma_kod + "_MALZEME");
            var str = $@"SELECT * FROM (
                                SELECT MZ.ID AS ITEM_ID, MZ.ANABIRIM_ID, MZ.ANABIRIM_ID AS BIRIM_ID, MZ.KODU, MZ.ACIKLAMASI, 
                                SUM(CASE LT.G_C WHEN 0 THEN 1 ELSE -1 END) VARMI, LT.LOT_NO, LT.SKT
                                FROM {lot_table} AS LT 
                                LEFT OUTER JOIN {handling_table} AS EL ON EL.LOT_ID = LT.ID 
                                LEFT OUTER JOIN {item_table} AS MZ ON LT.ITEM_ID = MZ.ID 
                                WHERE EL.KUTU_NO = '{safe_kutu_no}' AND LT.AMBAR_ID = {AMBAR_ID} 
                                GROUP BY MZ.ID, MZ.ANABIRIM_ID, MZ.KODU, MZ.ACIKLAMASI, LT.LOT_NO, LT.SKT
                        ) X 
                        ORDER BY VARMI DESC";

            var result = dbc_sql.query(str);

            // Returns null when the box has no lot rows in this warehouse.
            if (!result.Any())
            {
                return null;
            }
            // Only the first row, the one with the highest VARMI, is used. Any other groups are
            // dropped.
            return result.Select(x => { return new AYIRMA(x, KUTU_NO); }).First();
        }

        /// <summary>
        /// Runs the same query as get_ and builds a separation from the row with the highest VARMI.
        /// </summary>
        public static separation get_v2(string firma_kod, int AMBAR_ID, string KUTU_NO)
        {
            string safe_kutu_no = KUTU_NO?.Replace("'", "''");
            string lot_table = quote_name("LANRERO_" + firma_kod + "_SERILOT");
            string handling_table = quote_name("LANRERO_" + firma_kod + "_ELLECLEME");
            string item_table = quote_name("LANRERO_" + firma_kod + "_MALZEME");
            var str = $@"SELECT * FROM (
                                SELECT MZ.ID AS ITEM_ID, MZ.ANABIRIM_ID, MZ.ANABIRIM_ID AS BIRIM_ID, MZ.KODU, MZ.ACIKLAMASI, 
                                SUM(CASE LT.G_C WHEN 0 THEN 1 ELSE -1 END) VARMI, LT.LOT_NO, LT.SKT
                                FROM {lot_table} AS LT 
                                LEFT OUTER JOIN {handling_table} AS EL ON EL.LOT_ID = LT.ID 
                                LEFT OUTER JOIN {item_table} AS MZ ON LT.ITEM_ID = MZ.ID 
                                WHERE EL.KUTU_NO = '{safe_kutu_no}' AND LT.AMBAR_ID = {AMBAR_ID} 
                                GROUP BY MZ.ID, MZ.ANABIRIM_ID, MZ.KODU, MZ.ACIKLAMASI, LT.LOT_NO, LT.SKT
                        ) X 
                        ORDER BY VARMI DESC";

            var result = dbc_sql.query(str);

            if (!result.Any())
            {
                return null;
            }
            return result.Select(x => { return new separation(x, KUTU_NO); }).First();
        }

        /// <summary>
        /// Lists every box in the warehouse holding the lot whose net movement is above zero. One
        /// row comes back per item, expiry and box. The HAVING clause removes groups that net to
        /// zero or less, so one entry and one exit give 0 and the group is excluded.
        /// </summary>
        public static List<AYIRMA> get_lot(string firma_kod, int AMBAR_ID, string LOT_NO)
        {
            string safe_lot_no = LOT_NO?.Replace("'", "''");
            string lot_table = quote_name("LANRERO_" + firma_kod + "_SERILOT");
            string handling_table = quote_name("LANRERO_" + firma_kod + "_ELLECLEME");
            string item_table = quote_name("LANRERO_" + firma_kod + "_MALZEME");
            var str = $@"SELECT MZ.ID, MZ.ANABIRIM_ID, MZ.KODU, MZ.ACIKLAMASI, SUM(CASE LT.G_C WHEN 0 THEN 1 ELSE -1 END) HAREKET, EL.KUTU_NO, LT.SKT 
                        FROM {lot_table} AS LT 
                        LEFT OUTER JOIN {handling_table} AS EL ON EL.LOT_ID = LT.ID 
                        LEFT OUTER JOIN {item_table} AS MZ ON LT.ITEM_ID = MZ.ID 
                        WHERE LT.LOT_NO = '{safe_lot_no}' AND LT.AMBAR_ID = {AMBAR_ID}
                        GROUP BY MZ.ID, MZ.ANABIRIM_ID, MZ.KODU, MZ.ACIKLAMASI, LT.LOT_NO, LT.SKT, EL.KUTU_NO 
                        HAVING SUM(CASE LT.G_C WHEN 0 THEN 1 ELSE -1 END) > 0";

            var result = dbc_sql.query(str);

            // An empty list is returned instead of null, so callers can iterate the result without
            // a null check.
            if (!result.Any())
            {
                return new List<AYIRMA>();
            }
            return result.Select(x => { return new AYIRMA(x); }).ToList();
        }

        /// <summary>
        /// Uses the same query as get_lot but returns only the first row, or null when none is
        /// left. The query has no ORDER BY, so it does not fix which box comes first.
        /// </summary>
        public static AYIRMA get__lot(string firma_kod, int AMBAR_ID, string LOT_NO)
        {
            string safe_lot_no = LOT_NO?.Replace("'", "''");
            string lot_table = quote_name("LANRERO_" + firma_kod + "_SERILOT");
            string handling_table = quote_name("LANRERO_" + firma_kod + "_ELLECLEME");
            string item_table = quote_name("LANRERO_" + firma_kod + "_MALZEME");
            var str = $@"SELECT MZ.ID, MZ.ANABIRIM_ID, MZ.KODU, MZ.ACIKLAMASI, SUM(CASE LT.G_C WHEN 0 THEN 1 ELSE -1 END) HAREKET, EL.KUTU_NO, LT.SKT 
                        FROM {lot_table} AS LT 
                        LEFT OUTER JOIN {handling_table} AS EL ON EL.LOT_ID = LT.ID 
                        LEFT OUTER JOIN {item_table} AS MZ ON LT.ITEM_ID = MZ.ID 
                        WHERE LT.LOT_NO = '{safe_lot_no}' AND LT.AMBAR_ID = {AMBAR_ID}
                        GROUP BY MZ.ID, MZ.ANABIRIM_ID, MZ.KODU, MZ.ACIKLAMASI, LT.LOT_NO, LT.SKT, EL.KUTU_NO 
                        HAVING SUM(CASE LT.G_C WHEN 0 THEN 1 ELSE -1 END) > 0";

            var result = dbc_sql.query(str);

            if (!result.Any())
            {
                return null;
            }
            return new AYIRMA(result.First());
        }


        /// <summary>
        /// Finds item name, lot number and expiry for a box across the four fixed table sets, with
        /// no warehouse filter. UNION and DISTINCT remove duplicate rows. Returns the first row, or
        /// null when no set knows the box.
        /// </summary>
        public static ev_info get_info(string KUTU_NO)
        {
            string safe_kutu_no = KUTU_NO?.Replace("'", "''");
            var str = $@"SELECT DISTINCT * FROM (
                            SELECT DISTINCT MZ.ACIKLAMASI [name], LT.LOT_NO [lot_no], LT.SKT [exp_date] FROM LANRERO_001_SERILOT AS LT LEFT OUTER JOIN LANRERO_001_ELLECLEME AS EL ON EL.LOT_ID = LT.ID LEFT OUTER JOIN LANRERO_001_MALZEME AS MZ ON LT.ITEM_ID = MZ.ID WHERE EL.KUTU_NO = '{safe_kutu_no}' 
                            UNION
                            SELECT DISTINCT MZ.ACIKLAMASI [name], LT.LOT_NO [lot_no], LT.SKT [exp_date] FROM LANRERO_002_SERILOT AS LT LEFT OUTER JOIN LANRERO_002_ELLECLEME AS EL ON EL.LOT_ID = LT.ID LEFT OUTER JOIN LANRERO_002_MALZEME AS MZ ON LT.ITEM_ID = MZ.ID WHERE EL.KUTU_NO = '{safe_kutu_no}' 
                            UNION
                            SELECT DISTINCT MZ.ACIKLAMASI [name], LT.LOT_NO [lot_no], LT.SKT [exp_date] FROM LANRERO_003_SERILOT AS LT LEFT OUTER JOIN LANRERO_003_ELLECLEME AS EL ON EL.LOT_ID = LT.ID LEFT OUTER JOIN LANRERO_003_MALZEME AS MZ ON LT.ITEM_ID = MZ.ID WHERE EL.KUTU_NO = '{safe_kutu_no}' 
                            UNION
                            SELECT DISTINCT MZ.ACIKLAMASI [name], LT.LOT_NO [lot_no], LT.SKT [exp_date] FROM LANRERO_004_SERILOT AS LT LEFT OUTER JOIN LANRERO_004_ELLECLEME AS EL ON EL.LOT_ID = LT.ID LEFT OUTER JOIN LANRERO_004_MALZEME AS MZ ON LT.ITEM_ID = MZ.ID WHERE EL.KUTU_NO = '{safe_kutu_no}') K";


            var result = dbc_sql.query(str);

            if (!result.Any())
            {
                return null;
            }
            return new ev_info(result.First());
        }

        /// <summary>
        /// Links a box number to a lot by inserting one row into the firm's ELLECLEME table.
        /// </summary>
        public static bool set(string firma_kod, int LOT_ID, string KUTU_NO)
        {
            // Any exception returns false, including the one raised when KUTU_NO is null and
            // Replace is called on it, or a failed insert.
            try
            {
                // Known link text is removed from the scanned value before it is stored.
                KUTU_NO = KUTU_NO.Replace("misarix.com.tr/boxqr/", "");
                KUTU_NO = KUTU_NO.Replace("http://misarix.com.tr/boxqr/", "");
                KUTU_NO = KUTU_NO.Replace("https://misarix.com.tr/boxqr/", "");

                string handling_table = quote_name("LANRERO_" + firma_kod + "_ELLECLEME");
                // The box number's single quotes are doubled inside the literal, and the table
                // name is bracket-quoted.
                var str = $@"INSERT INTO {handling_table} (LOT_ID, KUTU_NO) VALUES ({LOT_ID}, '{KUTU_NO.Replace("'", "''")}')";
                var result = dbc_sql.query(str);
                // True only means the insert call returned without throwing.
                return true;
            }
            catch { return false; }
        }
    }
}
