using DORROLOR.data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace DORROLOR.Tests
{
    /// <summary>
    /// The program as the tests drive it: its own startup on a TestServer, its config.txt in a
    /// folder of the test's own, languages loaded as Program.Main loads them.
    /// </summary>
    public class api_client : IDisposable
    {
        public readonly string folder = Directory.CreateTempSubdirectory("dorrolor").FullName;
        readonly TestServer server;
        public readonly HttpClient http;

        public api_client(string config = "")
        {
            File.WriteAllText(Path.Combine(folder, "config.txt"), "port~8081\n" + config);
            Directory.CreateDirectory(Path.Combine(folder, "languages"));
            foreach (var f in new[] { "en.json", "tr.json" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, "languages", f), Path.Combine(folder, "languages", f));
            model.entity.directory_current = folder;
            _languages.load();
            server = new TestServer(new WebHostBuilder().UseStartup<startup>().UseContentRoot(folder));
            http = server.CreateClient();
        }

        /// <summary>POST /api as a terminal sends it: data is the parameters as a JSON string.</summary>
        public JObject post(string action, object data = null, string lang = "en")
        {
            var body = JsonConvert.SerializeObject(new { action, data = data == null ? null : JsonConvert.SerializeObject(data) });
            var req = new HttpRequestMessage(HttpMethod.Post, "/api") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            req.Headers.Add("lang", lang);
            var res = http.SendAsync(req).Result;
            return JObject.Parse(res.Content.ReadAsStringAsync().Result);
        }

        public void Dispose()
        {
            http.Dispose();
            server.Dispose();
        }
    }
}
