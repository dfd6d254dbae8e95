/*
 * Fetches one firm row and wraps its columns, each turned into a string, in a FIRMA. get__user
 * finds the firm through the user's FIRMA_ID, and get_ finds it by the firm's own ID. Both return
 * null when no row comes back.
 */
using DORROLOR.db;
using DORROLOR.model;
using System.Linq;

namespace DORROLOR.data
{
    public class _FIRMALAR
    {
        public static FIRMA get__user(int KULLANICI_ID)
        {
            // Only KODU, ID and FIRMA_UNVANI are selected here, whereas get_ copies every column
            // of the firm row.
            var dict_firma = dbc_sql.query(string.Format ( @"select F.KODU, F.ID, FIRMA_UNVANI From LANRERO_KULLANICILAR AS K INNER JOIN LANRERO_FIRMALAR AS F ON F.ID = FIRMA_ID WHERE K.ID = {0}",
                KULLANICI_ID)).FirstOrDefault();

            if (dict_firma == null || dict_firma.Count() == 0)
            {
                return null;
            }

            return new FIRMA(dict_firma.ToDictionary(x => x.Key, x => x.Value.ToString()));
        }

        public static FIRMA get_(int ID)
        {
            var dict_firma = dbc_sql.query(string.Format ( @"select * FROM LANRERO_FIRMALAR WHERE ID = {0}",
                ID)).FirstOrDefault();

            if (dict_firma == null || dict_firma.Count() == 0)
            {
                return null;
            }

            return new FIRMA(dict_firma.ToDictionary(x => x.Key, x => x.Value.ToString()));
        }
    }
}
