/*
 * Builds a shelf's full location path by walking up the hierarchy of shelf, floor, door, street
 * and area, with one query for each level. Each getter reads a single row by its ID and passes
 * that row to a model constructor as a string-to-string map. The two path builders chain those
 * getters through the parent ID that each model exposes.
 */
using DORROLOR.db;
using DORROLOR.model;
using System.Linq;

namespace DORROLOR.data
{
    public class _ADRESLER
    {
        /// <summary>
        /// Joins a shelf (BOLUMLER AS BOL) up to its area (ALANLAR AS ALAN), whose AMBAR_ID is the
        /// warehouse it belongs to.
        /// </summary>
        public const string join_up_to_alan = @"
                INNER JOIN LANRERO_KATLAR AS KAT ON KAT.ID = BOL.KAT_ID
                INNER JOIN LANRERO_KAPILAR AS KAPI ON KAPI.ID = KAT.KAPI_ID
                INNER JOIN LANRERO_CADDELER AS CADDE ON CADDE.ID = KAPI.CADDE_ID
                INNER JOIN LANRERO_ALANLAR AS ALAN ON ALAN.ID = CADDE.ALAN_ID";

        /// <summary>
        /// Takes the first row of the result, so an ID with no matching row makes First throw, and
        /// so does a failed query that comes back as a null list. Each column value goes through
        /// ToString, so a database NULL becomes an empty string.
        /// </summary>
        public static BOLUM bolum_get_(int BOLUM_ID)
        {
            var query = dbc_sql.query($"SELECT * FROM LANRERO_BOLUMLER WHERE ID = {BOLUM_ID}");
            return new BOLUM(query.First().ToDictionary(x => x.Key, x => x.Value.ToString()));
        }

        public static KAT kat_get_(int KAT_ID)
        {
            var query = dbc_sql.query($"SELECT * FROM LANRERO_KATLAR WHERE ID = {KAT_ID}");
            return new KAT(query.First().ToDictionary(x => x.Key, x => x.Value.ToString()));
        }

        public static KAPI kapi_get_(int KAPI_ID)
        {
            var query = dbc_sql.query($"SELECT * FROM LANRERO_KAPILAR WHERE ID = {KAPI_ID}");
            return new KAPI(query.First().ToDictionary(x => x.Key, x => x.Value.ToString()));
        }

        public static CADDE cadde_get_(int CADDE_ID)
        {
            var query = dbc_sql.query($"SELECT * FROM LANRERO_CADDELER WHERE ID = {CADDE_ID}");
            return new CADDE(query.First().ToDictionary(x => x.Key, x => x.Value.ToString()));
        }

        public static ALAN alan_get_(int ALAN_ID)
        {
            var query = dbc_sql.query($"SELECT * FROM LANRERO_ALANLAR WHERE ID = {ALAN_ID}");
            return new ALAN(query.First().ToDictionary(x => x.Key, x => x.Value.ToString()));
        }

        /// <summary>
        /// Makes five database round trips per call. The codes are joined from area down to shelf
        /// with "/", so area A, street 03, door 2, floor 1 and shelf 05 give "A/03/2/1/05". A
        /// missing parent row throws rather than returning a partial path.
        /// </summary>
        public static string get_code_all(int BOLUM_ID)
        {
            var bolum = bolum_get_(BOLUM_ID);
            var kat = kat_get_(bolum.KAT_ID);
            var kapi = kapi_get_(kat.KAPI_ID);
            var cadde = cadde_get_(kapi.CADDE_ID);
            var alan = alan_get_(cadde.ALAN_ID);
            return alan.KODU + "/" + cadde.KODU + "/" + kapi.KODU + "/" + kat.KODU + "/" + bolum.KODU;
        }

        /// <summary>
        /// Does the same walk as get_code_all but joins the ACIKLAMASI descriptions, in the same
        /// area-to-shelf order.
        /// </summary>
        public static string get_name_all(int BOLUM_ID)
        {
            var bolum = bolum_get_(BOLUM_ID);
            var kat = kat_get_(bolum.KAT_ID);
            var kapi = kapi_get_(kat.KAPI_ID);
            var cadde = cadde_get_(kapi.CADDE_ID);
            var alan = alan_get_(cadde.ALAN_ID);
            return alan.ACIKLAMASI + "/" + cadde.ACIKLAMASI + "/" + kapi.ACIKLAMASI + "/" + kat.ACIKLAMASI + "/" + bolum.ACIKLAMASI;
        }
    }
}
