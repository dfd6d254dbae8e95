/*
 * Looks up the sections assigned to an item, limited to one warehouse by joining each section up
 * to its area. Each row's values are turned into text for URUN_ADRESLER.
 */
using DORROLOR.model;
using DORROLOR.db;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.data
{
    /// <summary>
    /// LANRERO_{f}_URUN_ADRESLERI: the addresses (LANRERO_BOLUMLER ids) set for an item.
    /// </summary>
    public class _URUN_ADRESLERI
    {
        /// <summary>
        /// Sections that lie outside AMBAR_ID are not returned, and a failed query gives an empty
        /// list instead of null.
        /// </summary>
        public static List<URUN_ADRESLER> get_(string firma_kod, int ITEM_ID, int AMBAR_ID)
        {
            var result = dbc_sql.query($@"SELECT UA.ID, UA.URUN_ID, UA.BOLUM_ID
                FROM LANRERO_{firma_kod}_URUN_ADRESLERI AS UA
                INNER JOIN LANRERO_BOLUMLER AS BOL ON BOL.ID = UA.BOLUM_ID {_ADRESLER.join_up_to_alan}
                WHERE UA.URUN_ID = @ITEM_ID AND ALAN.AMBAR_ID = @AMBAR_ID",
                new Dictionary<string, object> { { "@ITEM_ID", ITEM_ID }, { "@AMBAR_ID", AMBAR_ID } });
            if (result == null)
            {
                return new List<URUN_ADRESLER>();
            }
            return result.Select(x => new URUN_ADRESLER(x.ToDictionary(d => d.Key, d => d.Value.ToString()))).ToList();
        }
    }
}
