/*
 * Reads single settings from the LANRERO_GENEL_PARAMETRELER table, each method running its own
 * query and taking the first value of the first row. Every method catches any exception and falls
 * back to a default: null for the whole parameter set, 0 for the integer getters and an empty
 * string for the announcement. Callers therefore can't tell a missing row or failed query from a
 * stored 0 or blank.
 */
using DORROLOR.business;
using DORROLOR.db;
using DORROLOR.model;
using System.Linq;

namespace DORROLOR.data
{
    public class _GENEL_PARAMETERLER
    {
        /// <summary>
        /// First() throws when the table has no row, and the catch turns that, or any database
        /// error, into a null return, so callers must check for null before using the parameters.
        /// </summary>
        public static global_parameters get_()
        {
            try
            {
                string sql = "SELECT TOP 1 * From LANRERO_GENEL_PARAMETRELER";

                var dict = dbc_sql.query(sql).First();

                return new global_parameters(dict);
            }
            catch (System.Exception)
            {
            }
            return null;
        }

        public static int get_nd_production_warehouse_id()
        {
            // 0 stays the result when the table is empty or anything inside the try throws.
            int nd_production_warehouse_id = 0;

            try
            {
                string sql = "SELECT TOP 1 NdUretimAmbarID From LANRERO_GENEL_PARAMETRELER";

                var dict = dbc_sql.query(sql).First();

                // dict.Values.First() reads the right value only because the query selects exactly
                // one column; adding columns to this SELECT would change which value is read.
                nd_production_warehouse_id = convert._to_int(dict.Values.First());
            }
            catch (System.Exception)
            {
            }
            return nd_production_warehouse_id;
        }

        public static int get_nd_marketing_warehouse_id()
        {
            int pazarlama = 0;

            try
            {
                string sql = "SELECT TOP 1 NdPazarlamaAmbarID From LANRERO_GENEL_PARAMETRELER";

                var dict = dbc_sql.query(sql).First();

                pazarlama = convert._to_int(dict.Values.First());
            }
            catch (System.Exception)
            {
            }
            return pazarlama;
        }

        public static int get_nd_production_company_id()
        {
            int uretim = 0;

            try
            {
                string sql = "SELECT TOP 1 NdUretim From LANRERO_GENEL_PARAMETRELER";

                var dict = dbc_sql.query(sql).First();

                uretim = convert._to_int(dict.Values.First());
            }
            catch (System.Exception)
            {
            }
            return uretim;
        }

        public static int get_nd_marketing_company_id()
        {
            int pazarlama = 0;

            try
            {
                string sql = "SELECT TOP 1 NdPazarlama From LANRERO_GENEL_PARAMETRELER";

                var dict = dbc_sql.query(sql).First();

                pazarlama = convert._to_int(dict.Values.First());
            }
            catch (System.Exception)
            {
            }
            return pazarlama;
        }

        public static int get_nd_production_customer_id()
        {
            int uretim = 0;

            try
            {
                // The customer IDs come from their own columns (NdUretimFirmasiCariID here, versus
                // NdUretim for the company ID), so the two kinds of ID are not interchangeable.
                string sql = "SELECT TOP 1 NdUretimFirmasiCariID From LANRERO_GENEL_PARAMETRELER";

                var dict = dbc_sql.query(sql).First();

                uretim = convert._to_int(dict.Values.First());
            }
            catch (System.Exception)
            {
            }
            return uretim;
        }

        public static int get_nd_marketing_customer_id()
        {
            int pazarlama = 0;

            try
            {
                string sql = "SELECT TOP 1 NdPazarlamaFirmasiCariID From LANRERO_GENEL_PARAMETRELER";

                var dict = dbc_sql.query(sql).First();

                pazarlama = convert._to_int(dict.Values.First());
            }
            catch (System.Exception)
            {
            }
            return pazarlama;
        }

        public static int get_currency_type()
        {
            int kur_tipi = 0;

            try
            {
                string sql = "SELECT TOP 1 KUR_TIPI From LANRERO_GENEL_PARAMETRELER";

                var dict = dbc_sql.query(sql).First();

                kur_tipi = convert._to_int(dict.Values.First());
            }
            catch (System.Exception)
            {
            }
            return kur_tipi;
        }

        public static int get_check_party_exp_date()
        {
            int check_party_exp_date = 0;

            try
            {
                // Unlike the other getters this query has no TOP 1, so every row is fetched and
                // only the first one returned is read, which with no ORDER BY is whichever row the
                // server returns first.
                string sql = "SELECT LOT_TAKIBINDE_TARIH_KONTROLU_OLACAK FROM LANRERO_GENEL_PARAMETRELER";

                var dict = dbc_sql.query(sql).First();

                check_party_exp_date = convert._to_int(dict.Values.First());
            }
            catch (System.Exception)
            {
            }
            return check_party_exp_date;
        }

        public static string get_announcement()
        {
            // An empty string, not null, is returned when there is no row or the query fails.
            string announcement = "";

            try
            {
                string sql = "SELECT DUYURU FROM LANRERO_GENEL_PARAMETRELER";

                var dict = dbc_sql.query(sql).First();

                // ToString() runs inside the try, so an exception from it also leaves the
                // announcement empty.
                announcement = dict.Values.First().ToString();
            }
            catch (System.Exception)
            {
            }
            return announcement;
        }
    }
}
