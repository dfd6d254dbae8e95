/*
 * Reads bundle content lines from the company's BUNDLE_MALZEME table: either every line of a
 * bundle, or the single line matching a bundle, item and unit. Table names are bracketed by
 * sql_name and string filter values are quote-escaped by sql_text before going into the SQL. Each
 * returned row dictionary becomes one BUNDLE_MALZEME.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DORROLOR.db;
using DORROLOR.model;


namespace DORROLOR.data
{
    public class _BUNDLE_MALZEME
    {
        private static string sql_text(string value)
        {
            return value?.Replace("'", "''");
        }

        private static string sql_name(string value)
        {
            return "[" + value?.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// An unknown bundle gives an empty list, not null.
        /// </summary>
        public static List<BUNDLE_MALZEME> get_bundle(string firma_kod, int BUNDLE_ID)
        {
            List<Dictionary<string, object>> bundle_m_qry = dbc_sql.query($@"select * From {sql_name($"LANRERO_{firma_kod}_BUNDLE_MALZEME")} AS B 
                WHERE B.BUNDLE_ID = {BUNDLE_ID}");

            List<BUNDLE_MALZEME> result = bundle_m_qry.Select(x=> new BUNDLE_MALZEME(x)).ToList();


            return result;
        }

        /// <summary>
        /// The IDs arrive as strings and are compared as quoted literals; only the first matching
        /// row is used, and no match gives null.
        /// </summary>
        public static BUNDLE_MALZEME get_(string firma_kod, string BUNDLE_ID, string MALZEME_ID, string MALZEME_BIRIM_ID)
        {
            List<Dictionary<string, object>> bundle_query = dbc_sql.query($@"select * From {sql_name($"LANRERO_{firma_kod}_BUNDLE_MALZEME")} AS B 
                WHERE B.BUNDLE_ID = '{sql_text(BUNDLE_ID)}' AND B.MALZEME_ID = '{sql_text(MALZEME_ID)}' AND B.MALZEME_BIRIM_ID = '{sql_text(MALZEME_BIRIM_ID)}'");


            if (!bundle_query.Any()) { return null; }

            return new BUNDLE_MALZEME(bundle_query.First());
        }
    }
}
