/*
 * Reads warehouse rows from LANRERO_AMBARLAR for one firm through dbc_sql.query and turns each
 * result row into warehouse_dto, AMBAR or AMBAR_QUANTITY objects. The paged search runs two
 * queries with the same filter, one for the page and one for the total count. The list overloads
 * join the branch and firm names and give every AMBAR the same receipt number from
 * global.get_fis_no. The get_except_me overloads first look up the user's DEPO_ID and then drop
 * that warehouse from the list. Per-firm stock, item and unit table names are built by inserting
 * the firm code and are bracket-quoted by quote_name.
 */
using DORROLOR.business;
using DORROLOR.db;
using DORROLOR.model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.data
{
    public class _AMBARLAR
    {
        /// <summary>
        /// Returns one page of the firm's warehouses whose ACIKLAMASI contains s, ordered by
        /// ACIKLAMASI, and puts the unpaged total in count. For example, skip 20 and take 10 with
        /// 35 matches return rows 21 to 30 and set count to 35.
        /// </summary>
        public static List<warehouse_dto> get(int FIRMA_ID, int skip, int take, string s, out int count)
        {
            // Doubling single quotes keeps the search text inside the SQL literal. A null s
            // interpolates as nothing, so the filter becomes LIKE '%%'.
            string safe_s = s?.Replace("'", "''");
            string query = $@"SELECT *
                    FROM LANRERO_AMBARLAR
                    Where LANRERO_AMBARLAR.FIRMA_ID = {FIRMA_ID} AND ACIKLAMASI LIKE '%{safe_s}%'
                    ORDER BY ACIKLAMASI
                    OFFSET     {skip} ROWS
                    FETCH NEXT {take} ROWS ONLY;";
            var result = dbc_sql.query(query);

            // The count query repeats the page query's WHERE clause so the total matches the paged
            // set. First() then reads the single COUNT(*) cell.
            query = $@"SELECT COUNT(*)
                    FROM LANRERO_AMBARLAR
                    Where LANRERO_AMBARLAR.FIRMA_ID = {FIRMA_ID} AND ACIKLAMASI LIKE '%{safe_s}%'";
            count = convert._to_int(dbc_sql.query(query).First().Values.First());

            var warehouses = result.Select(x =>
            { return new warehouse_dto(x); }).ToList();

            return warehouses;
        }
        /// <summary>
        /// When address_less_only is true, only warehouses with ADRESLEMELI_TAKIP = 0 are returned.
        /// The left joins keep warehouses that have no matching branch or firm row.
        /// </summary>
        public static List<AMBAR> get(int FIRMA_ID, string firma_kod, bool address_less_only = false)
        {
            string q = "";
            if (address_less_only)
            {
                q = " AND LANRERO_AMBARLAR.ADRESLEMELI_TAKIP = 0";
            }

            string fis_no = DORROLOR.data.global.get_fis_no(firma_kod, "5152");

            var result = dbc_sql.query("SELECT LANRERO_AMBARLAR.*, LANRERO_SUBELER.ACIKLAMASI as SUBE, LANRERO_FIRMALAR.FIRMA_UNVANI as FIRMA FROM LANRERO_AMBARLAR Left Outer Join LANRERO_FIRMALAR ON LANRERO_AMBARLAR.FIRMA_ID = LANRERO_FIRMALAR.ID Left Outer Join LANRERO_SUBELER ON LANRERO_AMBARLAR.SUBE_ID = LANRERO_SUBELER.ID " +
                                        $"Where LANRERO_AMBARLAR.FIRMA_ID = {FIRMA_ID}{q};");

            // Each column value is turned into a string before the AMBAR is built.
            var ambarlar = result.Select(x =>
            { return new AMBAR(x.ToDictionary(a => a.Key, b => b.Value.ToString()), fis_no); }).ToList();
            return ambarlar;
        }

        /// <summary>
        /// Returns the DEPO_ID stored on the user row. firma_kod is not used in the query. First()
        /// throws when no row has that ID.
        /// </summary>
        public static int get_user_ambar_id(int user_id, string firma_kod)
        {
            var result = dbc_sql.query($"SELECT LANRERO_KULLANICILAR.DEPO_ID " +
                                        $"FROM LANRERO_KULLANICILAR where ID = {user_id};");

            var depo_id = convert._to_int(result.First().Values.First());

            return depo_id;
        }
        /// <summary>
        /// Lists the firm's warehouses except the one whose ID equals the user's DEPO_ID.
        /// </summary>
        public static List<AMBAR> get_except_me(int user_id, int FIRMA_ID, string firma_kod)
        {
            var K_AMBAR_ID = get_user_ambar_id(user_id, firma_kod);
            var ambarlar_ = get(FIRMA_ID, firma_kod).Where(x => x.ID != K_AMBAR_ID).ToList();
            return ambarlar_;
        }
        /// <summary>
        /// Same as the overload above, but also passes the address_less_only filter to get.
        /// </summary>
        public static List<AMBAR> get_except_me(int user_id, int FIRMA_ID, string firma_kod, bool address_less_only)
        {
            var K_AMBAR_ID = get_user_ambar_id(user_id, firma_kod);
            var ambarlar = get(FIRMA_ID, firma_kod, address_less_only);
            var ambarlar_ = ambarlar.Where(x => x.ID != K_AMBAR_ID).ToList();
            return ambarlar_;
        }

        /// <summary>
        /// Loads a warehouse by ID alone, without a firm filter or name joins, and gives it an
        /// empty receipt number. Returns null when the ID matches no row.
        /// </summary>
        public static AMBAR get_(int AMBAR_ID)
        {
            var result = dbc_sql.query($"SELECT * FROM LANRERO_AMBARLAR WHERE ID = {AMBAR_ID}");
            if (!result.Any())
            {
                return null;
            }

            var ambar_ = new AMBAR(result.First().ToDictionary(x => x.Key, x => x.Value.ToString()), "");

            return ambar_;
        }

        /// <summary>
        /// Sums the stock quantity and unit count of one item in one warehouse from the firm's
        /// stock view. The unit code comes from the item's main unit. Returns only the first
        /// grouped row, or null when the item has no stock rows there.
        /// </summary>
        public static AMBAR_QUANTITY quantity_MALZEME(string firma_kod, int ITEM_ID, int AMBAR_ID)
        {
            string query = string.Format(@"SELECT UPPER(AM.KODU) As [DEPOT_CODE], UPPER(AM.ACIKLAMASI) AS [DEPOT_NAME]
                                        ,  SUM(ST.[BIRIM ADET]) AS [UNIT_QTY], MB.KODU AS [UNIT_NAME] 
                                        ,  SUM(ST.MKT) AS [QTY]
                                        FROM dbo.{0} AS ST 
                                        LEFT OUTER JOIN LANRERO_AMBARLAR AS AM ON ST.AMBAR_ID = AM.ID 
                                        LEFT OUTER JOIN {1} AS MZ ON ST.ITEM_ID = MZ.ID 
                                        LEFT OUTER JOIN {2} AS MB ON MZ.ANABIRIM_ID = MB.ID
                                        WHERE ST.ITEM_ID = '{3}' 
                                        AND AM.ID = '{4}'
                                        GROUP BY AM.ACIKLAMASI, MB.KODU, AM.ADRESLEMELI_TAKIP, AM.ID, AM.KODU",
                                        quote_name("LANRERO_VW_" + firma_kod + "_STOK"),
                                        quote_name("LANRERO_" + firma_kod + "_MALZEME"),
                                        quote_name("LANRERO_" + firma_kod + "_MALZEME_BIRIMI"),
                                        ITEM_ID, AMBAR_ID);

            var result = dbc_sql.query(query);
            if (!result.Any())
            {
                return null;
            }

            var item_ = new AMBAR_QUANTITY(result.First(), "");

            return item_;
        }

        /// <summary>
        /// Wraps the name in brackets and doubles any closing bracket so it stays one identifier.
        /// For example, a]b becomes [a]]b].
        /// </summary>
        private static string quote_name(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
