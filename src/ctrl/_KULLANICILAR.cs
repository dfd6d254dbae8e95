/*
 * Reads and updates user rows in LANRERO_KULLANICILAR and runs per-company staff reports over
 * company-specific tables and views. Login finds an active user by name and password, reads the
 * firm title through a join and the warehouse through data._AMBARLAR, and returns a model.user
 * carrying a token from stringify.token. Password reset takes two steps: forget stores a random
 * code under the user's ID in model.entity.user_reset_password_codes, and reset must receive that
 * code before the password changes and the code is removed. Each report first runs a grouped count
 * query to set n, then fetches one page with OFFSET and FETCH.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MyLibrary;
using System.Text.RegularExpressions;
using DORROLOR.db;
using DORROLOR.data;
using DORROLOR.model;

using Newtonsoft.Json;

using DORROLOR.business;
using DORROLOR.model.dto;

namespace DORROLOR.ctrl
{
    public class _KULLANICILAR
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal. null stays
        /// null, which concatenation then turns into an empty literal.
        /// </summary>
        private static string sql_text(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private static string sql_name(string value)
        {
            // Keeps only ASCII letters, digits and underscore, for values that become part of a
            // table or view name rather than a literal.
            return value == null ? null : Regex.Replace(value, "[^A-Za-z0-9_]", "");
        }

        /// <summary>
        /// Matches the credentials exactly as given, without transforming them, and only against
        /// active rows (DURUMU = 1). No match returns null.
        /// </summary>
        public static model.user login_terminal(string username, string pwd)
        {
            #region KULLANICILAR
            List<Dictionary<string, object>> res_KULLANICILAR = dbc_sql.query("select * From [LANRERO_KULLANICILAR] WHERE KULLANICI_ADI = '" + sql_text(username) + "' AND SIFRESI = '" + sql_text(pwd) + "' AND DURUMU = 1");

            if (res_KULLANICILAR == null || res_KULLANICILAR.Count == 0)
            {
                return null;
            }
            else
            {
                KULLANICI KULLANICI = new KULLANICI(res_KULLANICILAR.First());

                // The join supplies FIRMA_UNVANI for the user's firm. The user is expected to have
                // a firm row, since the result is indexed directly below.
                Dictionary<string, object> res_FIRMALAR = dbc_sql.query(string.Format("select * From LANRERO_KULLANICILAR AS K INNER JOIN LANRERO_FIRMALAR AS F ON F.ID = FIRMA_ID WHERE K.ID = '{0}'", KULLANICI.ID)).FirstOrDefault();

                // DEPO_ID picks the warehouse whose description and ADRESLEMELI_TAKIP flag go into
                // the returned user.
                var ambar = data._AMBARLAR.get_(KULLANICI.DEPO_ID);
                string stok_depo = ambar.ACIKLAMASI;
                bool adres_sayimi = ambar.ADRESLEMELI_TAKIP;

                model.user result = new model.user(KULLANICI.ID, KULLANICI.UNVAN, res_FIRMALAR["FIRMA_UNVANI"].ToString(), stok_depo, adres_sayimi, business.stringify.token(KULLANICI.ID), KULLANICI.CARI_ID, KULLANICI.MAIL_ADRESI, KULLANICI.AVATAR, KULLANICI.TURU, KULLANICI.ADMIN_);

                return result;
            }
            #endregion
        }
        public static model.user login(string username, string pwd, int type)
        {
            #region KULLANICILAR

            List<Dictionary<string, object>> res_KULLANICILAR = dbc_sql.query("select * From [LANRERO_KULLANICILAR] WHERE KULLANICI_ADI = '" + sql_text(username) + "' AND SIFRESI = '" + sql_text(pwd) + "' AND DURUMU = 1");

            if (res_KULLANICILAR == null || res_KULLANICILAR.Count == 0)
            {
                // When the raw credentials match nothing, both are run through
                // MyCrypto.Instance.SifreUygula, each with its own second argument, and the lookup
                // is repeated. Users stored in either raw or transformed form can therefore log
                // in.
                username = MyCrypto.Instance.SifreUygula(username, "LANRERO_%");
                pwd = MyCrypto.Instance.SifreUygula(pwd, "LANRERO_@");

                res_KULLANICILAR = dbc_sql.query("select * From [LANRERO_KULLANICILAR] WHERE KULLANICI_ADI = '" + sql_text(username) + "' AND SIFRESI = '" + sql_text(pwd) + "' AND DURUMU = 1");

                if (res_KULLANICILAR == null || res_KULLANICILAR.Count == 0)
                {
                    return null;
                }
            }

            // From here the user is built as in login_terminal: firm title, warehouse details and
            // a process-bound token.
            KULLANICI KULLANICI = new KULLANICI(res_KULLANICILAR.First());

            Dictionary<string, object> res_FIRMALAR = dbc_sql.query(string.Format("select * From LANRERO_KULLANICILAR AS K INNER JOIN LANRERO_FIRMALAR AS F ON F.ID = FIRMA_ID WHERE K.ID = '{0}'", KULLANICI.ID)).FirstOrDefault();

            var ambar = data._AMBARLAR.get_(KULLANICI.DEPO_ID);
            string stok_depo = ambar.ACIKLAMASI;
            bool adres_sayimi = ambar.ADRESLEMELI_TAKIP;

            model.user result = new model.user(KULLANICI.ID, KULLANICI.UNVAN, res_FIRMALAR["FIRMA_UNVANI"].ToString(), stok_depo, adres_sayimi, business.stringify.token(KULLANICI.ID), KULLANICI.CARI_ID, KULLANICI.MAIL_ADRESI, KULLANICI.AVATAR, KULLANICI.TURU, KULLANICI.ADMIN_);

            return result;
            #endregion
        }
        public static string forget(string email)
        {
            #region KULLANICILAR
            // Returns null when no active user has this address. If several users share it, the
            // first row gets the code.
            List<Dictionary<string, object>> res_KULLANICILAR = dbc_sql.query("select * From [LANRERO_KULLANICILAR] WHERE MAIL_ADRESI = '" + sql_text(email) + "' AND DURUMU = 1");

            if (res_KULLANICILAR == null || res_KULLANICILAR.Count == 0)
            {
                return null;
            }
            else
            {
                KULLANICI KULLANICI = new KULLANICI(res_KULLANICILAR.First());

                string reset_code = business.stringify.reset_code();
                model.entity.user_reset_password_codes.Add(KULLANICI.ID, reset_code);

                return reset_code;
            }
            #endregion
        }

        public static bool reset(string email, string password, string code)
        {
            #region KULLANICILAR
            List<Dictionary<string, object>> res_KULLANICILAR = dbc_sql.query("select * From [LANRERO_KULLANICILAR] WHERE MAIL_ADRESI = '" + sql_text(email) + "' AND DURUMU = 1");

            if (res_KULLANICILAR == null || res_KULLANICILAR.Count == 0)
                return false;

            KULLANICI KULLANICI = new KULLANICI(res_KULLANICILAR.First());

            // A missing or different code makes reset fail without touching the stored code, so a
            // mistyped code can be tried again.
            if (!model.entity.user_reset_password_codes.Any(x => x.Key == KULLANICI.ID))
                return false;

            string system_code = model.entity.user_reset_password_codes.First(x => x.Key == KULLANICI.ID).Value;

            if (system_code != code)
                return false;

            string enc_password = password;

            // Terminal users keep the password as given, the form login_terminal compares against.
            // Other users get the same transformation that login's retry applies to passwords.
            if (KULLANICI.TURU != (int)entity.enum_users_type.terminal)
            {
                enc_password = MyCrypto.Instance.SifreUygula(enc_password, "LANRERO_@");
            }

            // The password goes in as a parameter, and the int ID can only add digits to the text.
            dbc_sql.set(string.Format("UPDATE [LANRERO_KULLANICILAR] SET SIFRESI = @password WHERE ID = {0}", KULLANICI.ID), new parameter()
            {
                name = "@password",
                value = enc_password
            });

            // The code is removed only after the update, so each code serves one successful reset.
            model.entity.user_reset_password_codes.Remove(KULLANICI.ID);

            return true;

            #endregion
        }

        public static KULLANICI get_(int ID)
        {
            #region KULLANICILAR
            // Returns the first row with this ID as a KULLANICI, or null when there is none.
            List<Dictionary<string, object>> res_KULLANICILAR = dbc_sql.query(string.Format("select * From [LANRERO_KULLANICILAR] WHERE ID = '{0}'", ID));

            if (res_KULLANICILAR == null || res_KULLANICILAR.Count == 0)
            {
                return null;
            }
            else
            {
                KULLANICI KULLANICI = new KULLANICI(res_KULLANICILAR.First());

                return KULLANICI;
            }
            #endregion
        }

        public static List<user> get_terminal(int company_id)
        {
            #region KULLANICILAR
            // Selects users of type 1 in the company. The left join keeps users whose DEPO_ID
            // matches no warehouse.
            List<Dictionary<string, object>> res = dbc_sql.query(string.Format(@"
                select KUL.*, AM.ACIKLAMASI AS DEPO 
                From LANRERO_KULLANICILAR AS KUL
                LEFT OUTER JOIN LANRERO_AMBARLAR AS AM ON AM.ID = KUL.DEPO_ID
                WHERE TURU = 1 AND KUL.FIRMA_ID = {0}", company_id));

            return res.Select(x => new user(convert._to_int(x["ID"]), x["UNVAN"].ToString(), x["DEPO"].ToString())).ToList();
            #endregion
        }

        /// <summary>
        /// Runs a separate UPDATE for each key present and ignores keys other than name, email,
        /// password and avatar. A customer can change only the password and avatar, and any
        /// exception makes the result false.
        /// </summary>
        public static bool set(int ID, Dictionary<string, string> parameters, bool is_customer)
        {
            try
            {
                if (!is_customer)
                {
                    if (parameters.ContainsKey("name"))
                    {
                        dbc_sql.set(string.Format("UPDATE LANRERO_KULLANICILAR SET UNVAN = @name WHERE ID = {0}", ID), new parameter()
                        {
                            name = "@name",
                            value = parameters["name"]
                        });
                    }

                    if (parameters.ContainsKey("email"))
                    {
                        dbc_sql.set(string.Format("UPDATE LANRERO_KULLANICILAR SET MAIL_ADRESI = @email WHERE ID = {0}", ID), new parameter()
                        {
                            name = "@email",
                            value = parameters["email"]
                        });
                    }
                }

                if (parameters.ContainsKey("password"))
                {
                    // Setting a password also zeroes login_last_failed_count. The value is written
                    // exactly as received.
                    dbc_sql.set(string.Format("UPDATE LANRERO_KULLANICILAR SET SIFRESI = @password, login_last_failed_count = 0 WHERE ID = {0}", ID), new parameter()
                    {
                        name = "@password",
                        value = parameters["password"]
                    });
                }

                // An avatar value of six characters or fewer is skipped.
                if (parameters.ContainsKey("avatar") && parameters["avatar"].Length > 6)
                {
                    string avatar = parameters["avatar"];

                    dbc_sql.set(string.Format("UPDATE LANRERO_KULLANICILAR SET avatar = @avatar WHERE ID = {0}", ID), new parameter()
                    {
                        name = "@avatar",
                        value = avatar
                    });
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static List<report_personnel_doner> report_orders_sales_dep(string firma_kod, int skip, int take, DateTime dt_start, DateTime dt_end, out int n)
        {
            // firma_kod is passed through sql_name because it becomes part of three table names,
            // such as LANRERO_{code}_SIPARIS_B.
            firma_kod = sql_name(firma_kod);

            // The count groups by UNVAN, so it returns one row per staff member, and n becomes
            // that row count: the total the pager needs. It can join raw lines because only the
            // number of groups matters here.
            List<Dictionary<string, object>> res_count = dbc_sql.query(string.Format(@"
                SELECT COUNT(*)
                From LANRERO_KULLANICILAR AS KUL
                LEFT OUTER JOIN LANRERO_{0}_SIPARIS_B AS SB ON SB.EKLEYEN_ID = KUL.ID
                LEFT OUTER JOIN LANRERO_{1}_SIPARIS_S AS SS ON SS.BASLIK_ID = SB.ID
                LEFT OUTER JOIN LANRERO_{2}_FSATIR AS FS ON FS.SIPARIS_BASLIK_ID = SB.ID
                WHERE KUL.TURU IN (1, 2) AND ADMIN_ = 0 AND KUL.CARI_ID = 0 AND SB.TUR = 1
                    AND CONVERT(DATE, SB.TARIH) BETWEEN CONVERT(DATE, '{3}') AND CONVERT(DATE, '{4}')
                GROUP BY KUL.UNVAN", firma_kod, firma_kod, firma_kod, convert._to_string(dt_start), convert._to_string(dt_end)));

            // No rows, or a first row without columns, gives n = 0.
            if (res_count.Count() > 0 && res_count.First().Count() > 0)
                n = res_count.Count();
            else
                n = 0;

            // Order lines are summed per header (MIKTAR * CARPAN1 * CARPAN2), and invoice lines
            // per order header, before the joins, so one side's rows cannot multiply the other's.
            // The date test compares date parts only and includes both ends. Staff are ranked by
            // the takeover sum, largest first, then skip rows are passed and take rows returned.
            List<Dictionary<string, object>> res = dbc_sql.query(string.Format(@"
                SELECT KUL.UNVAN AS personnel, SUM(SS.MIKTAR) AS order_amount, SUM(COALESCE(FS.MIKTAR, 0)) AS takeover_amount
                From LANRERO_KULLANICILAR AS KUL
                LEFT OUTER JOIN LANRERO_{0}_SIPARIS_B AS SB ON SB.EKLEYEN_ID = KUL.ID
                LEFT OUTER JOIN (SELECT BASLIK_ID, SUM(MIKTAR * CARPAN1 * CARPAN2) AS MIKTAR FROM LANRERO_{1}_SIPARIS_S GROUP BY BASLIK_ID) AS SS ON SS.BASLIK_ID = SB.ID
                LEFT OUTER JOIN (SELECT SIPARIS_BASLIK_ID, SUM(MIKTAR) AS MIKTAR FROM LANRERO_{2}_FSATIR GROUP BY SIPARIS_BASLIK_ID) AS FS ON FS.SIPARIS_BASLIK_ID = SB.ID
                WHERE KUL.TURU IN (1, 2) AND ADMIN_ = 0 AND KUL.CARI_ID = 0 AND SB.TUR = 1
                    AND CONVERT(DATE, SB.TARIH) BETWEEN CONVERT(DATE, '{3}') AND CONVERT(DATE, '{4}')
                GROUP BY KUL.UNVAN
                ORDER BY SUM(FS.MIKTAR) DESC
                OFFSET     {5} ROWS
                FETCH NEXT {6} ROWS ONLY", firma_kod, firma_kod, firma_kod, convert._to_string(dt_start), convert._to_string(dt_end), skip, take));

            return res.Select(x => new report_personnel_doner(x)).ToList();
        }

        public static List<report_personnel_doner> report_orders_doner(string firma_kod, int skip, int take, DateTime dt_start, DateTime dt_end, out int n)
        {
            firma_kod = sql_name(firma_kod);

            // Same paging pattern over vw_DonerUretimi{code}: n counts Personel groups. Each page
            // row carries the summed Miktar, the row count and a constant 0 takeover_amount, so
            // the report_personnel_doner shape can be reused.
            List<Dictionary<string, object>> res_count = dbc_sql.query(string.Format(@"SELECT Personel, sum(Miktar) Miktar 
                                        FROM vw_DonerUretimi{0} 
                                        WHERE Tarih BETWEEN '{1}' AND '{2}'
                                        group by Personel"
                                                                    , firma_kod
                                                                    , convert._to_string(dt_start)
                                                                    , convert._to_string(dt_end)));

            if (res_count.Count() > 0 && res_count.First().Count() > 0)
                n = res_count.Count();
            else
                n = 0;

            // ORDER BY 1, 2 sorts by personnel, then by the summed amount.
            List<Dictionary<string, object>> res = dbc_sql.query(string.Format(@"SELECT Personel AS personnel, sum(Miktar) AS order_amount, COUNT(*) AS count, 0 AS takeover_amount
                                        FROM vw_DonerUretimi{0} 
                                        WHERE Tarih BETWEEN '{1}' AND '{2}'
                                        group by Personel 
                                        ORDER BY 1, 2
                                        OFFSET     {3} ROWS
                                        FETCH NEXT {4} ROWS ONLY"
                                                                    , firma_kod
                                                                    , convert._to_string(dt_start)
                                                                    , convert._to_string(dt_end)
                                                                    , skip
                                                                    , take));
            return res.Select(x => new report_personnel_doner(x)).ToList();
        }

        public static List<report_personnel_butcher> report_orders_butcher(string firma_kod, int skip, int take, DateTime dt_start, DateTime dt_end, out int n)
        {
            firma_kod = sql_name(firma_kod);

            // Groups by both Personel and Malzeme, so n counts person and product pairs, not
            // people.
            List<Dictionary<string, object>> res_count = dbc_sql.query(string.Format(@"SELECT Personel, Malzeme
                                        FROM vw_KasapKaydi{0}
                                        WHERE Tarih BETWEEN '{1}' AND '{2}'
                                        group by Personel, Malzeme"
                                                                    , firma_kod
                                                                    , convert._to_string(dt_start)
                                                                    , convert._to_string(dt_end)));

            if (res_count.Count() > 0 && res_count.First().Count() > 0)
                n = res_count.Count();
            else
                n = 0;

            // wastage_percent is the plain mean of the per-row Fire Oranı values, SUM divided by
            // COUNT(*). Rows of 10 and 20 give 30 / 2 = 15, not a rate recomputed from the wastage
            // and amount totals. Rows are ordered by Personel only.
            string query = string.Format(@"SELECT Personel AS personnel, Malzeme As product, SUM(Miktar) AS amount_total, 
                                            SUM([Üretim]) AS production_total, SUM(Fire) AS wastage_amount, SUM([Fire Oranı])/Count(*) AS wastage_percent
                                        FROM vw_KasapKaydi{0}
                                        WHERE Tarih BETWEEN '{1}' AND '{2}'
                                        group by Personel, Malzeme
                                        ORDER BY Personel ASC
                                        OFFSET     {3} ROWS
                                        FETCH NEXT {4} ROWS ONLY"
                                                                    , firma_kod
                                                                    , convert._to_string(dt_start)
                                                                    , convert._to_string(dt_end)
                                                                    , skip
                                                                    , take);
            List<Dictionary<string, object>> res = dbc_sql.query(query);


            return res.Select(x => new report_personnel_butcher(x)).ToList();
        }
    }
}
