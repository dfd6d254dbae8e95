using DORROLOR.data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SqlServer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace DORROLOR.Tests
{
    /// <summary>
    /// The program as the tests drive it: its own startup on a TestServer, its config.txt, languages and
    /// wwwroot in a folder of the test's own, languages loaded as Program.Main loads them, and a database on
    /// the SQL Server stand-in made anew from src/db/schema.sql, seed.sql and the test's rows.
    /// </summary>
    public class api_client : IDisposable
    {
        // One stand-in for the run: the program's one static SqlConnection stays connected to it.
        static readonly Lazy<tds_server> sql_server = new Lazy<tds_server>(() => new tds_server(0, ":memory:"));

        public readonly string folder = Directory.CreateTempSubdirectory("dorrolor").FullName;
        readonly TestServer server;
        public readonly HttpClient http;
        public const int user = 5;
        public static readonly string token = business.stringify.token(user);

        public api_client(string config = "", string rows = null, bool seed = true, params string[] files)
        {
            if (rows != null || seed)
            {
                sql_server.Value.reset();
                sql("schema.sql");
                if (seed) sql("seed.sql");
                foreach (var file in files) sql(file);
                if (rows != null) run(rows);
            }
            File.WriteAllText(Path.Combine(folder, "config.txt"),
                $"port~8081\ndb~Server=127.0.0.1,{sql_server.Value.port};Database=lanrero;User Id=sa;Password=x;Encrypt=false\n{config}");
            foreach (var f in new[] { "languages/en.json", "languages/tr.json", "wwwroot/pay_garanti_verification.xml" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, f)));
                File.Copy(Path.Combine(AppContext.BaseDirectory, f), Path.Combine(folder, f));
            }
            model.entity.directory_current = folder;
            _languages.load();
            server = new TestServer(new WebHostBuilder().UseStartup<startup>().UseContentRoot(folder));
            http = server.CreateClient();
        }

        static void sql(string file) => run(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, file)));

        /// <summary>Runs T-SQL on the database; the first error fails the test.</summary>
        public static List<outcome> run(string script)
        {
            var result = sql_server.Value.run_script(script);
            var error = result.FirstOrDefault(x => x.error != null);
            if (error != null) throw new Exception(error.error);
            return result;
        }

        /// <summary>The rows of a query, as dictionaries.</summary>
        public static List<Dictionary<string, object>> rows(string query)
        {
            var o = run(query).Last(x => x.names != null);
            return o.rows.Select(r => o.names.Select((n, i) => (n, v: o.types[i] == 'i' && r[i] is long l ? (int)l : r[i])).ToDictionary(x => x.n, x => x.v)).ToList();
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

        /// <summary>An authenticated call of the seed's user: the token and user_code join the parameters.</summary>
        public JObject call(string action, object parameters = null)
        {
            var data = JObject.FromObject(parameters ?? new { });
            data["user_code"] = user;
            data["token"] = token;
            return post(action, data);
        }

        /// <summary>The data of a successful answer, parsed.</summary>
        public static JToken data(JObject res)
        {
            assert_success(res);
            return JToken.Parse((string)res["data"]);
        }

        static void assert_success(JObject res)
        {
            if (!(bool)res["success"]) throw new Exception("call failed: " + res.ToString(Formatting.None));
        }

        public void Dispose()
        {
            http.Dispose();
            server.Dispose();
        }
    }
}
