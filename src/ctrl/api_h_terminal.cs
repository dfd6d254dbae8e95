/*
 * Serves one POST endpoint for terminal clients. The body is a JSON envelope holding an action
 * name and a data string that is itself JSON; req_handle parses that string into a typed
 * request_basic and into a flat string dictionary. The actions "ping" and "login" are answered by
 * req_handle_unauth before any token check. Every other action needs a token equal to
 * stringify.token of the user_code and a FIRMA found for that user, and req_handle_auth then
 * routes it to one handler. Handlers use the FIRMA's KODU to scope their lookups and reply with
 * msg objects whose text is localized through _languages.val using the lang header.
 */
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DORROLOR.business;
using DORROLOR.data;
using DORROLOR.db;
using DORROLOR.model;
using DORROLOR.model.dto;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DORROLOR.ctrl
{
    /// <summary>
    /// Only req_handle carries route attributes. The other public methods are reached through its
    /// dispatch chain, and each one gets its inputs from the parsed parameters dictionary rather
    /// than from model binding.
    /// </summary>
    public class api_h_terminal : Controller
    {
        /// <summary>
        /// Single entry point: POST to /api under the DORROLOR CORS policy. The action name inside
        /// the body, not the URL, decides what runs.
        /// </summary>
        [HttpPost]
        [Route("/api")]
        [EnableCors("DORROLOR")]
        public ActionResult req_handle()
        {
            // req_basic stays null when data is missing or empty. Any action other than ping or
            // login then fails the token check below with "Parameters not correct!".
            request_basic req_basic = null;
            // Starts empty so unauthenticated actions can run with no data at all. "ping" succeeds
            // that way. "login" would fail on the missing username key and end in the outer catch
            // as "Server Error!".
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            try
            {
                // The default is written into the request headers themselves. Every later
                // _languages.val call in this request, in the handlers and in the catch block,
                // therefore reads "tr" when the client sent no lang header.
                if (!this.Request.Headers.ContainsKey("lang"))
                {
                    this.Request.Headers["lang"] = "tr";
                }

                // The whole body is read as UTF-8, with byte-order-mark detection and a 1024-byte
                // buffer. leaveOpen keeps the request stream from being closed when the reader is
                // done with it.
                var requestBody = new StreamReader(this.HttpContext.Request.Body, Encoding.UTF8, true, 1024, leaveOpen: true).ReadToEnd();

                // An empty or whitespace body makes DeserializeObject return null, so reading
                // req.data throws and the outer catch answers "Server Error!".
                request req = JsonConvert.DeserializeObject<request>(requestBody.Trim());
                // Values are kept as objects here. Json.NET gives booleans, numbers and strings
                // their own types, and gives nested JSON as token objects.
                Dictionary<string, object> pars = String.IsNullOrEmpty(req.data) ? null : JsonConvert.DeserializeObject<Dictionary<string, object>>(req.data);
                if (!String.IsNullOrEmpty(req.data))
                {
                    // The same data string is deserialized twice. request_basic picks up the
                    // fields it declares (token, user_code, date_from, date_to), and the
                    // dictionary below keeps every field for the handlers.
                    req_basic = JsonConvert.DeserializeObject<request_basic>(req.data);
                    // Every value is flattened with ToString. For example,
                    // {"kodu":"A1","SAYIM":true,"ITEM_ID":5} gives kodu="A1", SAYIM="True" and
                    // ITEM_ID="5", which is why handlers lower-case SAYIM before comparing. A JSON
                    // null value makes ToString throw, and the request ends as "Server Error!".
                    parameters = new Dictionary<string, string>(pars.Select(x => new KeyValuePair<string, string>(x.Key, x.Value.ToString())));
                }
                string action = req.action;

                // Runs before authentication, so ping and login need no token. A non-null result
                // ends the request here.
                ActionResult unauth = req_handle_unauth(parameters, action);

                if (unauth != null)
                {
                    return unauth;
                }

                // A missing token and missing data both get the same "Parameters not correct!"
                // reply.
                if (req_basic == null || String.IsNullOrEmpty(req_basic.token))
                {
                    return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Parameters not correct!")));
                }

                // The token is checked by recomputing it from user_code alone and comparing
                // strings exactly. On a mismatch, msg also carries "303" as its fourth argument;
                // no other failure in this method passes that value.
                if (stringify.token(req_basic.user_code) != req_basic.token)
                {
                    return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Invalid token! Please login again."), "", "303"));
                }

                // The firm is resolved from the user, not from anything the client sends, so its
                // KODU is what scopes all later data access.
                FIRMA _FIRMA = _FIRMALAR.get__user(req_basic.user_code);

                if (_FIRMA == null)
                {
                    return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "User info is not correct! please login again.")));
                }

                // Default range is one month back up to now. It is used only by tasks,
                // siparis_get, transfers_get and collects_get.
                DateTime dt_from = DateTime.Now.AddMonths(-1);
                DateTime dt_to = DateTime.Now;
                // Both parses share one try, and their order matters. If date_from parses and
                // date_to fails, dt_from keeps the parsed date and dt_to stays now. If date_from
                // fails, both keep their defaults, even when date_to was valid. A null date also
                // throws and is swallowed here.
                try
                {
                    dt_from = DateTime.Parse(req_basic.date_from);
                    dt_to = DateTime.Parse(req_basic.date_to);
                }
                catch (Exception) { }

                return req_handle_auth(parameters, action, req_basic, _FIRMA, dt_from, dt_to);
            }
            catch (Exception ex)
            {
                // The catch-all for the whole request. A missing key in any handler's parameters
                // indexer, a failed bool.Parse and a null lookup result all land here, are written
                // to the console, and return a generic localized "Server Error!".
                Console.WriteLine(ex);
                return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Server Error!")));
            }
        }
        /// <summary>
        /// Returns null for every action it does not handle, and req_handle reads null as "continue
        /// to authentication". Adding a token-free action means adding a branch here.
        /// </summary>
        public ActionResult req_handle_unauth(Dictionary<string, string> parameters, string action)
        {
            if (action == "ping")
            {
                return Json(new msg(true));
            }
            else if (action == "login")
            {
                return login(parameters);
            }

            return null;
        }
        /// <summary>
        /// Exact, case-sensitive string comparison against the action name. Anything unmatched gets
        /// "Action not found!". The date range is passed only to the four list actions that use it.
        /// </summary>
        public ActionResult req_handle_auth(Dictionary<string, string> parameters, string action, request_basic req_basic, FIRMA _FIRMA, DateTime dt_from, DateTime dt_to)
        {
            if (action == "ping_index")
            {
                return Json(new msg(true));
            }
            else if (action == "tasks")
            {
                return tasks(_FIRMA, req_basic, dt_from, dt_to);
            }
            else if (action == "scan_address")
            {
                return scan_address(parameters, req_basic, _FIRMA);
            }
            else if (action == "scan_lot")
            {
                return scan_lot(parameters, _FIRMA, req_basic);
            }
            else if (action == "scan_code_fast")
            {
                return scan_code_fast(parameters, _FIRMA, req_basic);
            }
            else if (action == "scan_code_ev")
            {
                return scan_code_ev(parameters, _FIRMA, req_basic);
            }
            else if (action == "scan_code_all")
            {
                return scan_code_all(parameters, _FIRMA, req_basic);
            }
            else if (action == "lot_check")
            {
                return lot_check(parameters, _FIRMA);
            }
            else if (action == "sayim_malzeme")
            {
                return sayim_malzeme(parameters, _FIRMA, req_basic);
            }
            else if (action == "sayim_raf_kapat")
            {
                return sayim_raf_kapat(parameters, _FIRMA, req_basic);
            }
            else if (action == "scan_malzeme")
            {
                return scan_malzeme(parameters, _FIRMA, req_basic);
            }
            else if (action == "scan_malzeme_satis")
            {
                return scan_malzeme_satis(parameters, _FIRMA);
            }
            else if (action == "siparis_get")
            {
                return siparis_get(parameters, _FIRMA, req_basic, dt_from, dt_to);
            }
            else if (action == "siparis_get_")
            {
                return siparis_get_(parameters, _FIRMA, req_basic);
            }
            else if (action == "irsaliye_set")
            {
                return irsaliye_set(parameters, _FIRMA, req_basic);
            }
            else if (action == "depo_get")
            {
                return depo_get(parameters, _FIRMA, req_basic);
            }
            else if (action == "depo_send")
            {
                return depo_send(parameters, _FIRMA, req_basic);
            }
            else if (action == "transfers_get")
            {
                return transfers_get(parameters, _FIRMA, req_basic, dt_from, dt_to);
            }
            else if (action == "transfers_set")
            {
                return transfers_set(parameters, _FIRMA, req_basic);
            }
            else if (action == "set_consumption")
            {
                return set_consumption(parameters, _FIRMA, req_basic);
            }
            else if (action == "transfers_between_addr_set")
            {
                return transfers_between_addr_set(parameters, _FIRMA, req_basic);
            }
            else if (action == "get_waybill_no")
            {
                return get_waybill_no(parameters, _FIRMA);
            }
            else if (action == "productions_set")
            {
                return productions_set(parameters, _FIRMA, req_basic);
            }
            else if (action == "collects_get")
            {
                return collects_get(parameters, _FIRMA, req_basic, dt_from, dt_to);
            }
            else if (action == "collects_get_")
            {
                return collects_get_(parameters, _FIRMA, req_basic);
            }
            else if (action == "collects_set")
            {
                return collects_set(parameters, _FIRMA, req_basic);
            }
            else if (action == "collects_unlock")
            {
                return collects_unlock(parameters, _FIRMA, req_basic);
            }
            else if (action == "addresses_suggest")
            {
                return addresses_suggest(parameters, _FIRMA, req_basic);
            }

            return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Action not found!")));


        }
        /// <summary>
        /// Reads username and pwd with the indexer, so both keys must be present. On success the
        /// user object is serialized into data as a JSON string nested inside the msg JSON; the
        /// failure path sets only the localized str.
        /// </summary>
        public ActionResult login(Dictionary<string, string> parameters)
        {

            msg m = new msg();

            user _user = _KULLANICILAR.login_terminal(parameters["username"], parameters["pwd"]);
            if (_user == null)
            {
                m.str = _languages.val(this.Request.Headers["lang"],"Username or password is incorrect");
            }
            else
            {
                m.success = true;
                m.data = JsonConvert.SerializeObject(_user);
            }

            return Json(m);
        }
        /// <summary>
        /// Returns the SAYIM tasks for this firm and the calling user within the resolved date
        /// range, serialized as a JSON string in data.
        /// </summary>
        public ActionResult tasks(FIRMA _FIRMA, request_basic req_basic, DateTime dt_from, DateTime dt_to)
        {
            List<SAYIM_TASK> _SAYIM_TASK = _SAYIM.get(_FIRMA.KODU, req_basic.user_code, dt_from, dt_to);
            return Json(new msg(true, "", JsonConvert.SerializeObject(_SAYIM_TASK)));
        }
        /// <summary>
        /// Looks an address code up inside the warehouse stored on the calling user (DEPO_ID), not
        /// one sent by the client. The kodu and SAYIM keys must be present.
        /// </summary>
        public ActionResult scan_address(Dictionary<string, string> parameters, request_basic req_basic, FIRMA _FIRMA)
        {
            string kodu = parameters["kodu"];
            bool is_SAYIM = parameters["SAYIM"].ToLower() == "true";
            KULLANICI _KULLANICI = _KULLANICILAR.get_(req_basic.user_code);
            int depo_id = _KULLANICI.DEPO_ID;
            ADRES _ADRES = _ADRES_SATIRLARI.scan(_FIRMA.KODU, kodu, depo_id);
            if (_ADRES == null)
            {
                return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Invalid address")));
            }
            else
            {
                if (is_SAYIM)
                {
                    // In count mode BASLIK_ID is required. int.TryParse leaves sayim_id at 0 for
                    // non-numeric text, so the query then looks for SAYIM_ID = 0.
                    string BASLIK_ID = parameters["BASLIK_ID"];
                    int sayim_id;
                    int.TryParse(BASLIK_ID, out sayim_id);
                    // The table name is built from the firm KODU, so each firm reads its own
                    // shelf-count table for this count and the address's BOLUM_ID.
                    List<Dictionary<String, Object>> _rows = dbc_sql.query(String.Format("SELECT * FROM LANRERO_{0}_SAYIM_RAFLARI WHERE SAYIM_ID = {1} AND BOLUM_ID = {2}",_FIRMA.KODU, sayim_id, _ADRES.BOLUM_ID));
                    // If no row matches, IS_ACIK keeps whatever value scan returned. When several
                    // rows match, only the first one counts.
                    if(_rows != null && _rows.Count > 0)
                    {
                        _ADRES.IS_ACIK = Convert.ToBoolean(_rows.First()["ACIK_MI"]);
                    }
                }
                return Json(new msg(true, "", JsonConvert.SerializeObject(_ADRES)));
            }
        }
        /// <summary>
        /// The BIRIM_ID, ITEM_ID, ADRES_ID, SAYIM and required keys must all be present; only
        /// BASLIK_ID is optional. Lookups are limited to the calling user's DEPO_ID.
        /// </summary>
        public ActionResult scan_lot(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            string kodu = parameters["kodu"];

            int? BIRIM_ID = convert._to_int_(parameters["BIRIM_ID"]);
            int ITEM_ID = convert._to_int(parameters["ITEM_ID"]);
            int? BASLIK_ID = parameters.ContainsKey("BASLIK_ID") ? convert._to_int_(parameters["BASLIK_ID"]) : null;
            int? ADRES_ID = convert._to_int_(parameters["ADRES_ID"]);
            bool is_SAYIM = parameters["SAYIM"].ToLower() == "true";
            bool required = parameters["required"].ToLower() == "true";

            KULLANICI _KULLANICI = _KULLANICILAR.get_(req_basic.user_code);
            int depo_id = _KULLANICI.DEPO_ID;



            // Count mode returns a SERILOT_SAYIMI straight away. The zero-quantity check, the
            // not-required fallback and the expiry check below are all skipped.
            if (is_SAYIM)
            {
                SERILOT_SAYIMI _SERILOT_SAYIMI = _SERILOT.get__sayim(_FIRMA.KODU, kodu, ITEM_ID, ADRES_ID, depo_id);
                if (_SERILOT_SAYIMI == null)
                {
                    return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Invalid lot number")));
                }
                else
                {
                    return Json(new msg(true, "", JsonConvert.SerializeObject(_SERILOT_SAYIMI)));
                }
            }

            // In normal mode the lot is looked up by warehouse, code, item, unit and address
            // together.
            SERILOT_VIEW _SERILOT_VIEW = _SERILOT.get_(_FIRMA.KODU, depo_id, kodu, ITEM_ID, BIRIM_ID, ADRES_ID);

            if (_SERILOT_VIEW == null)
            {
                // When the lot is not found and required is false, a stand-alone SERILOT_VIEW is
                // built from the item's unit data (unit name, unit id and two multipliers) with
                // -1d as its first argument, and returned as success. (int)BIRIM_ID throws if
                // BIRIM_ID was empty, which ends as "Server Error!".
                if (!required)
                {
                    MALZEME_DTO _MALZEME_ = _MALZEME.get_(_FIRMA.KODU, ITEM_ID, (int)BIRIM_ID);
                    _SERILOT_VIEW = new SERILOT_VIEW(-1d, kodu, _MALZEME_.BIRIM, _MALZEME_.BIRIM_ID, _MALZEME_.CARPAN1, _MALZEME_.CARPAN2);

                    return Json(new msg(true, "", JsonConvert.SerializeObject(_SERILOT_VIEW)));
                }
                {
                    // Reached only when required is true: a missing lot is then an error.
                    return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Invalid lot number")));
                }
            }
            else
            {
                // Only an exact zero is refused here. The scan_code_* handlers refuse any MIKTAR
                // <= 0.
                if (_SERILOT_VIEW.MIKTAR == 0)
                {
                    return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "You read a party with a quantity of 0")));
                }
            }


            // The expiry check applies only when all of these hold: a BASLIK_ID was given,
            // get_check_party_exp_date() returns 1, the header has TUR 1 and a CARI_ID, and an
            // _SKT_KAYITLARI record exists for that item and CARI.
            if (BASLIK_ID != null && _GENEL_PARAMETERLER.get_check_party_exp_date() == 1)
            {
                SIPARIS_B _SIPARIS_B = _SIPARIS.get_(_FIRMA.KODU, (int)BASLIK_ID);

                if (_SIPARIS_B != null)
                {
                    if (_SIPARIS_B.TUR == 1)
                    {
                        if (_SIPARIS_B.CARI_ID != null)
                        {
                            var _CARI = _SKT_KAYITLARI.get_(_FIRMA.KODU, ITEM_ID, (int)_SIPARIS_B.CARI_ID);
                            if (_CARI != null)
                            {
                                // Compares the record's SKT with the whole days left until the
                                // lot's SKT; TimeSpan.Days truncates toward zero. With SKT 30, a
                                // lot expiring in 20 days 5 hours gives 20, so it is refused. One
                                // expiring in 30 days 2 hours gives 30, which is not less than 30,
                                // so it is accepted. An unparsable lot SKT throws, ending as
                                // "Server Error!".
                                if (_CARI.SKT > (DateTime.Parse(_SERILOT_VIEW.SKT) - DateTime.Now).Days)
                                {
                                    return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "There is no lot with an acceptable expiration date.")));
                                }
                            }
                        }

                    }
                }
            }

            return Json(new msg(true, "", JsonConvert.SerializeObject(_SERILOT_VIEW)));
        }
        /// <summary>
        /// All keys except kodu are optional. scan_all uses bool.Parse, so any value other than
        /// "true" or "false" (case-insensitive) throws. The branch is chosen by the first row only:
        /// a non-empty LOT_NO selects lot handling, and anything else, including no rows, selects
        /// product handling.
        /// </summary>
        public ActionResult scan_code_all(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            string kodu = parameters["kodu"];

            bool scan_all = parameters.ContainsKey("scan_all") ? bool.Parse(parameters["scan_all"]) : false;
            int? AMBAR_ID = parameters.ContainsKey("AMBAR_ID") ? convert._to_int_(parameters["AMBAR_ID"]) : null;
            int? ITEM_ID = parameters.ContainsKey("ITEM_ID") ? convert._to_int_(parameters["ITEM_ID"]) : null;
            int? BIRIM_ID = parameters.ContainsKey("BIRIM_ID") ? convert._to_int_(parameters["BIRIM_ID"]) : null;

            // Searches the code across the whole firm, not just the user's warehouse. The
            // warehouse is narrowed later from AMBAR_ID or from the result rows.
            List<SERILOT_VIEW> _SERILOT_VIEWs = _SERILOT.get_all(_FIRMA.KODU, kodu);

            if (_SERILOT_VIEWs.Count() > 0 && !String.IsNullOrEmpty(_SERILOT_VIEWs.First().LOT_NO)) // lot no var
            {
                return scan_code_all_lot(_FIRMA, _SERILOT_VIEWs, kodu, AMBAR_ID, ITEM_ID, BIRIM_ID);
            }
            else
            {
                return scan_code_all_product(_FIRMA, kodu, AMBAR_ID, ITEM_ID, BIRIM_ID, scan_all);
            }
        }
        /// <summary>
        /// Keeps only rows with a positive AMBAR_ID and MIKTAR. Without AMBAR_ID, a single
        /// warehouse hit is drilled down to its addresses: none gives the warehouse list, several
        /// give the address list, and exactly one is merged into the row. Several warehouse hits
        /// return the list as is. With AMBAR_ID, a warehouse without ADRESLEMELI_TAKIP returns the
        /// unfiltered multi-warehouse list; otherwise it returns address rows for that warehouse.
        /// </summary>
        private ActionResult scan_code_all_product(FIRMA _FIRMA, string kodu, int? AMBAR_ID, int? ITEM_ID, int? BIRIM_ID, bool scan_all)
        {
            List<SERILOT_VIEW> _SERILOT_VIEWs = _BARCODE.get_barcode_malzeme(_FIRMA.KODU, kodu, scan_all).Where(x => x.AMBAR_ID > 0 && x.MIKTAR > 0).ToList();
            if (_SERILOT_VIEWs == null || _SERILOT_VIEWs.Count() == 0)
            {
                return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Invalid barcode number or product with 0 amount")));
            }

            response_scan_all _response_scan_all;
            if (!AMBAR_ID.HasValue)
            {
                if (_SERILOT_VIEWs.Count() == 1)
                {
                    SERILOT_VIEW _SERILOT_VIEW = _SERILOT_VIEWs.First();
                    // The address lookup uses the single row's own AMBAR_ID and the caller's
                    // scan_all. The same zero filter is applied.
                    var _SERILOT_VIEWs_address = _BARCODE.get_barcode_malzeme_by_address(_FIRMA.KODU, kodu, _SERILOT_VIEW.AMBAR_ID, scan_all).Where(x => x.AMBAR_ID > 0 && x.MIKTAR > 0).ToList();
                    if (_SERILOT_VIEWs_address == null || _SERILOT_VIEWs_address.Count() == 0)
                    {
                        _response_scan_all = new response_scan_all(_FIRMA.KODU,_SERILOT_VIEWs, true, true);
                    }
                    else if (_SERILOT_VIEWs_address.Count() > 1)
                    {
                        _response_scan_all = new response_scan_all(_FIRMA.KODU,_SERILOT_VIEWs_address, false, true);
                    }
                    else
                    {
                        // Exactly one address: the warehouse row takes that address's ADRES_ID and
                        // ADRES, is marked as not a party, and is paired with the barcode record
                        // for its item, unit and warehouse.
                        SERILOT_VIEW _SERILOT_VIEW_select = _SERILOT_VIEWs_address.First();
                        _SERILOT_VIEW.is_party = false;
                        _SERILOT_VIEW.ADRES_ID = _SERILOT_VIEW_select.ADRES_ID;
                        _SERILOT_VIEW.ADRES = _SERILOT_VIEW_select.ADRES;
                        BARKOD_MALZEME _BARKOD_MALZEME = _BARCODE.get(_FIRMA.KODU, _SERILOT_VIEW.ITEM_ID, _SERILOT_VIEW.BIRIM_ID, _SERILOT_VIEW.AMBAR_ID);

                        _response_scan_all = new response_scan_all(_SERILOT_VIEW, _BARKOD_MALZEME);
                    }
                }
                else
                {
                    _response_scan_all = new response_scan_all(_FIRMA.KODU,_SERILOT_VIEWs, false, true);
                }
            }
            else
            {
                // get_(AMBAR_ID.Value) is expected to return a warehouse; a null result throws
                // here and ends as "Server Error!".
                if (!_AMBARLAR.get_(AMBAR_ID.Value).ADRESLEMELI_TAKIP)
                {
                    _response_scan_all = new response_scan_all(_FIRMA.KODU,_SERILOT_VIEWs, true, true);
                }
                else
                {
                    // This lookup always passes true for the scan_all argument, whatever the
                    // client sent. The third constructor flag is true only when exactly one
                    // address row remains.
                    var _SERILOT_VIEWs_address = _BARCODE.get_barcode_malzeme_by_address(_FIRMA.KODU, kodu, (int)AMBAR_ID, true).Where(x => x.AMBAR_ID > 0 && x.MIKTAR > 0).ToList();
                    _response_scan_all = new response_scan_all(_FIRMA.KODU,_SERILOT_VIEWs_address, _SERILOT_VIEWs_address.Count() == 1, false);
                }
            }

            return Json(new msg(true, "", JsonConvert.SerializeObject(_response_scan_all)));
        }
        /// <summary>
        /// Receives the firm-wide lot rows already fetched by scan_code_all. Without AMBAR_ID, a
        /// single row is quantity-checked and then looked up again per warehouse, item and unit.
        /// Several rows are filtered to positive quantity. With AMBAR_ID, the rows are returned
        /// unfiltered when the warehouse has no ADRESLEMELI_TAKIP. Otherwise they are re-read for
        /// that warehouse, item and unit, and in that path empty ITEM_ID or BIRIM_ID makes the int
        /// casts throw.
        /// </summary>
        private ActionResult scan_code_all_lot(FIRMA _FIRMA, List<SERILOT_VIEW> _SERILOT_VIEWs, string kodu, int? AMBAR_ID, int? ITEM_ID, int? BIRIM_ID)
        {
            if (!AMBAR_ID.HasValue)
            {
                if (_SERILOT_VIEWs.Count() == 1)
                {
                    SERILOT_VIEW _SERILOT_VIEW = _SERILOT_VIEWs.First();
                    // The try/catch swallows any exception from reading or comparing MIKTAR, and
                    // processing continues as if the check passed.
                    try
                    {
                        if (_SERILOT_VIEW.MIKTAR <= 0)
                        {
                            return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "You read a party with a quantity of 0")));
                        }
                    }
                    catch (Exception) { }

                    var _SERILOT_VIEWs_depot = _SERILOT.get_all_depot(_FIRMA.KODU, kodu, _SERILOT_VIEW.AMBAR_ID, _SERILOT_VIEW.ITEM_ID, _SERILOT_VIEW.BIRIM_ID);
                    response_scan_all _response_scan_all;

                    // More than one entry for the lot in that warehouse returns the list. Zero or
                    // one entry falls to the single-party response built from the first row and
                    // its item/unit data.
                    if (_SERILOT_VIEWs_depot.Count() > 1)
                    {
                        _response_scan_all = new response_scan_all(_FIRMA.KODU,_SERILOT_VIEWs_depot, true, true);
                    }
                    else
                    {
                        _SERILOT_VIEW.is_party = true;
                        MALZEME_DTO _MALZEME_ = _MALZEME.get_(_FIRMA.KODU, _SERILOT_VIEW.ITEM_ID, _SERILOT_VIEW.BIRIM_ID);
                        _response_scan_all = new response_scan_all(_SERILOT_VIEW, _MALZEME_);
                    }

                    return Json(new msg(true, "", JsonConvert.SerializeObject(_response_scan_all)));
                }
                else // lot birden fazla malzemede var.
                {
                    // The positive-quantity filter is applied only in this branch; the single-row
                    // branch checks quantity itself.
                    _SERILOT_VIEWs = _SERILOT_VIEWs.Where(x => x.MIKTAR > 0).ToList();
                    response_scan_all _response_scan_all = new response_scan_all(_FIRMA.KODU,_SERILOT_VIEWs, false,true);
                    return Json(new msg(true, "", JsonConvert.SerializeObject(_response_scan_all)));
                }
            }
            else
            {
                // In this branch the list returned covers every warehouse where the lot was found,
                // not just AMBAR_ID, and zero-quantity rows are kept.
                if (!_AMBARLAR.get_(AMBAR_ID.Value).ADRESLEMELI_TAKIP)
                {
                    response_scan_all _response_scan_all = new response_scan_all(_FIRMA.KODU,_SERILOT_VIEWs, true, true);
                    return Json(new msg(true, "", JsonConvert.SerializeObject(_response_scan_all)));
                }
                else
                {
                    List<SERILOT_VIEW> _SERILOT_VIEWs_depot = _SERILOT.get_all_depot(_FIRMA.KODU, kodu, (int)AMBAR_ID, (int)ITEM_ID, (int)BIRIM_ID);
                    response_scan_all _response_scan_all = new response_scan_all(_FIRMA.KODU, _SERILOT_VIEWs_depot, _SERILOT_VIEWs_depot.Count() == 1, true);
                    return Json(new msg(true, "", JsonConvert.SerializeObject(_response_scan_all)));
                }
            }
        }
        /// <summary>
        /// BASLIK_ID and ADRES_ID count as absent both when the key is missing and when it converts
        /// to 0. For example, BASLIK_ID "0" becomes null, which turns off the expiry check. The
        /// lookup tries a lot first and a plain product barcode second, both within the user's
        /// DEPO_ID.
        /// </summary>
        public ActionResult scan_code_fast(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            string kodu = parameters["kodu"];

            int? BASLIK_ID = parameters.ContainsKey("BASLIK_ID") && convert._to_int(parameters["BASLIK_ID"]) != 0 ? convert._to_int_(parameters["BASLIK_ID"]) : null;
            int? ADRES_ID = parameters.ContainsKey("ADRES_ID") && convert._to_int(parameters["ADRES_ID"]) != 0 ? convert._to_int_(parameters["ADRES_ID"]) : null;
            int ITEM_ID = parameters.ContainsKey("ITEM_ID") ? convert._to_int(parameters["ITEM_ID"]) : 0;

            KULLANICI _KULLANICI = _KULLANICILAR.get_(req_basic.user_code);
            int depo_id = _KULLANICI.DEPO_ID;

            // ITEM_ID defaults to 0 when the key is absent and is passed through unchanged.
            SERILOT_VIEW _SERILOT_VIEW = _SERILOT.get__view_fast(_FIRMA.KODU, ITEM_ID, depo_id, kodu);
            if (_SERILOT_VIEW != null)
            {
                try
                {
                    if (_SERILOT_VIEW.MIKTAR <= 0)
                    {
                        return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "You read a party with a quantity of 0")));
                    }
                }
                catch (Exception) { }

                // is_party tells the client which kind of record came back: true for a lot here,
                // false for the barcode fallback below.
                _SERILOT_VIEW.is_party = true;
                // Same expiry rule as in scan_lot, except that the item comes from the found lot
                // (_SERILOT_VIEW.ITEM_ID) rather than from the request.
                if (BASLIK_ID != null && _GENEL_PARAMETERLER.get_check_party_exp_date() == 1)
                {
                    SIPARIS_B _SIPARIS_B = _SIPARIS.get_(_FIRMA.KODU, (int)BASLIK_ID);

                    if (_SIPARIS_B != null)
                    {
                        if (_SIPARIS_B.TUR == 1)
                        {
                            if (_SIPARIS_B.CARI_ID != null)
                            {
                                var _CARI = _SKT_KAYITLARI.get_(_FIRMA.KODU, _SERILOT_VIEW.ITEM_ID, (int)_SIPARIS_B.CARI_ID);
                                if (_CARI != null)
                                {
                                    if (_CARI.SKT > (DateTime.Parse(_SERILOT_VIEW.SKT) - DateTime.Now).Days)
                                    {
                                        return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "There is no lot with an acceptable expiration date.")));
                                    }
                                }
                            }

                        }
                    }
                }

                return Json(new msg(true, "", JsonConvert.SerializeObject(_SERILOT_VIEW)));
            }

            // Fallback lookup as a product barcode with count mode off, using the header, address
            // and warehouse already resolved.
            BARKOD_MALZEME _BARKOD_MALZEME = _BARCODE.get(_FIRMA.KODU, kodu, BASLIK_ID, false, ADRES_ID, depo_id);
            if (_BARKOD_MALZEME != null)
            {
                _BARKOD_MALZEME.is_party = false;
                return Json(new msg(true, "", JsonConvert.SerializeObject(_BARKOD_MALZEME)));
            }
            return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Invalid barcode number")));
        }
        /// <summary>
        /// Tries an AYIRMA record for the code first, then a lot via get__view_ayirma. Both are
        /// limited to the calling user's DEPO_ID.
        /// </summary>
        public ActionResult scan_code_ev(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            string kodu = parameters["kodu"];

            int? BASLIK_ID = parameters.ContainsKey("BASLIK_ID") && convert._to_int(parameters["BASLIK_ID"]) != 0 ? convert._to_int_(parameters["BASLIK_ID"]) : null;
            int ITEM_ID = parameters.ContainsKey("ITEM_ID") ? convert._to_int(parameters["ITEM_ID"]) : 0;

            KULLANICI _KULLANICI = _KULLANICILAR.get_(req_basic.user_code);
            int depo_id = _KULLANICI.DEPO_ID;

            // Removes fixed URL prefixes so only the trailing code is looked up. The https and
            // http forms go first; removing the bare host form first would leave the scheme text
            // in kodu.
            kodu = kodu.Replace("https://qrbox-vendor.example/boxqr/", "");
            kodu = kodu.Replace("http://qrbox-vendor.example/boxqr/", "");
            kodu = kodu.Replace("qrbox-vendor.example/boxqr/", "");
            // An exception from the AYIRMA lookup or from building the view returns "Invalid
            // barcode number" instead of the generic server error. A null result falls through to
            // the lot lookup below.
            try
            {
                AYIRMA _AYIRMA = data._AYIRMA.get_(_FIRMA.KODU, depo_id, kodu);
                if (_AYIRMA != null)
                {
                    // An AYIRMA record that exists but has VARMI false is reported with the
                    // zero-amount message, and the lot lookup is not tried.
                    if (!_AYIRMA.VARMI)
                    {
                        return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Invalid barcode number or product with 0 amount")));
                    }

                    SERILOT_VIEW _SERILOT_VIEW = new SERILOT_VIEW(_FIRMA.KODU, _AYIRMA, kodu);
                    return Json(new msg(true, "", JsonConvert.SerializeObject(_SERILOT_VIEW)));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Invalid barcode number")));
            }

            // The final argument true is passed to get__view_ayirma. The zero-quantity and expiry
            // checks that follow repeat those in scan_code_fast.
            SERILOT_VIEW _SERILOT_VIEW_ = _SERILOT.get__view_ayirma(_FIRMA.KODU, ITEM_ID, depo_id, kodu, true);
            if (_SERILOT_VIEW_ != null)
            {
                try
                {
                    if (_SERILOT_VIEW_.MIKTAR <= 0)
                    {
                        return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "You read a party with a quantity of 0")));
                    }
                }
                catch (Exception) { }

                _SERILOT_VIEW_.is_party = true;
                if (BASLIK_ID != null && _GENEL_PARAMETERLER.get_check_party_exp_date() == 1)
                {
                    SIPARIS_B _SIPARIS_B = _SIPARIS.get_(_FIRMA.KODU, (int)BASLIK_ID);

                    if (_SIPARIS_B != null)
                    {
                        if (_SIPARIS_B.TUR == 1)
                        {
                            if (_SIPARIS_B.CARI_ID != null)
                            {
                                var _CARI = _SKT_KAYITLARI.get_(_FIRMA.KODU, _SERILOT_VIEW_.ITEM_ID, (int)_SIPARIS_B.CARI_ID);
                                if (_CARI != null)
                                {
                                    if (_CARI.SKT > (DateTime.Parse(_SERILOT_VIEW_.SKT) - DateTime.Now).Days)
                                    {
                                        return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "There is no lot with an acceptable expiration date.")));
                                    }
                                }
                            }

                        }
                    }
                }

                return Json(new msg(true, "", JsonConvert.SerializeObject(_SERILOT_VIEW_)));
            }

            return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Invalid barcode number")));
        }
        /// <summary>
        /// ADRES_ID is optional and stays null when absent. There is no warehouse filter from the
        /// user here, only the firm and the address.
        /// </summary>
        public ActionResult lot_check(Dictionary<string, string> parameters, FIRMA _FIRMA)
        {
            string kodu = parameters["kodu"];

            int? ADRES_ID = parameters.ContainsKey("ADRES_ID") ? convert._to_int_(parameters["ADRES_ID"]) : null;

            SERILOT_SAYIMI _SERILOT_SAYIMI = _SERILOT.get_or_default(_FIRMA.KODU, ADRES_ID, kodu);

            if (_SERILOT_SAYIMI != null)
            {
                return Json(new msg(true, "", JsonConvert.SerializeObject(_SERILOT_SAYIMI)));
            }

            return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Invalid lot number")));
        }
        /// <summary>
        /// SAYIM_CLIENT is built from the full parameter dictionary. _SAYIM.process reports success
        /// and message through out parameters, and the resulting SAYIM_S is serialized even on
        /// failure. The message text is not passed through _languages.val here.
        /// </summary>
        public ActionResult sayim_malzeme(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            bool success = false;
            string str;
            SAYIM_CLIENT client = new SAYIM_CLIENT(parameters);
            SAYIM_S _SAYIM_S = _SAYIM.process(_FIRMA.KODU, req_basic.user_code, client, out success, out str);
            return Json(new msg(success, str, JsonConvert.SerializeObject(_SAYIM_S)));
        }
        /// <summary>
        /// Whatever _SAYIM.sayim_raf_kapat returns for the full parameter set is given directly to
        /// the msg constructor.
        /// </summary>
        public ActionResult sayim_raf_kapat(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            return Json(new msg(_SAYIM.sayim_raf_kapat(_FIRMA.KODU, req_basic.user_code, parameters)));
        }
        /// <summary>
        /// SAYIM uses bool.Parse and must be present. Unlike scan_code_fast, BASLIK_ID and ADRES_ID
        /// are converted without the zero check, so "0" is passed on as converted rather than
        /// becoming null.
        /// </summary>
        public ActionResult scan_malzeme(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            string kodu = parameters["kodu"];

            int? BASLIK_ID = parameters.ContainsKey("BASLIK_ID") ? convert._to_int_(parameters["BASLIK_ID"]) : null;
            int? ADRES_ID = parameters.ContainsKey("ADRES_ID") ? convert._to_int_(parameters["ADRES_ID"]) : null;
            bool SAYIM = bool.Parse(parameters["SAYIM"]);

            KULLANICI _KULLANICI = _KULLANICILAR.get_(req_basic.user_code);
            int depo_id = _KULLANICI.DEPO_ID;

            BARKOD_MALZEME _BARKOD_MALZEME = _BARCODE.get(_FIRMA.KODU, kodu, BASLIK_ID, SAYIM, ADRES_ID, depo_id);
            if (_BARKOD_MALZEME != null)
            {
                return Json(new msg(true, "", JsonConvert.SerializeObject(_BARKOD_MALZEME)));

            }
            return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Invalid product!")));
        }
        /// <summary>
        /// BOLUM_ID is required and passed to the lookup as the raw string. No user warehouse is
        /// applied, unlike scan_malzeme.
        /// </summary>
        public ActionResult scan_malzeme_satis(Dictionary<string, string> parameters, FIRMA _FIRMA)
        {
            string kodu = parameters["kodu"];

            string BOLUM_ID = parameters["BOLUM_ID"];
            BARKOD_MALZEME _BARKOD_MALZEME = _BARCODE.get(_FIRMA.KODU, kodu, BOLUM_ID);

            if (_BARKOD_MALZEME != null)
            {
                return Json(new msg(true, "", JsonConvert.SerializeObject(_BARKOD_MALZEME)));

            }
            return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Invalid product!")));
        }
        /// <summary>
        /// Lists orders, filtered by the SATIS flag, followed by the user's SEVKIYAT headers
        /// converted to SIPARIS_B_DTO, so both appear in one list in that order. The SATIS key must
        /// be present.
        /// </summary>
        public ActionResult siparis_get(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic, DateTime dt_from, DateTime dt_to)
        {
            List<SIPARIS_B_DTO> _SIPARIS_B_DTO = _SIPARIS.get(_FIRMA.KODU, req_basic.user_code, convert._to_bool(parameters["SATIS"]), dt_from, dt_to);
            List<SEVKIYAT_B_DTO> _SEVKIYAT_B_DTO = _SEVKIYAT.get(_FIRMA.KODU, req_basic.user_code, dt_from, dt_to, false);

            _SIPARIS_B_DTO = _SIPARIS_B_DTO.Concat<SIPARIS_B_DTO>(_SEVKIYAT_B_DTO.Select(x => new SIPARIS_B_DTO(x))).ToList();

            return Json(new msg(true, "", JsonConvert.SerializeObject(_SIPARIS_B_DTO)));
        }
        /// <summary>
        /// type "order" returns the order rows. Any other value, including a mistyped one, is
        /// treated as a shipment: its rows are read with "7", and the header is locked to the
        /// calling user only when rows came back. collects_unlock is the action that calls
        /// _SEVKIYAT.unlock_ for a BASLIK_ID.
        /// </summary>
        public ActionResult siparis_get_(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            if (parameters["type"] == "order")
            {
                List<SIPARIS_S_ITEM> _SIPARIS_S_ITEM = _SIPARIS.get_rows(_FIRMA.KODU, convert._to_int(parameters["BASLIK_ID"]),true);
                return Json(new msg(true, "", JsonConvert.SerializeObject(_SIPARIS_S_ITEM)));
            }

            List<SEVKIYAT_S_ITEM> _SEVKIYAT_S_ITEM = _SEVKIYAT.get_rows(_FIRMA.KODU, convert._to_int(parameters["BASLIK_ID"]), "7");
            if (_SEVKIYAT_S_ITEM != null && _SEVKIYAT_S_ITEM.Count() > 0)
            {
                _SEVKIYAT.lock_(_FIRMA.KODU, req_basic.user_code, convert._to_int(parameters["BASLIK_ID"]));
            }

            return Json(new msg(true, "", JsonConvert.SerializeObject(_SEVKIYAT_S_ITEM)));
        }
        /// <summary>
        /// The lang header is passed into the call, and the returned str is also translated here
        /// before replying.
        /// </summary>
        public ActionResult irsaliye_set(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            msg _msg = _F.set(_FIRMA.KODU, req_basic.user_code, parameters, this.Request.Headers["lang"]);
            _msg.str = _languages.val(this.Request.Headers["lang"], _msg.str);
            return Json(_msg);
        }
        /// <summary>
        /// address_less_only is optional but must be "true" or "false" when sent. The list comes
        /// from _AMBARLAR.get_except_me using the user code, firm ID and KODU.
        /// </summary>
        public ActionResult depo_get(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            bool address_less_only = false;
            if (parameters.ContainsKey("address_less_only"))
            {
                address_less_only = bool.Parse(parameters["address_less_only"]);
            }
            List<AMBAR> _AMBAR = _AMBARLAR.get_except_me(req_basic.user_code, _FIRMA.ID, _FIRMA.KODU, address_less_only);
            return Json(new msg(true, "", JsonConvert.SerializeObject(_AMBAR)));
        }
        /// <summary>
        /// The returned message is sent as is, without the _languages.val pass that irsaliye_set
        /// applies.
        /// </summary>
        public ActionResult depo_send(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            msg _msg = _F.set_depo_send(_FIRMA.KODU, req_basic.user_code, parameters, this.Request.Headers["lang"],false);
            return Json(_msg);
        }
        /// <summary>
        /// Uses the resolved date range; the parameters are not read.
        /// </summary>
        public ActionResult transfers_get(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic, DateTime dt_from, DateTime dt_to)
        {
            List<FBASLIK_DTO> _FBASLIK = _F.get_transfers(req_basic.user_code, _FIRMA.KODU, dt_from, dt_to);
            return Json(new msg(true, "", JsonConvert.SerializeObject(_FBASLIK)));
        }
        /// <summary>
        /// The lang header goes into the call, and the returned str is translated again here.
        /// </summary>
        public ActionResult transfers_set(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            msg _msg = _F.set_transfers(req_basic.user_code, _FIRMA.KODU, parameters, this.Request.Headers["lang"]);
            _msg.str = _languages.val(this.Request.Headers["lang"], _msg.str);
            return Json(_msg);
        }
        /// <summary>
        /// Goes through _ADRES_SATIRLARI.set_between_addr rather than the handlers used for the
        /// other set actions. Only the returned text is localized here.
        /// </summary>
        public ActionResult transfers_between_addr_set(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            msg _msg = _ADRES_SATIRLARI.set_between_addr(_FIRMA.KODU, req_basic.user_code, parameters);
            _msg.str = _languages.val(this.Request.Headers["lang"], _msg.str);
            return Json(_msg);
        }
        /// <summary>
        /// The returned message is sent without a _languages.val pass.
        /// </summary>
        public ActionResult set_consumption(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            msg _msg = _F.set_consumption(_FIRMA.KODU, req_basic.user_code, parameters, this.Request.Headers["lang"]);
            return Json(_msg);
        }
        /// <summary>
        /// The type key must be present. A null or empty number is reported as "Server Error!". A
        /// valid number is placed in data as plain text, not JSON-serialized like the other
        /// payloads.
        /// </summary>
        public ActionResult get_waybill_no(Dictionary<string, string> parameters, FIRMA _FIRMA)
        {
            string FATIRSNO = @global.get_fis_no(_FIRMA.KODU, parameters["type"]);
            if (String.IsNullOrEmpty(FATIRSNO))
            {
                return Json(new msg(false, _languages.val(this.Request.Headers["lang"], "Server Error!")));
            }
            return Json(new msg(true, "", FATIRSNO));
        }
        /// <summary>
        /// Unlike depo_send and set_consumption, no lang header is passed in, but the returned str
        /// is translated here.
        /// </summary>
        public ActionResult productions_set(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            msg _msg = _F.set_productions(_FIRMA.KODU, req_basic.user_code, parameters);
            _msg.str = _languages.val(this.Request.Headers["lang"], _msg.str);
            return Json(_msg);
        }
        /// <summary>
        /// Always passes true and an empty string as the last filter arguments. Every returned
        /// header has type set to "plan" before serialization.
        /// </summary>
        public ActionResult collects_get(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic, DateTime dt_from, DateTime dt_to)
        {
            List<SIPARIS_B_DTO> siparisler = _SIPARIS.get_collect(_FIRMA.KODU, req_basic.user_code, true, dt_from, dt_to, "");
            foreach (var _SIPARIS in siparisler)
            {
                _SIPARIS.type = "plan";
            }
            return Json(new msg(true, "", JsonConvert.SerializeObject(siparisler)));
        }
        /// <summary>
        /// BASLIK_ID must be present. This method only reads rows and takes no lock, unlike the
        /// shipment branch of siparis_get_.
        /// </summary>
        public ActionResult collects_get_(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            List<SIPARIS_S_ITEM> _SIPARIS_S_ITEM = _SIPARIS.get_rows_collect(_FIRMA.KODU, convert._to_int(parameters["BASLIK_ID"]));
            return Json(new msg(true, "", JsonConvert.SerializeObject(_SIPARIS_S_ITEM)));
        }
        /// <summary>
        /// Translation is skipped when str is null or empty, so an empty message reaches the client
        /// unchanged.
        /// </summary>
        public ActionResult collects_set(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            msg _msg = _F.set_collect(_FIRMA.KODU, req_basic.user_code, parameters, this.Request.Headers["lang"]);
            if (!String.IsNullOrEmpty(_msg.str))
            {
                _msg.str = _languages.val(this.Request.Headers["lang"], _msg.str);
            }

            return Json(_msg);
        }
        /// <summary>
        /// Always replies with success, whatever unlock_ did. BASLIK_ID must be present.
        /// </summary>
        public ActionResult collects_unlock(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            _SEVKIYAT.unlock_(_FIRMA.KODU, convert._to_int(parameters["BASLIK_ID"]));
            return Json(new msg(true));
        }
        /// <summary>
        /// Suggestions are limited to the calling user's DEPO_ID. ITEM_ID and BIRIM_ID must both be
        /// present, and the result is a list of ADRES_MALZEME_MIKTAR entries.
        /// </summary>
        public ActionResult addresses_suggest(Dictionary<string, string> parameters, FIRMA _FIRMA, request_basic req_basic)
        {
            KULLANICI _KULLANICI = _KULLANICILAR.get_(req_basic.user_code);
            int depo_id = _KULLANICI.DEPO_ID;

            List<ADRES_MALZEME_MIKTAR> _ADRES_MALZEME_MIKTAR = _ADRES_SATIRLARI.suggest(_FIRMA.KODU, depo_id, convert._to_int(parameters["ITEM_ID"]), convert._to_int(parameters["BIRIM_ID"]));
            return Json(new msg(true, "", JsonConvert.SerializeObject(_ADRES_MALZEME_MIKTAR)));
        }
    }
}
