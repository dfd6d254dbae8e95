/*
 * Reads and updates shipment headers (the _SEVKIYAT_V2_B table) and their rows (_SEVKIYAT_V2_S) in
 * per-company tables whose names are built from firma_kod. Each query is interpolated SQL run
 * through dbc_sql.query, and each returned row is mapped into a model object. A header carries a
 * lock (KILIT, KILIT_USER_ID) and a collection state (TOPLAMA_DURUMU): lock_ sets the lock and
 * releases it later, check_lock reports it, and update writes the state computed by
 * get_collect_state_ while clearing the lock. get_rows and get_collect_state_ share one row-query
 * shape and then run a remaining-quantity query for each row.
 */
using DORROLOR.model;
using DORROLOR.db;
using DORROLOR.business;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORROLOR.model.dto;

namespace DORROLOR.data
{
    public class _SEVKIYAT
    {
        /// <summary>
        /// Lists headers dated from dt_from up to dt_to plus two days. With TOPLAMA true it takes
        /// headers in state 0 or 1 whose TERMINAL_PERSONELI is this user, and joins the user who
        /// holds the lock. Otherwise it takes state 2 headers where a row's first type-52 FSATIR
        /// line is in the user's depot, and joins the given user.
        /// </summary>
        public static List<SEVKIYAT_B_DTO> get(string firma_kod, int KULLANICI_ID, DateTime dt_from, DateTime dt_to, bool TOPLAMA)
        {
            string whr_KUL = "";
            string whr_ = "";
            string[] arr;
            if (TOPLAMA)
            {
                whr_KUL = $"KUL.ID = B.KILIT_USER_ID ";
                whr_ = $"AND B.TERMINAL_PERSONELI = {KULLANICI_ID}";
                arr = new string[] { "0", "1" };
            }
            else
            {
                whr_KUL = $"KUL.ID = {KULLANICI_ID}";
                whr_ = $"AND KUL.DEPO_ID IN (SELECT TOP(1) FS.AMBAR_ID " +
                    $" FROM LANRERO_{ firma_kod }_FSATIR AS FS WHERE FS.SEVK_SATIR_ID = S.ID AND FS.TURU = 52)";
                arr = new string[] { "2" };
            }

            // DISTINCT drops the copies that joining a header to its rows creates, but a header
            // whose rows name different customers still appears once per customer. With dt_to on
            // the 10th, AddDays(2) lets headers dated up to the 12th through.
            string sql = $@"select DISTINCT B.ID AS BASLIK_ID, B.*, CARI.ACIKLAMASI AS CARI, AM.ADRESLEMELI_TAKIP, KUL.UNVAN AS KILIT_USER
                From LANRERO_{ firma_kod }_SEVKIYAT_V2_B AS B
                LEFT OUTER JOIN LANRERO_AMBARLAR AS AM ON AM.ID = B.AMBAR_ID
                LEFT OUTER JOIN LANRERO_{ firma_kod }_SEVKIYAT_V2_S AS S ON S.BID = B.ID
                LEFT OUTER JOIN LANRERO_{ firma_kod }_CARILER AS CARI ON CARI.ID = S.CARI_ID    
                LEFT OUTER JOIN LANRERO_KULLANICILAR AS KUL ON {whr_KUL}            
                WHERE 
                    B.TARIH >= '{dt_from.ToString(entity.date_format)}' AND B.TARIH <= '{dt_to.AddDays(2).ToString(entity.date_format)}'
                    AND B.TOPLAMA_DURUMU IN ({string.Join(",", arr)})
                    {whr_};";
            var result = dbc_sql.query(sql);
            // Every column value is turned into a string before the DTO reads it, so DBNull values
            // arrive as empty strings.
            var items = result
                .Select(x => new SEVKIYAT_B_DTO(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();
            return items;
        }

        /// <summary>
        /// Loads one header by ID together with the CARI_ID of its rows, using only the first
        /// joined row when there are several, and returns null when the ID matches nothing.
        /// </summary>
        public static SEVKIYAT_B get_(string firma_kod, int ID)
        {
            var result = dbc_sql.query(
                $@"
                SELECT S.CARI_ID, B.* 
                FROM LANRERO_{ firma_kod }_SEVKIYAT_V2_B AS B
                LEFT OUTER JOIN LANRERO_{ firma_kod }_SEVKIYAT_V2_S AS S ON S.BID = B.ID
                WHERE B.ID = { ID }")
                .FirstOrDefault();

            if (result == null)
            {
                return null;
            }
            var item = new SEVKIYAT_B(result.ToDictionary(x => x.Key, x => x.Value.ToString()));
            return item;
        }

        /// <summary>
        /// Returns the ID of the shipment row made for an order row, or null when there is none; if
        /// several rows point to the same order row, the first one returned is used.
        /// </summary>
        public static int? get__id_(string firma_kod, int SIPARIS_SATIR_ID)
        {
            var items = dbc_sql.query($@"SELECT * FROM LANRERO_{ firma_kod }_SEVKIYAT_V2_S WHERE SIPARIS_S_ID = { SIPARIS_SATIR_ID };");
            if (items == null || items.Count() == 0)
            {
                return null;
            }

            var result = new SEVKIYAT_S(items.First().ToDictionary(x => x.Key, x => x.Value.ToString())).ID;
            return result;
        }

        /// <summary>
        /// Same lookup as get__id_, but returns the header ID of the matching shipment row.
        /// </summary>
        public static int? get__bid_(string firma_kod, int SIPARIS_SATIR_ID)
        {
            var items = dbc_sql.query($@"SELECT * FROM LANRERO_{ firma_kod }_SEVKIYAT_V2_S WHERE SIPARIS_S_ID = { SIPARIS_SATIR_ID };");
            if (items == null || items.Count() == 0)
            {
                return null;
            }
            var result = new SEVKIYAT_S(items.First().ToDictionary(x => x.Key, x => x.Value.ToString())).BASLIK_ID;
            return result;
        }

        /// <summary>
        /// Returns the rows of one header with item, unit, category and bundle details, plus YM,
        /// the summed FSATIR quantity of the line types listed in type. type goes through int_list
        /// before it is placed in the SQL.
        /// </summary>
        public static List<SEVKIYAT_S_ITEM> get_rows(string firma_kod, int BASLIK_ID, string type)
        {
            var items = dbc_sql.query(
                $@"SELECT S.ID, S.SIPARIS_S_ID AS SIPARIS_SATIR_ID, SS.AMBAR_ID, S.BID AS BASLIK_ID, S.MIKTAR, S.BIRIM_ID, S.URUN_ID AS ITEM_ID, 
                    MAL.KODU, MAL.ACIKLAMASI, KAT.ACIKLAMA AS KATEGORI,
                    BUNDLE.ID AS BUNDLE_ID, BUNDLE.ACIKLAMASI AS BUNDLE,
                    BM.MIKTAR AS BUNDLE_CARPAN,
                    MB.KODU AS BIRIM, MB.CARPAN1, MB.CARPAN2,
                    (SELECT COALESCE(SUM(MIKTAR), 0) FROM LANRERO_{ firma_kod }_FSATIR WHERE SEVK_SATIR_ID = S.ID AND TURU IN ({ int_list(type) })) AS YM
                From LANRERO_{ firma_kod }_SEVKIYAT_V2_S AS S
                LEFT OUTER JOIN LANRERO_{ firma_kod }_SIPARIS_S AS SS ON SS.ID = S.SIPARIS_S_ID
                LEFT OUTER JOIN LANRERO_{ firma_kod }_MALZEME AS MAL ON MAL.ID = S.URUN_ID
                LEFT OUTER JOIN LANRERO_{ firma_kod }_MALZEME_BIRIMI AS MB ON MB.ID = S.BIRIM_ID
                LEFT OUTER JOIN LANRERO_{firma_kod }_KATEGORI AS KAT ON MAL.KATEGORI_ID = KAT.ID
                LEFT OUTER JOIN LANRERO_{ firma_kod }_BUNDLE_MALZEME AS BM ON BM.BUNDLE_ID = SS.BUNDLE_ID AND BM.MALZEME_ID = S.URUN_ID
                LEFT OUTER JOIN LANRERO_{ firma_kod }_BUNDLE AS BUNDLE ON BUNDLE.ID = BM.BUNDLE_ID
                WHERE S.BID = { BASLIK_ID }
                GROUP BY S.BID, S.SIPARIS_S_ID, S.ID, SS.AMBAR_ID, SS.BASLIK_ID, S.MIKTAR, S.BIRIM_ID, S.URUN_ID, 
                    MAL.KODU, MAL.ACIKLAMASI, KAT.ACIKLAMA,
                    BUNDLE.ID, BUNDLE.ACIKLAMASI,
                    BM.MIKTAR, SS.CARPAN1, SS.CARPAN2,
                    MB.KODU, MB.CARPAN1, MB.CARPAN2, MB.CARPAN1 , MB.CARPAN2");
            if (items == null || items.Count() == 0)
            {
                return new List<SEVKIYAT_S_ITEM>();
            }

            List<SEVKIYAT_S_ITEM> list = new List<SEVKIYAT_S_ITEM>();

            var list_ = items.Select(x => new SEVKIYAT_S_ITEM(x)).ToList();

            // Only the exact string "7" skips the filter; any other value, including a list such
            // as "7,8", sends each row through the remaining-quantity check below.
            if (type == "7")
            {
                return list_;
            }

            foreach (var s in list_)
            {
                // The remainder is the order row's MIKTAR times its two multipliers, minus half
                // the summed FSATIR quantity times its multipliers. For example, 10×1×1 with
                // FSATIR lines summing to 8 gives 10 - 8/2 = 6.
                var result = dbc_sql.query($@"SELECT COALESCE( 
                                        (SS.MIKTAR * SS.CARPAN1 * SS.CARPAN2) - SUM(FS.MIKTAR * FS.CARPAN1 * FS.CARPAN2) / 2, 
                                        NULL)
                                FROM LANRERO_{firma_kod}_SIPARIS_S AS SS 
                                LEFT OUTER JOIN LANRERO_{firma_kod}_FSATIR AS FS ON FS.SEVK_SATIR_ID = { s.ID }
                                WHERE SS.ID = { s.SIPARIS_SATIR_ID }
                                GROUP BY SS.ID, SS.ITEM_ID, SS.BIRIM_ID, SS.MIKTAR, SS.CARPAN1, SS.CARPAN2");

                // A row is kept when no result comes back, when the value is NULL (no FSATIR
                // lines, so the SUM is NULL), or when the remainder is positive. A row whose
                // remainder is zero or below is dropped.
                string s_d = result.FirstOrDefault()?.Values.FirstOrDefault()?.ToString();
                if (String.IsNullOrEmpty(s_d) || convert._to_double(s_d) > 0)
                {
                    list.Add(s);
                }
            }
            return list;
        }

        /// <summary>
        /// Reparses each comma-separated entry as an int, so "52, 7" becomes "52,7". An empty or
        /// non-numeric entry throws FormatException, and a null value throws before any query runs.
        /// </summary>
        private static string int_list(string value)
        {
            return string.Join(",", value.Split(',').Select(x => int.Parse(x.Trim())));
        }

        /// <summary>
        /// Returns a msg whose first argument is true only when the header exists and
        /// SEVKIYAT_B_DTO reads its KILIT as unset. A missing header gives false with empty text. A
        /// locked header gives false with the lock holder's name followed by the text from
        /// _languages.val.
        /// </summary>
        public static msg check_lock(string firma_kod, int ID, string lang)
        {
            msg m = new msg(false, "", "", "", 0);

            var details = dbc_sql.query(
                $@"select DISTINCT B.ID AS BASLIK_ID, B.*, CARI.ACIKLAMASI AS CARI, AM.ADRESLEMELI_TAKIP, KUL.UNVAN AS KILIT_USER
                    From LANRERO_{firma_kod}_SEVKIYAT_V2_B AS B
                    LEFT OUTER JOIN LANRERO_AMBARLAR AS AM ON AM.ID = B.AMBAR_ID
                    LEFT OUTER JOIN LANRERO_{firma_kod}_SEVKIYAT_V2_S AS S ON S.BID = B.ID
                    LEFT OUTER JOIN LANRERO_{firma_kod}_CARILER AS CARI ON CARI.ID = S.CARI_ID
                    LEFT OUTER JOIN LANRERO_KULLANICILAR AS KUL ON KUL.ID = B.KILIT_USER_ID
                    WHERE B.ID = { ID }");

            if (details == null || details.Count() == 0)
            {
                return new msg(false, "", "", "", 0);
            }
            var mdl = new SEVKIYAT_B_DTO(details.First().ToDictionary(x => x.Key, x => x.Value.ToString()));

            if (mdl.KILIT)
            {
                return new msg(false, mdl.KILIT_USER + _languages.val(lang, " is working on this item!"), "", "", 0);
            }
            return new msg(true, "", "", "", 0);
        }

        /// <summary>
        /// Computes the state that update stores. It returns -1 when the header has no rows, 2 when
        /// every row's remainder is zero or below, and 1 when only some rows are at or below zero
        /// or when a positive remainder is smaller than the row's MIKTAR; otherwise it returns 0.
        /// For example, three rows with remainders 0, 3 (MIKTAR 5) and NULL give item_count_0 = 1,
        /// so the result is 1.
        /// </summary>
        public static int get_collect_state_(string firma_kod, int BASLIK_ID)
        {
            var items = dbc_sql.query(
                $@"SELECT S.ID, S.SIPARIS_S_ID AS SIPARIS_SATIR_ID, SS.AMBAR_ID, S.BID AS BASLIK_ID, S.MIKTAR, S.BIRIM_ID, S.URUN_ID AS ITEM_ID, 
                    MAL.KODU, MAL.ACIKLAMASI, KAT.ACIKLAMA AS KATEGORI,
                    BUNDLE.ID AS BUNDLE_ID, BUNDLE.ACIKLAMASI AS BUNDLE,
                    BM.MIKTAR AS BUNDLE_CARPAN,
                    MB.KODU AS BIRIM, MB.CARPAN1, MB.CARPAN2,
                    COALESCE(SUM(FS.MIKTAR/2), 0) AS YM
                From LANRERO_{firma_kod}_SEVKIYAT_V2_S AS S
                LEFT OUTER JOIN LANRERO_{firma_kod}_FSATIR AS FS ON FS.SEVK_SATIR_ID = S.ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_SIPARIS_S AS SS ON SS.ID = S.SIPARIS_S_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_MALZEME AS MAL ON MAL.ID = S.URUN_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_MALZEME_BIRIMI AS MB ON MB.ID = S.BIRIM_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_KATEGORI AS KAT ON MAL.KATEGORI_ID = KAT.ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_BUNDLE_MALZEME AS BM ON BM.ID = SS.BUNDLE_ID
                LEFT OUTER JOIN LANRERO_{firma_kod}_BUNDLE AS BUNDLE ON BUNDLE.ID = BM.BUNDLE_ID
                WHERE S.BID = {BASLIK_ID}
                GROUP BY S.BID, S.SIPARIS_S_ID, S.ID, SS.AMBAR_ID, SS.BASLIK_ID, S.MIKTAR, S.BIRIM_ID, S.URUN_ID, 
                    MAL.KODU, MAL.ACIKLAMASI, KAT.ACIKLAMA,
                    BUNDLE.ID, BUNDLE.ACIKLAMASI,
                    BM.MIKTAR, FS.CARPAN1, FS.CARPAN2, SS.CARPAN1, SS.CARPAN2,
                    MB.KODU, MB.CARPAN1, MB.CARPAN2, MB.CARPAN1 , MB.CARPAN2");
            if (items == null || items.Count() == 0)
            {
                return -1;
            }

            var items_ = items.Select(x => new SEVKIYAT_S_ITEM(x)).ToList();

            int item_count = items_.Count();
            int item_count_0 = 0;
            int toplam__ = 0;

            foreach (var i in items_)
            {
                // In this query the multipliers come from the unit of the FSATIR lines and the
                // base is the shipment row's own MIKTAR. A row with no FSATIR lines gives NULL and
                // counts toward no state.
                string query__ = $@"SELECT COALESCE( 
                                        (SS.MIKTAR * MB.CARPAN1 * MB.CARPAN2) - SUM(FS.MIKTAR * FS.CARPAN1 * FS.CARPAN2) / 2, 
                                        NULL)
                                FROM LANRERO_{firma_kod}_SEVKIYAT_V2_S AS SS 
                                LEFT OUTER JOIN LANRERO_{firma_kod}_FSATIR AS FS ON FS.SEVK_SATIR_ID = SS.ID 
                                LEFT OUTER JOIN LANRERO_{firma_kod}_MALZEME_BIRIMI AS MB ON FS.BIRIM_ID = MB.ID
                                WHERE SS.ID = { i.ID }
                                GROUP BY SS.ID, SS.BIRIM_ID, SS.MIKTAR, MB.CARPAN1, MB.CARPAN2";

                var result = dbc_sql.query(query__);

                // The grouped query filters on an ID taken from the rows read above, so a first
                // result row is read without a null check.
                var query_ = result.FirstOrDefault().Values;

                object o_d = query_.FirstOrDefault();

                if (o_d != null && !(o_d is DBNull))
                {
                    double d = convert._to_double(o_d);
                    if (d <= 0)
                    {
                        item_count_0 = item_count_0 + 1;
                    }
                    else if (d < i.MIKTAR)
                    {
                        toplam__ = 1;
                    }
                }
            }
            // All rows at or below zero gives 2. Otherwise, any row at or below zero gives 1,
            // whatever the loop set.
            if (item_count == item_count_0)
            {
                toplam__ = 2;
            }
            else if (item_count_0 > 0)
            {
                toplam__ = 1;
            }

            return toplam__;
        }

        /// <summary>
        /// Sets the lock for this user at once. Because the method returns void, callers cannot
        /// await it; control goes back to them at the await, and the release runs 1,200,000 ms
        /// (twenty minutes) later.
        /// </summary>
        public static async void lock_(string firma_kod, int KULLANICI_ID, int ID)
        {
            dbc_sql.query(
                $@"UPDATE LANRERO_{firma_kod}_SEVKIYAT_V2_B SET KILIT = 1, KILIT_USER_ID = {KULLANICI_ID} WHERE ID = {ID}");
            await Task.Delay(1_200_000);
            // Only a lock that this user still holds is released, not one taken since by another user.
            dbc_sql.query($@"UPDATE LANRERO_{firma_kod}_SEVKIYAT_V2_B SET KILIT = 0, KILIT_USER_ID = NULL WHERE ID = @ID AND KILIT_USER_ID = @KULLANICI_ID",
                new Dictionary<string, object> { { "@ID", ID }, { "@KULLANICI_ID", KULLANICI_ID } });
        }

        /// <summary>
        /// Writes state 3, a value that get_collect_state_ never produces, and leaves the lock as
        /// it is.
        /// </summary>
        public static void set_as_shipped(string firma_kod, int ID)
        {
            dbc_sql.query(
                $@"UPDATE LANRERO_{firma_kod}_SEVKIYAT_V2_B SET TOPLAMA_DURUMU = 3 WHERE ID = {ID}");
        }
        /// <summary>
        /// Clears the lock whichever user holds it, unlike the delayed release in lock_.
        /// </summary>
        public static void unlock_(string firma_kod, int ID)
        {
            dbc_sql.query($@"UPDATE LANRERO_{firma_kod}_SEVKIYAT_V2_B SET KILIT = 0, KILIT_USER_ID = NULL WHERE ID = { ID }");
        }

        /// <summary>
        /// Writes the recomputed state and clears the lock in one statement; for a header with no
        /// rows, the -1 from get_collect_state_ is written as it is.
        /// </summary>
        public static void update(string firma_kod, int ID)
        {
            int toplam_ = get_collect_state_(firma_kod, ID);
            dbc_sql.query($@"UPDATE LANRERO_{firma_kod}_SEVKIYAT_V2_B SET TOPLAMA_DURUMU = {toplam_}, KILIT = 0, KILIT_USER_ID = NULL WHERE ID = { ID }");
        }
    }
}
