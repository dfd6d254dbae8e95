/*
 * Reads and upserts SAYIM_RAFLARI rows keyed by SAYIM_ID and BOLUM_ID in per-firm tables.
 * _SAYIM.process calls set to mark a row open, and _SAYIM.process_validate_allow reads the row
 * through get_ to refuse changes once ACIK_MI is false.
 */
using DORROLOR.business;
using DORROLOR.model;
using System.Linq;

namespace DORROLOR.data
{
    public class _SAYIM_RAF
    {
        /// <summary>
        /// Returns null without querying when BOLUM_ID is null, and null when no row matches.
        /// Otherwise the first row's values are turned into strings for SAYIM_RAF.
        /// </summary>
        public static SAYIM_RAF get_(string firma_kod, int SAYIM_ID, int? BOLUM_ID)
        {
            if (!BOLUM_ID.HasValue)
            {
                return null;
            }
            var db_res = db.dbc_sql.query(string.Format("SELECT * FROM LANRERO_{0}_SAYIM_RAFLARI WHERE SAYIM_ID = {1} AND BOLUM_ID = {2}", firma_kod, SAYIM_ID, BOLUM_ID));
            if (!db_res.Any())
            {
                return null;
            }

            return new SAYIM_RAF(db_res.First().ToDictionary(x => x.Key, x => x.Value.ToString()));

        }


        /// <summary>
        /// Upserts ACIK_MI = 1 with KULLANICI_ID as PERSONEL_ID, which also reopens a row that
        /// _SAYIM.sayim_raf_kapat closed. BASLIK_ID is stored as SAYIM_ID and ADRES_ID as BOLUM_ID.
        /// </summary>
        public static void set(string firma_kod, int BASLIK_ID, int ADRES_ID, int KULLANICI_ID)
        {
            #region DB query
            db.dbc_sql.query(
               string.Format("IF NOT EXISTS (SELECT * FROM LANRERO_{0}_SAYIM_RAFLARI WHERE SAYIM_ID = {1} AND BOLUM_ID = {2})"
                + "\r\n                    BEGIN"
                + "\r\n                        INSERT INTO LANRERO_{3}_SAYIM_RAFLARI (PERSONEL_ID, SAYIM_ID, BOLUM_ID, ACIK_MI) "
                        +" \r\n                            VALUES "
                        +" \r\n                        ('{4}','{5}',{6}, '1')"
                + " \r\n                    END "
                + "\r\n                ELSE"
                + " \r\n                    BEGIN"
                    +" \r\n                        UPDATE LANRERO_{7}_SAYIM_RAFLARI SET ACIK_MI = 1, PERSONEL_ID = {8} WHERE SAYIM_ID = {9} AND BOLUM_ID = {10}"
                   + " \r\n                    END"

               , firma_kod, BASLIK_ID, ADRES_ID, firma_kod, KULLANICI_ID, BASLIK_ID, ADRES_ID, firma_kod, KULLANICI_ID, BASLIK_ID, ADRES_ID
                ));
            #endregion
        }
    }
}
