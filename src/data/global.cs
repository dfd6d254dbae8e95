/*
 * Gets the next document number or order number from a stored procedure specific to each company.
 * The company code must match a pattern of letters, digits and underscores before it is appended
 * to the procedure name. The type value is passed as a SQL parameter.
 */
using DORROLOR.db;
using DORROLOR.model.dto;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DORROLOR.data
{
    public class @global
    {
        /// <summary>
        /// Returns null when the code fails the check. Otherwise it returns the first column of the
        /// first row, so an empty result or a failed query throws from First.
        /// </summary>
        public static string get_fis_no(string firma_kod, string FIS_TIPI)
        {
            if (!is_valid_code(firma_kod))
                return null;

            List<Dictionary<string, object>> result = dbc_sql.query("EXEC SP_FIS_NO_" + firma_kod + " @FIS_TIPI = @FIS_TIPI_VALUE, @FIS_NO = ''", new Dictionary<string, object> { { "@FIS_TIPI_VALUE", FIS_TIPI } });
            return result.First().Values.First().ToString();
        }

        /// <summary>
        /// Same as get_fis_no but calls the sp_SIP_NO_ procedure.
        /// </summary>
        public static string get_order_no(string firma_kod, string FIS_TIPI)
        {
            if (!is_valid_code(firma_kod))
                return null;

            List<Dictionary<string, object>> result = dbc_sql.query("EXEC sp_SIP_NO_" + firma_kod + " @FIS_TIPI = @FIS_TIPI_VALUE, @FIS_NO = ''", new Dictionary<string, object> { { "@FIS_TIPI_VALUE", FIS_TIPI } });
            return result.First().Values.First().ToString();
        }

        /// <summary>
        /// Rejects null, empty strings and any code containing spaces, dashes or quotes. For
        /// example, "01" passes and "01;X" does not.
        /// </summary>
        private static bool is_valid_code(string code)
        {
            return !string.IsNullOrEmpty(code) && Regex.IsMatch(code, "^[A-Za-z0-9_]+$");
        }
    }
}
