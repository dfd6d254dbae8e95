/*
 * Reads exchange rate rows from the shared LANRERO_DOVIZ_KURLARI table. Each row is wrapped in a
 * DOVIZ together with the currency type read from the general parameters.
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
    /// Reads exchange rate rows from the shared LANRERO_DOVIZ_KURLARI table, which is not split
    /// per company.
    /// </summary>
    public class _DOVIZ
    {
        /// <summary>
        /// Returns at most the 9 newest rows by Date_. The currency type is fetched again for every
        /// row.
        /// </summary>
        public static List<DOVIZ> get()
        {
            List<Dictionary<string, object>> q = dbc_sql.query(@"
                SELECT TOP 9 *
                From LANRERO_DOVIZ_KURLARI
                ORDER BY Date_ DESC");

            return q.Select(x => new DOVIZ(x, _GENEL_PARAMETERLER.get_currency_type()) ).ToList();
        }

        /// <summary>
        /// Returns the row with the given ID, or null when none exists.
        /// </summary>
        public static DOVIZ get_(int ID)
        {
            List<Dictionary<string, object>> q = dbc_sql.query(string.Format(@"
                SELECT *
                From LANRERO_DOVIZ_KURLARI
                WHERE ID = {0}", ID));

            if (q.Count() == 0)
            {
                return null;
            }

            return new DOVIZ(q.First(), _GENEL_PARAMETERLER.get_currency_type());
        }
    }
}
