// A plain stand-in for the bank's card payment services (a billing service, not rebuilt here):
//   POST /3d    takes the 3-D Secure form that the back end posts and answers an HTML page whose
//               form posts the 3-D result to the successurl or errorurl it was given;
//   POST /prov  takes the provisioning XML and answers the bank's XML with ReasonCode and Message.
// It declines every payment (mdstatus 0, ReasonCode 05) unless its caller sets approve.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Bank
{
    /// <summary>
    /// The approve flag is the only switch between success and decline; every other field is filled
    /// the same way for each order.
    /// </summary>
    public class bank_server : IDisposable
    {
        readonly WebApplication app;
        public bool approve { get; set; }
        public string last_provision { get; private set; }
        public int port { get; }

        public bank_server(int port)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            app = builder.Build();
            app.MapPost("/3d", secure_3d);
            app.MapPost("/prov", provision);
            app.StartAsync().GetAwaiter().GetResult();
            this.port = new Uri(app.Urls.First()).Port;
        }

        async Task secure_3d(HttpContext context)
        {
            var form = await context.Request.ReadFormAsync();
            var fields = form.Keys.Where(k => !k.StartsWith("card")).ToDictionary(k => k, k => form[k].ToString());
            string order_id = fields.GetValueOrDefault("orderid", "");
            fields["oid"] = order_id;
            fields["clientid"] = fields.GetValueOrDefault("terminalid", "");
            fields["mdstatus"] = approve ? "1" : "0";
            fields["mderrormessage"] = approve ? "" : "Not authenticated";
            fields["response"] = approve ? "Approved" : "Declined";
            fields["procreturncode"] = approve ? "00" : "05";
            fields["errmsg"] = approve ? "" : "Declined";
            fields["eci"] = approve ? "02" : "";
            // The cavv, xid and md values here are Base64 of a fixed prefix and the order id, so
            // one order always gets the same values, while in real 3-D Secure they come from the
            // card issuer's authentication.
            fields["cavv"] = approve ? Convert.ToBase64String(Encoding.UTF8.GetBytes("cavv" + order_id)) : "";
            fields["xid"] = approve ? Convert.ToBase64String(Encoding.UTF8.GetBytes("xid" + order_id)) : "";
            fields["md"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("md" + order_id));
            string action = approve ? fields.GetValueOrDefault("successurl", "") : fields.GetValueOrDefault("errorurl", "");

            var html = new StringBuilder();
            html.Append("<html><body onload=\"document.forms[0].submit()\"><h1>3-D Secure</h1>");
            html.Append($"<p>Order {WebUtility.HtmlEncode(order_id)}</p><form method=\"post\" action=\"{WebUtility.HtmlEncode(action)}\">");
            foreach (var f in fields)
                html.Append($"<input type=\"hidden\" name=\"{WebUtility.HtmlEncode(f.Key)}\" value=\"{WebUtility.HtmlEncode(f.Value)}\"/>");
            html.Append("</form></body></html>");
            context.Response.ContentType = "text/html; charset=utf-8";
            await context.Response.WriteAsync(html.ToString());
        }

        async Task provision(HttpContext context)
        {
            string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            last_provision = body;
            string order_id = "";
            try { order_id = XDocument.Parse(body).Descendants("OrderID").FirstOrDefault()?.Value ?? ""; }
            catch (Exception) { }
            // Approval depends only on approve and a non-empty OrderID; the card and amount in the
            // XML are never read, though the bank's answer depends on them.
            bool approved = approve && order_id != "";
            var xml = new XElement("GVPSResponse",
                new XElement("Mode"),
                new XElement("Order", new XElement("OrderID", order_id)),
                new XElement("Transaction",
                    new XElement("Response",
                        new XElement("Source", "HOST"),
                        new XElement("Code", approved ? "00" : "05"),
                        new XElement("ReasonCode", approved ? "00" : "05"),
                        new XElement("Message", approved ? "Approved" : "Declined"),
                        new XElement("ErrorMsg", approved ? "" : "Declined"))));
            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.WriteAsync(xml.ToString(SaveOptions.DisableFormatting));
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
        }
    }
}
