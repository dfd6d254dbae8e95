/*
 * Drives a card payment through a two-step 3D Secure flow. pay_3d posts the card and order fields
 * as a form to the gateway URL from config and returns the gateway's reply body. The bank then
 * posts its result to pay_result, which looks up the pending entry in the shared
 * model.entity.pay_3d_results dictionary by order id. It stores the reply there and, on mdstatus
 * "1", calls pay_3d_verify. That method sends an XML provisioning request and, on reason code
 * "00", either completes the stored order or records a customer card payment and emails notices.
 * get_response_str turns status codes into localized text for every outcome.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using DORROLOR.model.pay_garanti;
using DORROLOR.model.dto;
using DORROLOR.model;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using DORROLOR.business;
using System.Net.Http;
using DORROLOR.data;
using Microsoft.AspNetCore.Cors;
using System.Security;

namespace DORROLOR.ctrl
{
    public class pay_garanti : Controller
    {
        /// <summary>
        /// Maps a 3D mdstatus code to text localized through _languages.val; the strings "00" and
        /// any unlisted value, including null, both yield the invalid-signature text, while "0" has
        /// its own failure text.
        /// </summary>
        public static string get_response_str(string mdstatus, string lang) {
            string return_str = "";

            switch (mdstatus)
            {
                case "1":
                    return_str = _languages.val(lang,"Payment successful"); //Ödeme Başarılı
                    break;

                case "2":
                    return_str = _languages.val(lang,"Card or Bank is not 3D"); //Kart veya Banka 3D Kayıtlı Değil
                    break;

                case "3":
                    return_str = _languages.val(lang,"Bank is not registered to 3D"); //Banka 3D Kayıtlı Değil
                    break;

                case "4":
                    return_str = _languages.val(lang,"Verification attempt"); //Doğrulama Girişimi
                    break;

                case "5":
                    return_str = _languages.val(lang,"Cannot be Verified,cardholder wants to register later"); //Doğrulanamıyor, kart sahibi daha sonra kaydolmak istiyor
                    break;

                case "6":
                    return_str = _languages.val(lang,"3D Secure Error"); //3D Doğrulama Hatası
                    break;

                case "7":
                    return_str = _languages.val(lang,"Bank System Error"); //Banka Sistem Hatası
                    break;

                case "8":
                    return_str = _languages.val(lang,"Unknown Card No"); //Yanlış Kart Numarası
                    break;

                case "0":
                    return_str = _languages.val(lang,"Verification failure"); //Doğrulama Hatası
                    break;

                case "00":
                    return_str = _languages.val(lang,"Invalid 3-D Secure Signature"); //Geçersiz 3-D Doğrulama Kodu
                    break;

                default:
                    return_str = _languages.val(lang,"Invalid 3-D Secure Signature"); //Geçersiz 3-D Doğrulama Kodu
                    break;
            }

            return return_str;
        }

        /// <summary>
        /// Builds a fixed sample card payment with a fresh dash-free GUID as order id, sends it
        /// through pay_3d and logs the result flags.
        /// </summary>
        private static msg test_pay_garanti()
        {
            string cardnumber = "651561656156156165";
            string cardexpiredatemonth = "12";
            string cardexpiredateyear = "27";
            string cardcvv2 = "515";
            string lang = "en";
            int amount = 100;
            
            string order_id = Guid.NewGuid().ToString().Replace("-", "");
            Console.WriteLine("order_id: " + order_id);
            string customeremailaddress = "test@test.com";
            string customeripaddress = "127.0.0.1";
            msg ödeme_msg= pay_3d(
                cardnumber,
                cardexpiredatemonth,
                cardexpiredateyear,
                cardcvv2,
                amount,
                order_id,
                customeremailaddress,
                customeripaddress,
                lang);
           
            Console.WriteLine(ödeme_msg.success);
            Console.WriteLine(ödeme_msg.str);
            return ödeme_msg;
        }

        [HttpGet]
        [Route("/pay_test")]
        public ActionResult pay_test() {
            // The returned msg carries the gateway's reply in data, so the browser receives that
            // reply as the page; on failure data is the empty string and the page is blank.
            msg _msg = test_pay_garanti();
            return File(Encoding.UTF8.GetBytes(_msg.data), "text/html");
        }

        public static msg pay_3d(
            string cardnumber, 
            string cardexpiredatemonth, 
            string cardexpiredateyear, 
            string cardcvv2, 
            int amount,
            string order_id, 
            string customeremailaddress, 
            string customeripaddress,
            string lang) {

            // With no gateway URL configured nothing is sent and a failed msg is returned.
            string pay_garanti_url = _io._config_value("pay_garanti_url");

            if (string.IsNullOrEmpty(pay_garanti_url))
            {
                return new msg(false, "The config file is not correct", "", "200", 0);
            }

            Dictionary<string, string> headers = null;

            // Amount is passed as its plain integer text, for example 100 becomes "100"; model_3d
            // shapes these values into the form fields that to_dictionary returns.
            model_3d _3D = new model_3d(
                cardnumber,
                cardexpiredatemonth,
                cardexpiredateyear,
                cardcvv2,
                amount.ToString(),
                order_id,
                customeremailaddress,
                customeripaddress,
                lang
                );

            Dictionary<string, string> formVals = _3D.to_dictionary();
            


            try
            {
                
                using HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Accept.Clear();   
                httpClient.DefaultRequestHeaders.Add("User-Agent", ".NET");
                if (headers != null) { 
                    foreach (var item in headers)
                    {
                        httpClient.DefaultRequestHeaders.Add(item.Key, item.Value);
                    }   
                }
                
                // The fields go out URL-encoded, as a browser form post would send them.
                HttpContent content = new FormUrlEncodedContent(formVals);

                string result = httpClient.PostAsync(pay_garanti_url, content).Result.Content.ReadAsStringAsync().Result;
                // On success msg.str holds the order id and msg.data the raw reply, which pay_test
                // renders as HTML.
                return new msg(true, order_id, result, "200", 0);
            }
            catch (Exception _ex)
            {
                Console.WriteLine(_ex);
                return new msg(false, "Some error happend during the payment!", "", "200", 0);
            }         
        }


        [HttpPost]
        [EnableCors("DORROLOR")]
        [Route("/pay_result")]
        public ActionResult pay_result() {
            // Turkish is used for the empty-body reply, since the query language is read only
            // after the body check.
            string body = string.Empty;

            string lang = "tr";

            Dictionary<string, string> r = new Dictionary<string, string>();

            try {
                // The final true leaves the request stream open when the reader is disposed.
                using (var ms = new StreamReader(HttpContext.Request.Body, Encoding.UTF8, true, 1024, true))
                {
                    body = ms.ReadToEnd();
                }
                if (string.IsNullOrEmpty(body))
                {
                    return Content(data._languages.val(lang,"Bank System Error")); // Banka Sistem Hatası
                }
                lang = HttpContext.Request.Query["lang"].ToString();
                // The form body becomes a key/value dictionary; if parsing throws, r stays empty
                // and the error is only logged.
                r = stringify.from_form_data(body);
            } catch (Exception ex) { Console.WriteLine(ex); }

            // The order id is taken from "orderid" when present, otherwise from "oid".
            string payment_id = r.ContainsKey("orderid") ? r["orderid"] : r["oid"];

            // Only ids that were registered in the shared pending-payments dictionary are
            // processed; unknown ids log the body and get the verification-failure text.
            if (! model.entity.pay_3d_results.ContainsKey(payment_id))
            {
                Console.WriteLine(body);
                return Content(get_response_str("0", lang));
            }
            order_dto_pay_response pay_3d_result = model.entity.pay_3d_results[payment_id];
            // A stored response means this order's callback was already handled, so a repeated
            // post is refused with the failure text instead of running provisioning a second time.
            if (pay_3d_result.response != null)
            {
                
                Console.WriteLine(body);
                return Content(get_response_str("0", lang));
            }
            
            // Storing the response before verification marks the entry as handled, and
            // pay_3d_verify reads the bank's values from it.
            pay_3d_result.response = new model_3d_response(r);



            // Only mdstatus "1" goes on to provisioning; every other code is answered with its
            // text from get_response_str.
            if (r["mdstatus"] == "1")
            {
                // The stored amount is turned into minor units: with comma grouping and dot
                // decimals, 1234.5 formats as "1,234.50", both separators are stripped, leaving
                // "123450".
                string onay_mesaji = pay_3d_verify(
                convert._to_int(
                    pay_3d_result.amount.ToString("N2")
                    .Replace(".", "")
                    .Replace(",", "")),
                payment_id,
                pay_3d_result,
                lang);

                // verified is set on both paths, so it means the callback was processed, not that
                // payment succeeded; the outcome is in response.mdstatus.
                pay_3d_result.verified = true;


                return Content(onay_mesaji);
            }
            pay_3d_result.verified = true;
            return Content(get_response_str(r["mdstatus"],lang));
        }

        /// <summary>
        /// Sends the provisioning request for an order already stored in pay_3d_results and returns
        /// the bank's Message text, or a failure string from get_response_str or the payment store.
        /// </summary>
        public static string pay_3d_verify(
            int amount,
            string order_id,
            order_dto_pay_response pay_3d_result,
            string lang)
        {
            
            string pay_garanti_url_prov = _io._config_value("pay_garanti_url_prov");

            // mdstatus is reset to "0" before any step, so every early return or exception leaves
            // the entry marked as not paid; only a reason code of "00" sets it to "1".
            pay_3d_result.response.mdstatus = "0";

            if (string.IsNullOrEmpty(pay_garanti_url_prov))
            {
                return get_response_str("0", lang);
            }

            Dictionary<string, string> headers = null;
            model_3d_verify _3D = new model_3d_verify(
                amount.ToString(),
                order_id,
                pay_3d_result.response
                );

            // The request body is an XML template read from wwwroot whose {placeholder} tokens are
            // replaced one by one below.
            string body = _io.read_text("wwwroot/", "pay_garanti_verification.xml");

            body = body.Replace("{terminalprovuserid}", _io._config_value("pay_garanti_terminalprovuserid"));
            body = body.Replace("{terminaluserid}", _io._config_value("pay_garanti_terminaluserid"));
            body = body.Replace("{terminalid}", _io._config_value("pay_garanti_terminalid"));
            body = body.Replace("{terminalmerchantid}", _io._config_value("pay_garanti_terminalmerchantid"));

            body = body.Replace("{txntype}", _3D.txntype);

            body = body.Replace("{amount}", amount.ToString());
            // Values that came back from the bank's post are XML-escaped with
            // SecurityElement.Escape before insertion, so characters such as < and & cannot break
            // the document.
            body = body.Replace("{txncurrencycode}", SecurityElement.Escape(pay_3d_result.response.txncurrencycode));
            body = body.Replace("{cavv}", SecurityElement.Escape(pay_3d_result.response.cavv));
            body = body.Replace("{eci}", SecurityElement.Escape(pay_3d_result.response.eci));
            body = body.Replace("{xid}", SecurityElement.Escape(pay_3d_result.response.xid));
            body = body.Replace("{md}", SecurityElement.Escape(pay_3d_result.response.md));
            body = body.Replace("{customeripaddress}", SecurityElement.Escape(pay_3d_result.response.customeripaddress));
            body = body.Replace("{customeremailaddress}", SecurityElement.Escape(pay_3d_result.response.customeremailaddress));
            body = body.Replace("{orderid}", SecurityElement.Escape(pay_3d_result.response.orderid));

            // hash_calc on the stored response derives the hash from the same amount text placed
            // in the body.
            string hashdata = pay_3d_result.response.hash_calc(amount.ToString());
            body = body.Replace("{hashdata}", hashdata);

            // Line breaks and every space are then stripped from the whole body, including any
            // spaces inside substituted values, and the XML is sent in this compact form.
            body = body.Replace("\r\n", "");
            body = body.Replace(" ", "");

            body = body.Trim();

            try
            {
                using HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Add("User-Agent", ".NET");
                if (headers != null)
                {
                    foreach (var item in headers)
                    {
                        httpClient.DefaultRequestHeaders.Add(item.Key, item.Value);
                    }
                }
                HttpContent content = new StringContent(body);


                string result = httpClient.PostAsync(pay_garanti_url_prov, content).Result.Content.ReadAsStringAsync().Result;
                
                // The reply XML is flattened into a dictionary, and its ReasonCode and Message
                // entries drive the outcome.
                var r = stringify.xml_to_dictionary(result);
                if (r["ReasonCode"] == "00")
                {
                    // ReasonCode "00" is the only value treated as an approved provision.
                    pay_3d_result.response.mdstatus = "1";
                    // An entry carrying an order completes it through api_m_app.order_set_do with
                    // the firm, request, user and language captured when it was stored.
                    if (pay_3d_result.order != null) {
                        api_m_app.order_set_do(
                            _FIRMA: pay_3d_result._FIRMA,
                            req_basic: pay_3d_result.req_basic,
                            lang: lang,
                            user: pay_3d_result.user,
                            dto: new order_dto_set(pay_3d_result.order)
                            );
                        
                    } else {
                        // Without an order the payment is booked against the stored customer id,
                        // and the customer record is loaded for the notice emails.
                        model.customer_self customer = _CARILER.get_(pay_3d_result._FIRMA.KODU, pay_3d_result.customer_id);
                        int payment_id = 0;

                        // Records a credit-card payment for the stored amount and client IP,
                        // filling payment_id through the ref argument for the email body.
                        var _msg = _CARI_ODEMELERI_V2.set(
                            pay_3d_result._FIRMA.KODU,
                            pay_3d_result.customer_id,
                            (int)entity.enum_payments_type.credit_card,
                            pay_3d_result.amount,
                            new payment_info(),
                            pay_3d_result.response.customeripaddress,
                            ref payment_id
                            );
                        // If the payment cannot be stored, its message is returned and no emails
                        // are sent, even though the bank has approved the provision.
                        if (!_msg.success)
                        {
                            return _msg.str;
                        }

                        // İşlem fişi bilgilendirmesi
                        string _str = string.Format("{0} müşteri {1} TL ödedi.", customer.name, pay_3d_result.amount);
                        // Subject and body report the customer name and amount in Turkish; the
                        // body also carries the new payment id.
                        string _mail_body = string.Format("{0} müşteri {1} TL ödedi. Ödeme ID: {2}", customer.name, pay_3d_result.amount, payment_id);
                        api.email_mime(
                            _to_addr: _io._config_value("email_addr_to_static_2"),
                            _subject: _str,
                            _text: _mail_body,
                            _display_name: _io._config_value("email_addr_display_name"),
                            _from_addr: _io._config_value("email_addr_from")
                            );

                        // The same notice goes to a second configured recipient.
                        api.email_mime(
                            _to_addr: _io._config_value("email_addr_to_static"),
                            _subject: _str,
                            _text: _mail_body,
                            _display_name: _io._config_value("email_addr_display_name"),
                            _from_addr: _io._config_value("email_addr_from")
                            );

                    }
                }

                Console.WriteLine(result);
                // The bank's Message text is returned for both approved and declined provisions.
                return r["Message"];
            }
            catch (Exception _ex)
            {
                Console.WriteLine(_ex);
                // Any failure while sending, parsing or booking is logged, keeps mdstatus at "0"
                // and returns the verification-failure text.
                pay_3d_result.response.mdstatus = "0";
                return get_response_str("0", lang);
            }
        }
    }
}
