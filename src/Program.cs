/*
 * Starts the web server. It first resolves the working directory and loads language data, then
 * reads the port from config. It builds a Kestrel host with the startup class, rooted at that
 * directory. The host runs in the console under a debugger or with --debug, and otherwise as a
 * custom service. Two static helpers build sample payloads and print them to the console.
 */
using Microsoft.AspNetCore.Hosting;
using DORROLOR.business;
using DORROLOR.ctrl;
using DORROLOR.data;
using MyLibrary;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using DORROLOR.model;
namespace DORROLOR
{
    class Program
    {
        /// <summary>
        /// Entry point: resolve the working directory and language data before reading config,
        /// since the config value and content root depend on it. Any exception is printed and the
        /// process exits with 1.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                _io.find_directory_current();
                _languages.load();
                // Read only after the directory lookup above, since the config value depends on
                // it.
                var _PORT = _io._config_value("port");
                // A missing or empty port falls back to 8081.
                if (string.IsNullOrEmpty(_PORT)) _PORT = "8081";
                var host = new WebHostBuilder()
                    .UseStartup<startup>()
                    .UseKestrel()
                    .UseContentRoot(model.entity.directory_current)
                    .ConfigureKestrel((context, options) =>
                    {
                        // Binds every IPv4 interface. A non-numeric port makes int.Parse throw;
                        // the catch below prints the error and Main returns 1.
                        options.Listen(IPAddress.Any, int.Parse(_PORT), listenOptions =>
                        {
                            // Lets HTTP/1.1 and HTTP/2 clients share the one endpoint.
                            listenOptions.Protocols = Microsoft.AspNetCore.Server.Kestrel.Core.HttpProtocols.Http1AndHttp2;
                        });
                    })
                    .Build();

                // Console mode is chosen when a debugger is attached or when any argument equals
                // "--debug" exactly.
                if (Debugger.IsAttached || args.Contains("--debug"))
                {
                    // Blocks until the host shuts down, so Main returns 0 only after shutdown.
                    host.Run();
                }
                else host.RunAsCustomService();
            }
            catch (Exception e) { Console.WriteLine(e); return 1; }
            return 0;
        }
        static void test_2()
        {

            // The braced tokens stay as literal text; nothing here substitutes them.
            string response = "<GVPSRequest><Mode>PROD</Mode><Version>v0.01</Version><Terminal><ProvUserID>PROVAUT</ProvUserID><HashData>{hashdata}</HashData><UserID>{user_id}</UserID><ID>{terminal_id}</ID><MerchantID>{merchant_id}</MerchantID></Terminal><Customer><IPAddress>127.0.0.1</IPAddress><EmailAddress>user%40mail.example</EmailAddress></Customer><Order><OrderID>00e2c353-f05e-48ed-b372-8a34f575e2f5</OrderID></Order><Transaction><Type>sales</Type><Amount>100</Amount><CurrencyCode>949</CurrencyCode><CardholderPresentCode>13</CardholderPresentCode><MotoInd>H</MotoInd><Secure3D><AuthenticationCode>{authentication_code}</AuthenticationCode><SecurityLevel></SecurityLevel><TxnID>{txn_id}</TxnID><Md>{md}</Md></Secure3D></Transaction></GVPSRequest>";

            // The dictionary this returns is not kept, so the next line prints the unchanged XML
            // string.
            stringify.xml_to_dictionary(response);

            Console.WriteLine(response);
        }
        static void test()
        {
            // Builds one order header with a single line, then wraps it in a request envelope.
            model.SIPARIS_B_DTO_CLIENT s_debet = new model.SIPARIS_B_DTO_CLIENT();
            s_debet.FIS_NO = "STI000157";
            s_debet.CARI_ID = 2;
            s_debet.AMBAR_ID = 2;
            s_debet.BELGE_NO = "315161";
            s_debet.ACIKLAMASI = "ACIKLAMA";
            s_debet.TESLIM_TARIHI = DateTime.Now;
            s_debet.TUR = 0;


            model.SIPARIS_S_DTO_CLIENT s = new model.SIPARIS_S_DTO_CLIENT();
            s.ITEM_ID = 3;
            s.BIRIM_ID = 13;
            s.MIKTAR = 4;
            s.BIRIM_FIYAT = 6;
            s.KDV_ORAN = 18;
            s.INDIRIM_TURU = false;
            s.INDIRIM = 5;

            // A new list is assigned here so that the line below has a collection to add to.
            s_debet.SATIRS = new List<model.SIPARIS_S_DTO_CLIENT>();
            s_debet.SATIRS.Add(s);





            var requestModel = new model.dto.request();
            requestModel.action = "orders_set";
            // data holds the order as a JSON string. The outer SerializeObject then writes it as
            // an escaped string value, not as a nested object.
            requestModel.data = JsonConvert.SerializeObject(s_debet);

            var _str_json = JsonConvert.SerializeObject(requestModel);
            Console.WriteLine(_str_json);
        }
    }
}
