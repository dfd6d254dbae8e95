/*
 * Drives the card payment flow end to end against a fake bank server and an in-process SMTP
 * server. Each test builds an api_client from config(), which points the payment settings at the
 * fake bank's port and the mail settings at the SMTP port. start_payment registers a pending
 * payment in the static entity.pay_3d_results under a fresh order id, renders the 3-D page and
 * scrapes its form. callback then posts that form back to the app as the bank would. The tests
 * check the text answer, the rows written, and the provision XML and mail the fake servers
 * captured.
 */
using Bank;
using DORROLOR.ctrl;
using DORROLOR.model;
using DORROLOR.model.dto;
using netDumbster.smtp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace DORROLOR.Tests
{
    public class pay_tests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own fake bank and SMTP
        /// server; config() reads bank.port back rather than assuming a fixed port.
        /// </summary>
        readonly bank_server bank = new bank_server(0);
        readonly SimpleSmtpServer smtp = SimpleSmtpServer.Start();

        /// <summary>
        /// Each line is one key~value setting. The success and error URLs end in "lang=" because
        /// the app appends the language, as the "lang=en" expected in the pay_test page shows.
        /// </summary>
        string config() => $@"pay_garanti_url~http://127.0.0.1:{bank.port}/3d
pay_garanti_url_prov~http://127.0.0.1:{bank.port}/prov
pay_garanti_mode~TEST
pay_garanti_apiversion~v0.01
pay_garanti_secure3dsecuritylevel~3D
pay_garanti_terminaluserid~PROVAUT
pay_garanti_terminalprovuserid~PROVAUT
pay_garanti_provisionpassword~TestPass1
pay_garanti_terminalid~30691297
pay_garanti_terminalmerchantid~7000679
pay_garanti_txntype~sales
pay_garanti_txncurrencycode~949
pay_garanti_companyname~TEST
pay_garanti_successurl~http://127.0.0.1:8081/pay_result?success=1&lang=
pay_garanti_errorurl~http://127.0.0.1:8081/pay_result?success=0&lang=
pay_garanti_storekey~12345678
email_addr_from~odeme@test.example
email_addr_display_name~Odeme
email_addr_to_static~muhasebe@test.example
email_addr_to_static_2~satis@test.example
email_addr_smtp_host~127.0.0.1
email_addr_smtp_portno~{smtp.Configuration.Port}
";

        public void Dispose()
        {
            // Both fake servers are shut down, and the static pending map is emptied, so an order
            // registered but never called back cannot leak into the next test.
            bank.Dispose();
            smtp.Stop();
            entity.pay_3d_results.Clear();
        }

        /// <summary>Starts a payment as the app's ordering part does: pay_3d, and the pending payment registered.</summary>
        static Dictionary<string, string> start_payment(order_dto_pay_response pending, out string action)
        {
            string order_id = Guid.NewGuid().ToString("N");
            // The pending payment must be in the map before the callback arrives, because the
            // callback looks it up by orderid; an unknown id answers "Verification failure".
            entity.pay_3d_results[order_id] = pending;
            // The amount goes to the bank in minor units, so 150.5 becomes 15050 as the provision
            // check expects. Math.Round is used because a product such as 32.4 * 100 need not be
            // exactly whole in double arithmetic, and a plain cast would truncate it. The "&" in
            // the e-mail checks that it is escaped in the provision XML.
            var page = pay_garanti.pay_3d("4000000000000002", "12", "30", "123", (int)Math.Round(pending.amount * 100), order_id, "ali&veli@test.example", "127.0.0.1", "en");
            Assert.True(page.success);
            // The form's action attribute is HTML-encoded on the page ("&amp;" between query
            // parameters), so it is decoded before use as a URL.
            action = WebUtility.HtmlDecode(Regex.Match(page.data, "action=\"([^\"]*)\"").Groups[1].Value);
            // Every adjacent name/value pair on the page becomes a form field; a repeated name
            // would make ToDictionary throw.
            return Regex.Matches(page.data, "name=\"([^\"]*)\" value=\"([^\"]*)\"")
                .ToDictionary(m => WebUtility.HtmlDecode(m.Groups[1].Value), m => WebUtility.HtmlDecode(m.Groups[2].Value));
        }

        /// <summary>The bank's callback: the form of its page posted to /pay_result.</summary>
        static string callback(api_client api, string action, Dictionary<string, string> fields)
        {
            // Only the path and query of the action are used, so the post goes to the test
            // client's server instead of the host named in the configured URL.
            var res = api.http.PostAsync(new Uri(action).PathAndQuery, new FormUrlEncodedContent(fields)).Result;
            return res.Content.ReadAsStringAsync().Result;
        }

        static order_dto_pay_response account_payment() =>
            new order_dto_pay_response(new FIRMA(1, "001"), new request_basic { user_code = 5 }, ctrl._KULLANICILAR.get_(5), 150.5, 7);

        [Fact]
        public void pay_test_answers_the_banks_3d_page()
        {
            using var api = new api_client(config());
            var res = api.http.GetAsync("/pay_test").Result;
            Assert.Equal("text/html", res.Content.Headers.ContentType.MediaType);
            string page = res.Content.ReadAsStringAsync().Result;
            Assert.Contains("3-D Secure", page);
            // The rendered form posts to the error URL, with the requested language appended.
            Assert.Contains("action=\"http://127.0.0.1:8081/pay_result?success=0&amp;lang=en\"", page);
            Assert.Matches("name=\"orderid\" value=\"[0-9a-f]{32}\"", page);
            Assert.DoesNotContain("TestPass1", page);

            using var unconfigured = new api_client(seed: false);
            // Without seeded configuration the endpoint answers an empty body.
            Assert.Equal("", unconfigured.http.GetAsync("/pay_test").Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void pay_result_answers_the_state_of_an_unpaid_callback()
        {
            using var api = new api_client(config());
            Assert.Equal("Banka Sistem Hatası", api.http.PostAsync("/pay_result", new StringContent("")).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal("Verification failure", callback(api, "http://127.0.0.1/pay_result?lang=en", new Dictionary<string, string> { { "orderid", "nobody" } }));

            var fields = start_payment(account_payment(), out string action);
            // The fake bank page reports mdstatus 0; setting it to "2" makes the callback look
            // like a card or bank without 3-D support.
            Assert.Equal("0", fields["mdstatus"]);
            fields["mdstatus"] = "2";
            Assert.Equal("Card or Bank is not 3D", callback(api, action, fields));
            // Posting the same fields again is refused, so a pending payment is answered only
            // once.
            Assert.Equal("Verification failure", callback(api, action, fields));
            Assert.Empty(api_client.rows("SELECT * FROM LANRERO_001_CARI_ODEMELERI_V2"));
        }

        [Fact]
        public void pay_result_stores_an_approved_account_payment_and_mails_it()
        {
            using var api = new api_client(config());
            // Makes the fake bank approve the provision request that follows a valid callback.
            bank.approve = true;
            var fields = start_payment(account_payment(), out string action);
            Assert.Equal("Approved", callback(api, action, fields));
            var payment = api_client.rows("SELECT * FROM LANRERO_001_CARI_ODEMELERI_V2").Single();
            Assert.Equal(7, payment["CARI_ID"]);
            Assert.Equal(150.5, payment["TUTAR"]);
            Assert.Equal(1, payment["ODEME_TIPI"]);
            Assert.Contains($"<OrderID>{fields["orderid"]}</OrderID>", bank.last_provision);
            Assert.Contains("<Amount>15050</Amount>", bank.last_provision);
            Assert.Contains("<EmailAddress>ali&amp;veli@test.example</EmailAddress>", bank.last_provision);
            // Sorted because the two static recipients are not asserted in delivery order.
            Assert.Equal(new[] { "muhasebe@test.example", "satis@test.example" }, smtp.ReceivedEmail.Select(x => x.ToAddresses[0].Address).OrderBy(x => x).ToArray());
            // The raw SMTP data is parsed with MimeKit so that the encoded subject and sender can
            // be compared as plain text.
            var mail = MimeKit.MimeMessage.Load(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(smtp.ReceivedEmail[0].Data)));
            Assert.StartsWith("Market Zinciri", mail.Subject);
            Assert.Equal("odeme@test.example", mail.From.Mailboxes.Single().Address);
        }

        [Fact]
        public void pay_result_stores_an_approved_order_with_its_priced_lines()
        {
            // Price row for item 200 in unit 2001 at 10 per unit, which is what the stored order
            // line is priced from.
            using var api = new api_client(config(), "INSERT INTO LANRERO_001_SATISFIYATLARI (ITEM_ID, BIRIM_ID, FIYAT, CARI_KNT, MIKTAR_KNT, TURU) VALUES (200, 2001, 10, 0, 0, 0);");
            bank.approve = true;
            var order = new order_dto_pay { customer_id = 7, address_id = 0, delivery_date = new DateTime(2026, 12, 20), order_items = new List<order_item_dto_set> { new order_item_dto_set { product_id = 200, amount = 3, amount_per_one = 1 } } };
            var fields = start_payment(new order_dto_pay_response(new FIRMA(1, "001"), new request_basic { user_code = 5 }, ctrl._KULLANICILAR.get_(5), order, 32.4), out string action);
            Assert.Equal("Approved", callback(api, action, fields));
            var header = api_client.rows("SELECT * FROM LANRERO_001_SIPARIS_B").Single();
            Assert.Equal(1, header["TUR"]);
            Assert.Equal(7, header["CARI_ID"]);
            Assert.Equal("SIP1", header["FIS_NO"]);
            var line = api_client.rows("SELECT * FROM LANRERO_001_SIPARIS_S").Single();
            Assert.Equal(200, line["ITEM_ID"]);
            Assert.Equal(3.0, line["MIKTAR"]);
            // 3 units × price 10 = 30, even though 32.4 was the paid amount: the line is priced
            // from the seeded price table.
            Assert.Equal(30.0, line["TUTAR"]);
            // An order payment writes the order tables only, not an account payment row.
            Assert.Empty(api_client.rows("SELECT * FROM LANRERO_001_CARI_ODEMELERI_V2"));
        }
    }
}
