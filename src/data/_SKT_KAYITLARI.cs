using DORROLOR.model;
using DORROLOR.db;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.data
{
    /// <summary>
    /// LANRERO_{f}_SKT_KAYITLARI: the least shelf life, in days, that a customer takes for an item.
    /// </summary>
    public class _SKT_KAYITLARI
    {
        public static SKT_KAYIT get_(string firma_kod, int ITEM_ID, int CARI_ID)
        {
            var result = dbc_sql.query($@"SELECT TOP 1 * FROM LANRERO_{firma_kod}_SKT_KAYITLARI WHERE ITEM_ID = @ITEM_ID AND CARI_ID = @CARI_ID",
                new Dictionary<string, object> { { "@ITEM_ID", ITEM_ID }, { "@CARI_ID", CARI_ID } });
            if (result == null || result.Count() == 0)
            {
                return null;
            }
            return new SKT_KAYIT(result.First());
        }
    }
}
