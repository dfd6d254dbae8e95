/*
 * Reads one bundle header by ID from the company's BUNDLE table and converts every column value to
 * a string before building the BUNDLE model; an unknown ID yields null.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using DORROLOR.db;
using DORROLOR.model;


namespace DORROLOR.data
{
    public class _BUNDLE
    {
        private static string sql_name(string value)
        {
            return "[" + value?.Replace("]", "]]") + "]";
        }

        public static BUNDLE get_(string firma_kod, int BUNDLE_ID)
        {
            List<Dictionary<string, object>> bundle_query = dbc_sql.query($@"select * From {sql_name($"LANRERO_{firma_kod}_BUNDLE")} AS B WHERE B.ID = '{BUNDLE_ID}'");


            if (!bundle_query.Any()) { return null; }

            return new BUNDLE(bundle_query.First().ToDictionary(x => x.Key, x => x.Value.ToString()));
        }
    }
}
