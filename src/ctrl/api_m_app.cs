/*
 * Saves an order sent by the mobile app in two stages. First the line amounts and header totals
 * are computed on the server. Then the header is inserted and its new identity is read back. Each
 * line is then inserted with that identity as BASLIK_ID and a running line number. Both inserts
 * write to tables named by the firm's code, and the header id returned in msg.data is the value
 * the lines share.
 */
using DORROLOR.business;
using DORROLOR.data;
using DORROLOR.db;
using DORROLOR.model;
using DORROLOR.model.dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.ctrl
{
    public class api_m_app
    {
        /// <summary>
        /// Stores an order of the app (a sale, TUR 1) with its priced lines: the header in
        /// LANRERO_{f}_SIPARIS_B, the lines in LANRERO_{f}_SIPARIS_S. data holds the new order's id.
        /// </summary>
        public static msg order_set_do(FIRMA _FIRMA, request_basic req_basic, string lang, KULLANICI user, order_dto_set dto)
        {
            msg _msg = new msg();
            try
            {
                // _FIRMA.KODU also names the LANRERO_{code}_ tables that both inserts write to.
                SIPARIS_B_DTO_CLIENT order = new SIPARIS_B_DTO_CLIENT(_FIRMA.ID, _FIRMA.KODU, dto);
                foreach (var line in order.SATIRS)
                {
                    // Line amounts are recomputed here from quantity and unit price, overwriting
                    // what the DTO carried. For example, MIKTAR 4 at BIRIM_FIYAT 5 gives TUTAR 20,
                    // and with KDV_ORAN 20 the KDV_TUTAR is 20 * 20 / 100 = 4.
                    line.TUTAR = line.MIKTAR * line.BIRIM_FIYAT;
                    line.KDV_TUTAR = line.TUTAR * line.KDV_ORAN / 100;
                }
                // Header totals are sums over the recomputed lines. Lines of 20 (KDV 4) and 30
                // (KDV 6) give TOPLAM 50, KDV_TUTAR 10 and GENEL_TOPLAM 60, and NET_ takes the
                // same 60 since EKSTRALAR_TOPLAMI is written as 0. An order with no lines is
                // stored with all totals 0.
                order.TOPLAM = order.SATIRS.Sum(x => x.TUTAR);
                order.KDV_TUTAR = order.SATIRS.Sum(x => x.KDV_TUTAR);
                order.GENEL_TOPLAM = order.TOPLAM + order.KDV_TUTAR;
                order.NET_ = order.GENEL_TOPLAM;

                // One batch inserts the header and selects SCOPE_IDENTITY(), the id given to that
                // row in this scope. @TARIH fills both TARIH and EKLEYEN_TARIHI, so they hold the
                // same server time. BIREBIR is sent as a bool that is true for any non-zero value,
                // and a null SEVKIAYT_ADRESI becomes NULL.
                var q_out = dbc_sql.query($@"INSERT INTO LANRERO_{_FIRMA.KODU}_SIPARIS_B
                        (FIS_NO, BELGE_NO, ACIKLAMASI, CARI_ID, SEVKIYAT_ID, TARIH, TESLIM_TARIHI, AMBAR_ID, TUR, DOVIZ_ID, BIREBIR, TOPLAM, EKSTRALAR_TOPLAMI, GENEL_TOPLAM, KDV_TUTAR, NET_, EKLEYEN_ID, EKLEYEN_TARIHI)
                        VALUES (@FIS_NO, @BELGE_NO, @ACIKLAMASI, @CARI_ID, @SEVKIYAT_ID, @TARIH, @TESLIM_TARIHI, @AMBAR_ID, @TUR, @DOVIZ_ID, @BIREBIR, @TOPLAM, 0, @GENEL_TOPLAM, @KDV_TUTAR, @NET_, @EKLEYEN_ID, @TARIH);
                        SELECT SCOPE_IDENTITY();",
                    new Dictionary<string, object> {
                        { "@FIS_NO", order.FIS_NO }, { "@BELGE_NO", order.BELGE_NO }, { "@ACIKLAMASI", order.ACIKLAMASI },
                        { "@CARI_ID", order.CARI_ID }, { "@SEVKIYAT_ID", (object)order.SEVKIAYT_ADRESI ?? DBNull.Value },
                        { "@TARIH", DateTime.Now }, { "@TESLIM_TARIHI", order.TESLIM_TARIHI }, { "@AMBAR_ID", order.AMBAR_ID },
                        { "@TUR", order.TUR }, { "@DOVIZ_ID", order.DOVIZ_ID }, { "@BIREBIR", order.BIREBIR != 0 },
                        { "@TOPLAM", order.TOPLAM }, { "@GENEL_TOPLAM", order.GENEL_TOPLAM }, { "@KDV_TUTAR", order.KDV_TUTAR },
                        { "@NET_", order.NET_ }, { "@EKLEYEN_ID", user.ID } });
                // Without a returned row the header id is unknown, so no line is written and the
                // caller gets a failure.
                if (q_out == null || q_out.FirstOrDefault() == null)
                {
                    _msg.str = "Server Error!";
                    return _msg;
                }
                // SCOPE_IDENTITY() comes back as a numeric value in the first column of the first
                // row, so it goes through convert._to_int to become the id that every line points
                // to.
                int BASLIK_ID = convert._to_int(q_out.First().Values.First());

                int SATIR_NO = 1;
                foreach (var line in order.SATIRS)
                {
                    // The unit's factors are copied onto each line. When the unit is not found,
                    // both default to 1, so the line quantity counts as main units.
                    MALZEME_BIRIMI c = _MALZEME_BIRIMI.get_(_FIRMA.KODU, line.BIRIM_ID);
                    // One insert per line, all after the header exists. YUKLENEN_MIKTAR starts at
                    // 0, and every line takes the header's AMBAR_ID and TESLIM_TARIHI instead of
                    // values of its own.
                    dbc_sql.set($@"INSERT INTO LANRERO_{_FIRMA.KODU}_SIPARIS_S
                            (BASLIK_ID, ITEM_ID, BIRIM_ID, MIKTAR, YUKLENEN_MIKTAR, SATIR_NO, CARPAN1, CARPAN2, AMBAR_ID, BIRIM_FIYAT, INDIRIM_TURU, INDIRIM, KDV_ORAN, KDV_TUTAR, TUTAR, ADET, ADET_MIKTAR, TESLIM_TARIHI)
                            VALUES (@BASLIK_ID, @ITEM_ID, @BIRIM_ID, @MIKTAR, 0, @SATIR_NO, @CARPAN1, @CARPAN2, @AMBAR_ID, @BIRIM_FIYAT, @INDIRIM_TURU, @INDIRIM, @KDV_ORAN, @KDV_TUTAR, @TUTAR, @ADET, @ADET_MIKTAR, @TESLIM_TARIHI)",
                        new parameter { name = "@BASLIK_ID", value = BASLIK_ID },
                        new parameter { name = "@ITEM_ID", value = line.ITEM_ID },
                        new parameter { name = "@BIRIM_ID", value = line.BIRIM_ID },
                        new parameter { name = "@MIKTAR", value = line.MIKTAR },
                        new parameter { name = "@SATIR_NO", value = SATIR_NO++ },
                        new parameter { name = "@CARPAN1", value = c != null ? c.CARPAN1 : 1 },
                        new parameter { name = "@CARPAN2", value = c != null ? c.CARPAN2 : 1 },
                        new parameter { name = "@AMBAR_ID", value = order.AMBAR_ID },
                        new parameter { name = "@BIRIM_FIYAT", value = line.BIRIM_FIYAT },
                        new parameter { name = "@INDIRIM_TURU", value = line.INDIRIM_TURU },
                        new parameter { name = "@INDIRIM", value = line.INDIRIM },
                        new parameter { name = "@KDV_ORAN", value = line.KDV_ORAN },
                        new parameter { name = "@KDV_TUTAR", value = line.KDV_TUTAR },
                        new parameter { name = "@TUTAR", value = line.TUTAR },
                        new parameter { name = "@ADET", value = line.ADET },
                        new parameter { name = "@ADET_MIKTAR", value = line.ADET_MIKTAR },
                        new parameter { name = "@TESLIM_TARIHI", value = order.TESLIM_TARIHI });
                }

                _msg.success = true;
                _msg.data = BASLIK_ID.ToString();
                return _msg;
            }
            catch (Exception e)
            {
                // Any exception from building, inserting or looking up units ends here. The
                // details go only to the console, and the caller sees a generic message.
                Console.WriteLine(e);
                _msg.str = "Server Error!";
                return _msg;
            }
        }
    }
}
