/*
 * Stores and reads customer payments in per-company tables, and reads balances, invoice totals and
 * sales figures from per-company accounting tables and views. Each table name is built from
 * firma_kod and bracket-quoted by quote_table before it is placed in the SQL text. Parameters are
 * used only for the insert. Other values are embedded in the SQL text: integers as numbers, and
 * string codes with single quotes doubled. Reads return 0 or null where a lookup row is missing.
 */
using DORROLOR.business;
using DORROLOR.db;
using DORROLOR.model;
using DORROLOR.model.dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.data
{
    /// <summary>
    /// Data access for per-company payment tables named
    /// LANRERO_&lt;firma_kod&gt;_CARI_ODEMELERI_V2 plus accounting balance and sales views; every
    /// table name is built from firma_kod and passed through quote_table.
    /// </summary>
    public class _CARI_ODEMELERI_V2
    {
        /// <summary>
        /// Wraps a table name in square brackets and doubles any closing bracket inside it, so the
        /// name stays a single identifier; for example, a]b becomes [a]]b].
        /// </summary>
        private static string quote_table(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Inserts one payment row and, on success, writes the new row's identity to ODEME_ID; on
        /// any failure ODEME_ID is left unchanged and msg.success is false.
        /// </summary>
        public static msg set(string firma_kod, int CARI_ID, int ODEME_TIPI, double TUTAR, payment_info payment_info, string IP, ref int ODEME_ID)
        {
            msg msg = new msg();

            try
            {
                // One timestamp feeds both TARIH and SAAT, so the date column and the time value
                // derived by stringify.dt_to_saat always agree.
                DateTime dt = DateTime.Now;
                long saat = stringify.dt_to_saat(dt);
                dbc_sql.set(@"INSERT INTO " + quote_table("LANRERO_" + firma_kod + "_CARI_ODEMELERI_V2") + @"
                            (CARI_ID, TARIH, SAAT, ODEME_TIPI, TUTAR, IP, BANKA_ADI, BANKA_KODU, HESAP_NO, IBAN) 
                    VALUES (@CARI_ID, @TARIH, @SAAT, @ODEME_TIPI, @TUTAR, @IP, @BANKA_ADI, @BANKA_KODU, @HESAP_NO, @IBAN)",
                new parameter[] {
                    new parameter{ name = "@CARI_ID" , value = CARI_ID },
                    new parameter{ name = "@TARIH" , value = dt },
                    new parameter{ name = "@SAAT" , value = saat },
                    new parameter{ name = "@ODEME_TIPI" , value = ODEME_TIPI },
                    new parameter{ name = "@TUTAR" , value = TUTAR },
                    new parameter{ name = "@IP" , value = IP },
                    new parameter{ name = "@BANKA_ADI" , value = payment_info.bank },
                    new parameter{ name = "@BANKA_KODU" , value = payment_info.bank_code },
                    new parameter{ name = "@HESAP_NO" , value = payment_info.account_no },
                    new parameter{ name = "@IBAN" , value = payment_info.iban }
                });

                // The identity is read with a separate query after the insert, so it must run
                // after dbc_sql.set; if no row or value comes back, the insert is reported as a DB
                // error.
                List<Dictionary<string, object>> q = dbc_sql.query(@"SELECT SCOPE_IDENTITY();");
                if (q == null || q.FirstOrDefault() == null || q.First().Values == null || q.First().Values.FirstOrDefault() == null)
                {
                    msg.success = false;
                    msg.str = "Couldn't insert the payment, DB error!";
                    return msg;
                }

                ODEME_ID = convert._to_int(q.First().Values.First());

                msg.success = true;
                msg.str = "Items were successfully submitted.";
            }
            catch (Exception e)
            {
                // Exceptions from the insert or the identity read are only written to the console,
                // and the caller gets a generic failure message.
                Console.WriteLine(e.Message);
                msg.success = false;
                msg.str = "Couldn't insert payment.";
            }

            return msg;
        }

        /// <summary>
        /// Returns every payment row of the company, in the order the database gives them.
        /// </summary>
        public static List<CARI_ODEME> get(string firma_kod)
        {
            List<Dictionary<string, object>> q = dbc_sql.query(@"select * 
                                            From " + quote_table("LANRERO_" + firma_kod + "_CARI_ODEMELERI_V2"));

            return q.Select(x => new CARI_ODEME(x)).ToList();
        }

        /// <summary>
        /// Picks the newest payment (highest ID) for the customer that has a non-empty bank name
        /// and returns its bank details, or null when there is none.
        /// </summary>
        public static payment_dto_bank_info get__last(string firma_kod, int CARI_ID)
        {
            List<Dictionary<string, object>> q = dbc_sql.query(string.Format(@"select TOP 1 * 
                                            From {0}
                                            WHERE CARI_ID = {1} AND BANKA_ADI IS NOT NULL AND BANKA_ADI <> ''
                                            ORDER BY ID DESC", quote_table("LANRERO_" + firma_kod + "_CARI_ODEMELERI_V2"), CARI_ID));

            Dictionary<string, object> first_d = q.FirstOrDefault();
            if (first_d == null)
            {
                return null;
            }

            return new payment_dto_bank_info(new CARI_ODEME(first_d) );
        }

        /// <summary>
        /// n is the customer's total payment count, independent of take and skip; the returned page
        /// is ordered newest first, e.g. skip 20, take 10 gives the 21st to 30th rows by descending
        /// ID.
        /// </summary>
        public static List<CARI_ODEME> get(string firma_kod, int CARI_ID, out int n, int take = int.MaxValue, int skip = 0)
        {
            // COUNT(*) always returns one row, so First() here has a value even when the customer
            // has no payments.
            n = convert._to_int(dbc_sql.query(string.Format(@"select COUNT(*) 
                                From {0}
                                WHERE CARI_ID = {1}", quote_table("LANRERO_" + firma_kod + "_CARI_ODEMELERI_V2"), CARI_ID)).First().Values.First());

            List<Dictionary<string, object>> q = dbc_sql.query(string.Format(@"select * 
                                            From {0}
                                            WHERE CARI_ID = {1}
                                            ORDER BY ID DESC
                                            OFFSET     {2} ROWS
                                            FETCH NEXT {3} ROWS ONLY;", quote_table("LANRERO_" + firma_kod + "_CARI_ODEMELERI_V2"), CARI_ID, skip, take));

            return q.Select(x => new CARI_ODEME(x)).ToList();
        }

        /// <summary>
        /// Looks up the customer's code first because the invoice view is keyed by CODE, not by
        /// CARI_ID; returns 0 when the customer or the view has no row.
        /// </summary>
        public static double get_last_payment(string firma_kod, int CARI_ID)
        {
            customer_self cari = _CARILER.get_(firma_kod, CARI_ID);
            if (cari == null)
            {
                return 0;
            }

            // A null customer code is searched as an empty string; single quotes are doubled so a
            // code like A'B is matched literally as A''B in the SQL string.
            List<Dictionary<string, object>> q = dbc_sql.query(@"SELECT [NETTOTAL] FROM vw_SonFaturaTutar002 WHERE CODE = '" + (cari.code ?? "").Replace("'", "''") + @"'");
            if (q == null || !q.Any())
            {
                return 0;
            }

            return convert._to_double(q.First().Values.First());
        }

        /// <summary>
        /// Sums TUTAR over the inclusive date range, comparing only the date part of TARIH: once
        /// for all payments and once each for ODEME_TIPI 1, 2 and 3.
        /// </summary>
        public static payment_dto_amounts get_amounts(string firma_kod, DateTime dt_start, DateTime dt_end)
        {
            // The quoted table name is built once and reused by all four queries.
            string table = quote_table("LANRERO_" + firma_kod + "_CARI_ODEMELERI_V2");

            // The total covers every ODEME_TIPI, so it can be larger than the three per-type sums
            // added together.
            double total = convert._to_double(dbc_sql.query(@"SELECT SUM(TUTAR)
                                            From " + table + @"
                                            WHERE CONVERT(DATE, TARIH) BETWEEN CONVERT(DATE, '" + convert._to_string(dt_start) + @"') AND CONVERT(DATE, '" + convert._to_string(dt_end) + @"')").First().Values.First());

            double debit_card = convert._to_double(dbc_sql.query(string.Format(@"SELECT SUM(TUTAR)
                                            From {0}
                                            WHERE CONVERT(DATE, TARIH) BETWEEN CONVERT(DATE, '{1}') AND CONVERT(DATE, '{2}')
                                                AND ODEME_TIPI = {3}", table, convert._to_string(dt_start), convert._to_string(dt_end), 1)).First().Values.First());

            double credit_card = convert._to_double(dbc_sql.query(string.Format(@"SELECT SUM(TUTAR)
                                            From {0}
                                            WHERE CONVERT(DATE, TARIH) BETWEEN CONVERT(DATE, '{1}') AND CONVERT(DATE, '{2}')
                                                AND ODEME_TIPI = {3}", table, convert._to_string(dt_start), convert._to_string(dt_end), 2)).First().Values.First());

            double online = convert._to_double(dbc_sql.query(string.Format(@"SELECT SUM(TUTAR)
                                            From {0}
                                            WHERE CONVERT(DATE, TARIH) BETWEEN CONVERT(DATE, '{1}') AND CONVERT(DATE, '{2}')
                                            AND ODEME_TIPI = {3}", table, convert._to_string(dt_start), convert._to_string(dt_end), 3)).First().Values.First());

            // The fifth amount is always passed as 0.
            return new payment_dto_amounts (total, debit_card, credit_card, online, 0);
        }

        /// <summary>
        /// The balance table name also carries the FIRMA_NO from the first row of
        /// LANRERO_LOGO_PARAMETRELERI, e.g. LOGO_BAKIYE_&lt;firma_kod&gt;_&lt;firma_no&gt;;
        /// without that parameter row the balance is 0.
        /// </summary>
        public static double get_balance_dep1(string firma_kod, string cari_kod)
        {
            List<Dictionary<string, object>> q = dbc_sql.query(@"SELECT TOP 1 FIRMA_NO FROM LANRERO_LOGO_PARAMETRELERI");
            if (q == null || !q.Any())
            {
                return 0;
            }

            // The first column of the first parameter row is turned into text; for example,
            // firma_kod 001 and FIRMA_NO 5 give [LOGO_BAKIYE_001_5].
            string firma_no = q.First().Values.First().ToString();

            List<Dictionary<string, object>> q2 = dbc_sql.query(@"select BAKİYE AS balance
                                            From " + quote_table("LOGO_BAKIYE_" + firma_kod + "_" + firma_no) + @"
                                            WHERE CODE = '" + (cari_kod ?? "").Replace("'", "''") + "'");
            if (q2 == null || !q2.Any())
            {
                return 0;
            }

            return convert._to_double(q2.First().Values.First());
        }

        /// <summary>
        /// Reads the Bakiyex column for the customer whose Kodu matches, returning 0 when no row
        /// matches.
        /// </summary>
        public static double get_balance(string firma_kod, string cari_kod)
        {
            List<Dictionary<string, object>> q = dbc_sql.query(@"select Bakiyex AS balance
                                            From " + quote_table("LogoBakiyeRaporu_" + firma_kod) + @"
                                            WHERE Kodu = '" + (cari_kod ?? "").Replace("'", "''") + "'");
            if (q == null || !q.Any())
            {
                return 0;
            }

            return convert._to_double(q.First().Values.First());
        }

        /// <summary>
        /// Sums the Bakiye column over every row of the company's balance report; only a missing
        /// result row gives 0.
        /// </summary>
        public static double get_balance_total(string firma_kod)
        {
            List<Dictionary<string, object>> q2 = dbc_sql.query(@"select SUM(Bakiye) AS balance
                                            From " + quote_table("LogoBakiyeRaporu_" + firma_kod));
            if (q2 == null || !q2.Any())
            {
                return 0;
            }

            return convert._to_double(q2.First().Values.First());
        }

        /// <summary>
        /// Sums sales and collections over the same inclusive date range from two per-company
        /// views; the view name has no separator, so firma_kod 001 gives [vw_LogoSatisTutar001].
        /// </summary>
        public static report_payment report_payment(string firma_kod, DateTime dt_start, DateTime dt_end)
        {
            double sales = convert._to_double(dbc_sql.query(@"SELECT SUM(Tutar)
                                        From " + quote_table("vw_LogoSatisTutar" + firma_kod) + @"
                                        WHERE CONVERT(DATE, Tarih) BETWEEN CONVERT(DATE, '"+ convert._to_string(dt_start) + @"') AND CONVERT(DATE, '" + convert._to_string(dt_end) + @"')").First().Values.First());

            double payments = convert._to_double(dbc_sql.query(@"SELECT SUM(Tutar)
                                        From " + quote_table("vw_LogoTahsilatTutar" + firma_kod) + @"
                                        WHERE CONVERT(DATE, Tarih) BETWEEN CONVERT(DATE, '" + convert._to_string(dt_start) + @"') AND CONVERT(DATE, '" + convert._to_string(dt_end) + @"')").First().Values.First());

            return new report_payment(sales, payments);
        }

        /// <summary>
        /// Returns only the summed Tahsilat column of the collections view for the date range,
        /// comparing dates without their time part.
        /// </summary>
        public static double report_payments(string firma_kod, DateTime dt_start, DateTime dt_end)
        {
            double payments = convert._to_double(dbc_sql.query(@"SELECT SUM(Tahsilat)
                                        From " + quote_table("vw_LogoTahsilatlar" + firma_kod) + @"
                                        WHERE CONVERT(DATE, Tarih) BETWEEN CONVERT(DATE, '" + convert._to_string(dt_start) + @"') AND CONVERT(DATE, '" + convert._to_string(dt_end) + @"')").First().Values.First());

            return payments;
        }
    }
}
