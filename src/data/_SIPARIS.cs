/*
 * Reads order headers and lines and decides what is still open by comparing each line's quantity
 * with an FSATIR sum computed inside the query. get_rows and get_rows_collect share get_rows_,
 * which only swaps the FSATIR types, the FROM clause, the filter and the quantity column. get_row
 * and both get__all overloads share get_rows_s. Lists come back empty, never null, when a query
 * fails.
 */
using DORROLOR.model;
using DORROLOR.db;
using DORROLOR.business;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.data
{
    /// <summary>
    /// Sales (TUR 1) and purchase (TUR 0) orders: LANRERO_{f}_SIPARIS_B headers and
    /// LANRERO_{f}_SIPARIS_S lines. What is processed of a line is the sum of the FSATIR rows
    /// that carry its id: receipts and dispatches (TURU 3, 7), or picking (TURU 51).
    /// </summary>
    public class _SIPARIS
    {
        /// <summary>
        /// Null when no header has this id.
        /// </summary>
        public static SIPARIS_B get_(string firma_kod, int ID)
        {
            var result = dbc_sql.query($@"SELECT * FROM LANRERO_{firma_kod}_SIPARIS_B WHERE ID = @ID",
                new Dictionary<string, object> { { "@ID", ID } });
            if (result == null || result.Count() == 0)
            {
                return null;
            }
            return new SIPARIS_B(result.First());
        }

        /// <summary>
        /// Returns headers of the given kind in the user's warehouse (the DEPO_ID in
        /// LANRERO_KULLANICILAR) dated within the range. A header is kept only while at least one
        /// line has more ordered than received or dispatched. The end is exclusive after adding a
        /// day, so dt_from and dt_to on the same day cover that whole day, from midnight up to the
        /// next midnight.
        /// </summary>
        public static List<SIPARIS_B_DTO> get(string firma_kod, int KULLANICI_ID, bool SATIS, DateTime dt_from, DateTime dt_to)
        {
            var result = dbc_sql.query($@"SELECT SB.ID, SB.ID AS BASLIK_ID, SB.FIS_NO, SB.CARI_ID, SB.BELGE_NO, SB.TARIH, SB.EKLEYEN_TARIHI, SB.TUR, SB.BIREBIR, SB.TOPLAM, CARI.ACIKLAMASI AS CARI
                FROM LANRERO_{firma_kod}_SIPARIS_B AS SB
                LEFT OUTER JOIN LANRERO_{firma_kod}_CARILER AS CARI ON CARI.ID = SB.CARI_ID
                WHERE SB.TUR = @TUR
                    AND SB.AMBAR_ID = (SELECT KUL.DEPO_ID FROM LANRERO_KULLANICILAR AS KUL WHERE KUL.ID = @KULLANICI_ID)
                    AND SB.TARIH >= @dt_from AND SB.TARIH < @dt_to
                    AND EXISTS (SELECT SS.ID FROM LANRERO_{firma_kod}_SIPARIS_S AS SS WHERE SS.BASLIK_ID = SB.ID
                        AND SS.MIKTAR > (SELECT COALESCE(SUM(FS.MIKTAR), 0) FROM LANRERO_{firma_kod}_FSATIR AS FS WHERE FS.SIPARIS_SATIR_ID = SS.ID AND FS.TURU IN (3, 7)))
                ORDER BY SB.TARIH",
                new Dictionary<string, object> {
                    { "@TUR", SATIS ? 1 : 0 },
                    { "@KULLANICI_ID", KULLANICI_ID },
                    { "@dt_from", dt_from.Date },
                    { "@dt_to", dt_to.Date.AddDays(1) } });
            if (result == null)
            {
                return new List<SIPARIS_B_DTO>();
            }
            return result.Select(x => new SIPARIS_B_DTO(x)).ToList();
        }

        /// <summary>
        /// The lines of an order with what receipts and dispatches already took (YM); with
        /// remaining_only, the lines that are done are left out.
        /// </summary>
        public static List<SIPARIS_S_ITEM> get_rows(string firma_kod, int BASLIK_ID, bool remaining_only)
        {
            // YM is measured against the line's own ordered SS.MIKTAR. With remaining_only, a line
            // ordered 10 with YM 10 or more is dropped, while one with YM 6 stays.
            var items = get_rows_(firma_kod, "3, 7", "LANRERO_" + firma_kod + "_SIPARIS_S AS SS", "SS.BASLIK_ID = @BASLIK_ID", "SS.MIKTAR", BASLIK_ID);
            return remaining_only ? items.Where(x => x.YM < x.MIKTAR).ToList() : items;
        }

        /// <summary>
        /// The picking lists assigned to the terminal user: shipment plans still being picked.
        /// </summary>
        public static List<SIPARIS_B_DTO> get_collect(string firma_kod, int KULLANICI_ID, bool TOPLAMA, DateTime dt_from, DateTime dt_to, string s)
        {
            // TOPLAMA is passed through to _SEVKIYAT.get. A non-empty s keeps the plans whose CARI
            // contains it, ignoring case; a null CARI counts as empty and so never matches.
            return _SEVKIYAT.get(firma_kod, KULLANICI_ID, dt_from, dt_to, TOPLAMA)
                .Where(x => String.IsNullOrEmpty(s) || (x.CARI ?? "").Contains(s, StringComparison.OrdinalIgnoreCase))
                .Select(x => new SIPARIS_B_DTO(x)).ToList();
        }

        /// <summary>
        /// The lines of a shipment plan, as the order lines they pick, with what is picked (YM).
        /// </summary>
        public static List<SIPARIS_S_ITEM> get_rows_collect(string firma_kod, int BASLIK_ID)
        {
            // Rows come from the plan table SEVKIYAT_V2_S joined to the order line it refers to.
            // S.BID selects the plan, MIKTAR is the plan's quantity for that line rather than the
            // ordered one, and YM counts only picking rows.
            return get_rows_(firma_kod, "51", $"LANRERO_{firma_kod}_SEVKIYAT_V2_S AS S INNER JOIN LANRERO_{firma_kod}_SIPARIS_S AS SS ON SS.ID = S.SIPARIS_S_ID", "S.BID = @BASLIK_ID", "S.MIKTAR", BASLIK_ID);
        }

        private static List<SIPARIS_S_ITEM> get_rows_(string firma_kod, string TURU, string from_, string where_, string MIKTAR, int BASLIK_ID)
        {
            var items = dbc_sql.query($@"SELECT SS.ID AS SIPARIS_SATIR_ID, SS.AMBAR_ID, SS.BASLIK_ID, SS.ITEM_ID, SS.BIRIM_ID, {MIKTAR} AS MIKTAR,
                    SS.ADET AS Adet, SS.ADET_MIKTAR AS AdetMiktar, SS.BIRIM_FIYAT, SS.TUTAR, SS.KDV_TUTAR, SB.TESLIM_TARIHI,
                    MAL.KODU, MAL.ACIKLAMASI, KAT.ACIKLAMA AS KATEGORI, MB.KODU AS BIRIM, SS.CARPAN1, SS.CARPAN2,
                    BUNDLE.ID AS BUNDLE_ID, BUNDLE.ACIKLAMASI AS BUNDLE, BM.MIKTAR AS BUNDLE_CARPAN,
                    (SELECT COALESCE(SUM(FS.MIKTAR), 0) FROM LANRERO_{firma_kod}_FSATIR AS FS WHERE FS.SIPARIS_SATIR_ID = SS.ID AND FS.TURU IN ({TURU})) AS YM
                FROM {from_}
                LEFT OUTER JOIN LANRERO_{firma_kod}_SIPARIS_B AS SB ON SB.ID = SS.BASLIK_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_MALZEME AS MAL ON MAL.ID = SS.ITEM_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_MALZEME_BIRIMI AS MB ON MB.ID = SS.BIRIM_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_KATEGORI AS KAT ON KAT.ID = MAL.KATEGORI_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_BUNDLE AS BUNDLE ON BUNDLE.ID = SS.BUNDLE_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_BUNDLE_MALZEME AS BM ON BM.BUNDLE_ID = SS.BUNDLE_ID AND BM.MALZEME_ID = SS.ITEM_ID
                WHERE {where_}
                ORDER BY SS.SATIR_NO, SS.ID",
                new Dictionary<string, object> { { "@BASLIK_ID", BASLIK_ID } });
            if (items == null)
            {
                return new List<SIPARIS_S_ITEM>();
            }
            return items.Select(x => new SIPARIS_S_ITEM(x)).ToList();
        }

        /// <summary>
        /// FirstOrDefault of an empty list gives null when no line has this id.
        /// </summary>
        public static SIPARIS_S get_row(string firma_kod, int ID)
        {
            var result = get_rows_s(firma_kod, "SS.ID = @ID", new Dictionary<string, object> { { "@ID", ID } });
            return result.FirstOrDefault();
        }

        public static List<SIPARIS_S> get__all(string firma_kod, int[] IDs)
        {
            var ids = IDs.Where(x => x != 0).Distinct().ToArray();
            if (ids.Length == 0)
            {
                return new List<SIPARIS_S>();
            }
            var parameters = new Dictionary<string, object>();
            for (int i = 0; i < ids.Length; i++)
            {
                parameters.Add("@ID" + i, ids[i]);
            }
            return get_rows_s(firma_kod, $"SS.ID IN ({string.Join(", ", parameters.Keys)})", parameters);
        }

        public static List<SIPARIS_S> get__all(string firma_kod, int BASLIK_ID)
        {
            return get_rows_s(firma_kod, "SS.BASLIK_ID = @BASLIK_ID", new Dictionary<string, object> { { "@BASLIK_ID", BASLIK_ID } });
        }

        /// <summary>
        /// The outer join puts the header's TUR beside each line's columns. where_ is pasted into
        /// the SQL, so its values must come in through parameters.
        /// </summary>
        private static List<SIPARIS_S> get_rows_s(string firma_kod, string where_, Dictionary<string, object> parameters)
        {
            var result = dbc_sql.query($@"SELECT SS.*, SB.TUR FROM LANRERO_{firma_kod}_SIPARIS_S AS SS
                LEFT OUTER JOIN LANRERO_{firma_kod}_SIPARIS_B AS SB ON SB.ID = SS.BASLIK_ID
                WHERE {where_}", parameters);
            if (result == null)
            {
                return new List<SIPARIS_S>();
            }
            return result.Select(x => new SIPARIS_S(x)).ToList();
        }

        /// <summary>
        /// Returns the order's lines with English aliases for order_item_dto, and no line is
        /// filtered out. amount_processed counts receipts and dispatches; KULLANICI_ID plays no
        /// part in the query.
        /// </summary>
        public static List<order_item_dto> get_rows_2(string firma_kod, int KULLANICI_ID, int BASLIK_ID)
        {
            var items = dbc_sql.query($@"SELECT SS.ID AS id, SS.BASLIK_ID AS id_parent, SS.ITEM_ID AS product_id, SS.BIRIM_ID AS unit_id, MB.KODU AS unit,
                    MAL.KODU AS product_code, MAL.ACIKLAMASI AS product_name, KAT.ACIKLAMA AS product_category, SS.MIKTAR AS amount,
                    (SELECT COALESCE(SUM(FS.MIKTAR), 0) FROM LANRERO_{firma_kod}_FSATIR AS FS WHERE FS.SIPARIS_SATIR_ID = SS.ID AND FS.TURU IN (3, 7)) AS amount_processed,
                    SS.CARPAN1 AS factor_1, SS.CARPAN2 AS factor_2, BUNDLE.ID AS bundle_id, BUNDLE.ACIKLAMASI AS bundle_name, BM.MIKTAR AS bundle_factor
                FROM LANRERO_{firma_kod}_SIPARIS_S AS SS
                LEFT OUTER JOIN LANRERO_{firma_kod}_MALZEME AS MAL ON MAL.ID = SS.ITEM_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_MALZEME_BIRIMI AS MB ON MB.ID = SS.BIRIM_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_KATEGORI AS KAT ON KAT.ID = MAL.KATEGORI_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_BUNDLE AS BUNDLE ON BUNDLE.ID = SS.BUNDLE_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_BUNDLE_MALZEME AS BM ON BM.BUNDLE_ID = SS.BUNDLE_ID AND BM.MALZEME_ID = SS.ITEM_ID
                WHERE SS.BASLIK_ID = @BASLIK_ID",
                new Dictionary<string, object> { { "@BASLIK_ID", BASLIK_ID } });
            if (items == null)
            {
                return new List<order_item_dto>();
            }
            return items.Select(x => new order_item_dto(x)).ToList();
        }

        /// <summary>
        /// Returns the date of the customer's newest order as text in entity.dt_format, or null
        /// when the customer has none.
        /// </summary>
        public static string get_customer_last(string firma_kod, int CARI_ID)
        {
            var result = dbc_sql.query($@"SELECT TOP 1 TARIH FROM LANRERO_{firma_kod}_SIPARIS_B WHERE CARI_ID = @CARI_ID ORDER BY TARIH DESC",
                new Dictionary<string, object> { { "@CARI_ID", CARI_ID } });
            if (result == null || result.Count() == 0)
            {
                return null;
            }
            return convert._to_datetime(result.First()["TARIH"]).ToString(entity.dt_format);
        }

        /// <summary>
        /// 1 preparing (nothing dispatched), 2 delivering (part dispatched), 3 delivered (every
        /// line dispatched in full, TURU 7).
        /// </summary>
        public static int get_status(string firma_kod, int ID)
        {
            var result = dbc_sql.query($@"SELECT SS.MIKTAR,
                    (SELECT COALESCE(SUM(FS.MIKTAR), 0) FROM LANRERO_{firma_kod}_FSATIR AS FS WHERE FS.SIPARIS_SATIR_ID = SS.ID AND FS.TURU = 7) AS YM
                FROM LANRERO_{firma_kod}_SIPARIS_S AS SS WHERE SS.BASLIK_ID = @ID",
                new Dictionary<string, object> { { "@ID", ID } });
            // Only dispatches count here. An order without lines, or whose lines have nothing
            // dispatched, is reported as preparing.
            if (result == null || result.Count() == 0 || result.All(x => convert._to_double(x["YM"]) <= 0))
            {
                return 1;
            }
            // Lines ordered 10 and 5 with 10 and 0 dispatched give 2. With 10 and 5 dispatched
            // they give 3, and dispatching more than ordered also counts as done.
            return result.All(x => convert._to_double(x["YM"]) >= convert._to_double(x["MIKTAR"])) ? 3 : 2;
        }
    }
}
