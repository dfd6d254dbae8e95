/*
 * Reads unit-of-measure rows from a per-firm table whose name table_name builds from firma_kod.
 * get_ wraps one row by ID, and get_product maps all rows of one item to product_unit objects.
 */
using DORROLOR.db;
using DORROLOR.model;
using DORROLOR.model.dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.data
{
    public class _MALZEME_BIRIMI
    {
        /// <summary>
        /// Returns null when no row matches. If several rows match, only the first is used.
        /// </summary>
        public static MALZEME_BIRIMI get_(string firma_kod, int ID)
        {
            List<Dictionary<string, object>> query = dbc_sql.query("select * From " + table_name(firma_kod)
                + String.Format(" WHERE ID = '{0}'", ID));
            if (!query.Any()) return null;
            return new MALZEME_BIRIMI(query.First());
        }
        public static List<product_unit> get_product(string firma_kod, int product_id)
        {
            // The aliases rename columns to the keys the product_unit constructor receives. No
            // matching rows gives an empty list, not null.
            List<Dictionary<string, object>> query = dbc_sql.query(String.Format(@"select ID AS id, ITEM_ID AS product_id, KODU AS code, ANABIRIM AS unit_main
                , CARPAN1 AS factor_1, CARPAN2 AS factor_2 From {0}
                WHERE ITEM_ID = '{1}'", table_name(firma_kod), product_id));
            return query.Select(x => new product_unit(x)).ToList();
        }
        private static string table_name(string firma_kod)
        {
            // Doubling any ']' keeps firma_kod inside one bracketed identifier, e.g. "A]B" becomes
            // [LANRERO_A]]B_MALZEME_BIRIMI]. A null code yields [LANRERO__MALZEME_BIRIMI].
            return "[LANRERO_" + firma_kod?.Replace("]", "]]") + "_MALZEME_BIRIMI]";
        }
    }
}
