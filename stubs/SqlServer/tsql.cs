// Part of the SQL Server stand-in (stubs/SqlServer): it runs the T-SQL that the back end and
// src/db/schema.sql send on SQLite. Batches are split into statements (also where no ';' stands
// between them), IF [NOT] EXISTS ... BEGIN ... END ELSE, CREATE PROCEDURE and EXEC are carried
// out here, and each plain statement is rewritten only where SQLite lacks the T-SQL construct:
// TOP n, ISNULL, SCOPE_IDENTITY(), GETDATE(), dbo., N'', IDENTITY and NVARCHAR(MAX) in CREATE
// TABLE, date-only literals compared with datetime text.
using Microsoft.Data.Sqlite;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    /// <summary>One result set, or the row count of a statement, or the error that stopped the batch.</summary>
    public class outcome
    {
        public List<string> names;
        public List<char> types;
        public List<object[]> rows;
        public long? count;
        public byte cur_cmd = 0xC1;
        public string error;
        public int error_number;
    }

    public class tsql
    {
        readonly SqliteConnection db;
        static readonly CultureInfo tr = new CultureInfo("tr-TR");

        public tsql(SqliteConnection db)
        {
            this.db = db;
            // GETDATE() gives local time as text to whole seconds, while SQL Server's returns a
            // DATETIME with fractions of a second.
            db.CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), isDeterministic: false);
            // Both collation names compare under the tr-TR culture, ignoring case and trailing
            // spaces, so under SQL_Latin1_General_CP1_CI_AS 'i' and 'I' count as different, while
            // SQL Server treats them as equal in that collation.
            foreach (var name in new[] { "Turkish_CI_AS", "SQL_Latin1_General_CP1_CI_AS" })
                db.CreateCollation(name, (a, b) => tr.CompareInfo.Compare(a.TrimEnd(' '), b.TrimEnd(' '), CompareOptions.IgnoreCase));
            run("CREATE TABLE IF NOT EXISTS sys_procedures (name TEXT PRIMARY KEY COLLATE NOCASE, parameters TEXT, body TEXT)", null);
        }

        /// <summary>Runs a script: batches separated by GO lines.</summary>
        public List<outcome> run_script(string script)
        {
            var all = new List<outcome>();
            foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length == 0) continue;
                var r = run(batch, null);
                all.AddRange(r);
                if (r.Any(x => x.error != null)) break;
            }
            return all;
        }

        public List<outcome> run(string sql, Dictionary<string, object> parameters)
        {
            var outcomes = new List<outcome>();
            parameters = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>(), StringComparer.OrdinalIgnoreCase);
            try
            {
                // SET NOCOUNT is dropped, so row counts are still reported for each statement, as
                // with NOCOUNT OFF.
                sql = Regex.Replace(sql, @"\bSET\s+NOCOUNT\s+(ON|OFF)\s*;?", "", RegexOptions.IgnoreCase);
                var proc = Regex.Match(sql, @"^\s*CREATE\s+PROC(EDURE)?\s+(\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                // A CREATE PROCEDURE batch only stores its text; the body is parsed each time EXEC
                // runs it, so a syntax error shows up there, while SQL Server rejects it when the
                // procedure is created.
                if (proc.Success)
                {
                    run("INSERT OR REPLACE INTO sys_procedures (name, parameters, body) VALUES (@n, @p, @b)",
                        new Dictionary<string, object> { { "@n", proc.Groups[3].Value }, { "@p", proc.Groups[4].Value }, { "@b", proc.Groups[5].Value } }, outcomes);
                    return outcomes;
                }
                // A statement that is only SELECT SCOPE_IDENTITY() runs in a scope of its own on
                // SQL Server, where no row was inserted: it gives NULL.
                if (Regex.IsMatch(sql, @"^\s*SELECT\s+SCOPE_IDENTITY\(\)\s*;?\s*$", RegexOptions.IgnoreCase))
                    sql = "SELECT NULL";
                var tokens = tokenize(sql);
                int i = 0;
                run_nodes(parse_block(sql, tokens, ref i, false), parameters, outcomes);
            }
            catch (sql_error e)
            {
                outcomes.Add(new outcome { error = e.Message, error_number = e.number });
            }
            catch (SqliteException e)
            {
                outcomes.Add(new outcome { error = e.Message, error_number = error_number(e.Message) });
            }
            return outcomes;
        }

        class sql_error : Exception
        {
            public int number;
            public sql_error(int number, string message) : base(message) { this.number = number; }
        }

        /// <summary>
        /// Error numbers are chosen from SQLite's message text, and anything not matched gets
        /// 50000; the message itself stays SQLite's, not SQL Server's.
        /// </summary>
        static int error_number(string message)
        {
            if (message.Contains("no such table")) return 208;
            if (message.Contains("no such column")) return 207;
            if (message.Contains("UNIQUE constraint")) return 2627;
            if (message.Contains("syntax error")) return 102;
            return 50000;
        }

        // ---- tokens and statements ----

        struct token
        {
            public int start, end;
            public string word;   // upper-case keyword or identifier, null for other tokens
            public char kind;     // w word, s string, p punctuation, o other
        }

        static List<token> tokenize(string s)
        {
            var list = new List<token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < s.Length && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? s.Length : e + 2; continue; }
                int start = i;
                if (c == '\'' || c == '"' || c == '[')
                {
                    char close = c == '[' ? ']' : c;
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == close)
                        {
                            if (i + 1 < s.Length && s[i + 1] == close) { i += 2; continue; }
                            i++; break;
                        }
                        i++;
                    }
                    list.Add(new token { start = start, end = i, kind = c == '\'' ? 's' : 'w' });
                    continue;
                }
                if (char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                    list.Add(new token { start = start, end = i, kind = 'w', word = s.Substring(start, i - start).ToUpperInvariant() });
                    continue;
                }
                list.Add(new token { start = start, end = i + 1, kind = 'p', word = c.ToString() });
                i++;
            }
            return list;
        }

        abstract class node { }
        class statement : node { public string sql; }
        class if_node : node { public bool not; public string exists; public List<node> then_, else_; }

        static readonly HashSet<string> starters = new HashSet<string> { "SELECT", "INSERT", "UPDATE", "DELETE", "IF", "ELSE", "BEGIN", "END", "EXEC", "EXECUTE", "CREATE", "DROP", "WITH" };

        List<node> parse_block(string sql, List<token> t, ref int i, bool until_end)
        {
            var nodes = new List<node>();
            while (i < t.Count)
            {
                if (t[i].word == ";") { i++; continue; }
                if (t[i].word == "END")
                {
                    if (!until_end) throw new sql_error(156, "Incorrect syntax near the keyword 'END'.");
                    i++;
                    return nodes;
                }
                nodes.Add(parse_statement(sql, t, ref i));
            }
            if (until_end) throw new sql_error(102, "Incorrect syntax: BEGIN without END.");
            return nodes;
        }

        node parse_statement(string sql, List<token> t, ref int i)
        {
            if (t[i].word == "BEGIN" && !(i + 1 < t.Count && (t[i + 1].word == "TRAN" || t[i + 1].word == "TRANSACTION")))
            {
                i++;
                var block = parse_block(sql, t, ref i, true);
                return new if_node { exists = null, then_ = block };
            }
            if (t[i].word == "IF")
            {
                var n = new if_node();
                i++;
                if (i < t.Count && t[i].word == "NOT") { n.not = true; i++; }
                // Only IF [NOT] EXISTS (...) is understood; any other IF condition that SQL Server
                // accepts raises error 102 here.
                if (i >= t.Count || t[i].word != "EXISTS") throw new sql_error(102, "Only IF [NOT] EXISTS (...) is supported.");
                i++;
                int open = i, depth = 0;
                for (; i < t.Count; i++)
                {
                    if (t[i].word == "(") depth++;
                    else if (t[i].word == ")" && --depth == 0) break;
                }
                if (i >= t.Count) throw new sql_error(102, "Incorrect syntax near 'EXISTS'.");
                n.exists = sql.Substring(t[open].start, t[i].end - t[open].start);
                i++;
                n.then_ = new List<node> { parse_statement(sql, t, ref i) };
                while (i < t.Count && t[i].word == ";") i++;
                if (i < t.Count && t[i].word == "ELSE")
                {
                    i++;
                    n.else_ = new List<node> { parse_statement(sql, t, ref i) };
                }
                return n;
            }
            int first = i;
            string kind = t[i].word;
            bool values_seen = false;
            int paren = 0, case_depth = 0;
            i++;
            for (; i < t.Count; i++)
            {
                string w = t[i].word;
                if (w == "(") { paren++; continue; }
                if (w == ")") { paren--; continue; }
                if (paren > 0 || t[i].kind == 's') continue;
                if (w == ";") break;
                if (w == "CASE") { case_depth++; continue; }
                if (case_depth > 0 && (w == "END" || w == "ELSE"))
                {
                    if (w == "END") case_depth--;
                    continue;
                }
                if (w == "VALUES") values_seen = true;
                if (kind == "CREATE" || kind == "WITH" || w == null || !starters.Contains(w)) continue;
                if (w == "SELECT")
                {
                    string before = t[i - 1].word;
                    if (kind == "INSERT" && !values_seen) continue;
                    if (before == "UNION" || before == "ALL" || before == "EXCEPT" || before == "INTERSECT" || before == "AS") continue;
                }
                break;
            }
            return new statement { sql = sql.Substring(t[first].start, t[i - 1].end - t[first].start) };
        }

        void run_nodes(List<node> nodes, Dictionary<string, object> parameters, List<outcome> outcomes)
        {
            foreach (var n in nodes)
            {
                if (n is statement s)
                {
                    run_statement(s.sql, parameters, outcomes);
                }
                else if (n is if_node f)
                {
                    bool take = true;
                    if (f.exists != null)
                    {
                        var r = new List<outcome>();
                        run("SELECT EXISTS" + rewrite(f.exists), parameters, r);
                        take = Convert.ToInt64(r[0].rows[0][0]) != 0;
                        if (f.not) take = !take;
                    }
                    if (take) run_nodes(f.then_, parameters, outcomes);
                    else if (f.else_ != null) run_nodes(f.else_, parameters, outcomes);
                }
            }
        }

        void run_statement(string sql, Dictionary<string, object> parameters, List<outcome> outcomes)
        {
            var exec = Regex.Match(sql, @"^(EXEC|EXECUTE)\s+(\[?dbo\]?\.)?\[?(\w+)\]?(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (exec.Success)
            {
                run_procedure(exec.Groups[3].Value, exec.Groups[4].Value, parameters, outcomes);
                return;
            }
            run(rewrite(sql), parameters, outcomes);
        }

        /// <summary>EXEC name @p = value, ...: runs the stored body with its own parameters.</summary>
        void run_procedure(string name, string args, Dictionary<string, object> parameters, List<outcome> outcomes)
        {
            var r = new List<outcome>();
            run("SELECT parameters, body FROM sys_procedures WHERE name = @n", new Dictionary<string, object> { { "@n", name } }, r);
            if (r[0].rows.Count == 0) throw new sql_error(2812, $"Could not find stored procedure '{name}'.");
            var declared = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // A declared parameter without a default becomes NULL when EXEC leaves it out, where
            // SQL Server fails with error 201.
            foreach (Match m in Regex.Matches((string)r[0].rows[0][0], @"(@\w+)\s+[\w]+(\s*\([^)]*\))?(\s*=\s*('(?:[^']|'')*'|[-\w.]+))?"))
                declared[m.Groups[1].Value] = m.Groups[4].Success ? literal(m.Groups[4].Value, parameters) : DBNull.Value;
            // Only named arguments (@p = value) are taken: positional arguments are ignored, and
            // OUTPUT is accepted but no value is copied back to the caller's variable, unlike SQL
            // Server.
            foreach (Match m in Regex.Matches(args, @"(@\w+)\s*=\s*('(?:[^']|'')*'|@\w+|[-\w.]+)(\s+OUTPUT)?", RegexOptions.IgnoreCase))
            {
                if (!declared.ContainsKey(m.Groups[1].Value)) throw new sql_error(8145, $"{m.Groups[1].Value} is not a parameter for procedure {name}.");
                declared[m.Groups[1].Value] = literal(m.Groups[2].Value, parameters);
            }
            var tokens = tokenize((string)r[0].rows[0][1]);
            int i = 0;
            run_nodes(parse_block((string)r[0].rows[0][1], tokens, ref i, false), declared, outcomes);
        }

        static object literal(string v, Dictionary<string, object> parameters)
        {
            if (v.StartsWith("@"))
            {
                if (!parameters.TryGetValue(v, out var p)) throw new sql_error(137, $"Must declare the scalar variable \"{v}\".");
                return p;
            }
            if (v.StartsWith("'")) return v.Substring(1, v.Length - 2).Replace("''", "'");
            if (v.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return DBNull.Value;
            if (long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
            if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            return v;
        }

        // ---- rewrites ----

        static string rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"\[?\bdbo\]?\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
            // SCOPE_IDENTITY() and @@IDENTITY both become last_insert_rowid(), which reads the
            // last insert on the one SQLite connection all clients share, whatever its scope or
            // session; SQL Server keeps these per session, and SCOPE_IDENTITY also per scope.
            sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY\b", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bWITH\s*\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\b(INT|INTEGER|BIGINT)\s+(NOT\s+NULL\s+)?IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+NOT\s+NULL)?\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\(\s*MAX\s*\)", "(-1)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"(>=|<=|<>|=|<|>|\bBETWEEN|\bAND)\s*'(\d{4}-\d{2}-\d{2})'", "$1 '$2 00:00:00'", RegexOptions.IgnoreCase);
            return rewrite_top(sql);
        }

        /// <summary>SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n, at the end of that SELECT.</summary>
        static string rewrite_top(string sql)
        {
            // TOP with PERCENT, WITH TIES or a variable does not match and goes to SQLite as
            // written, while SQL Server accepts those forms.
            var re = new Regex(@"\bSELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
            Match m;
            while ((m = re.Match(sql)).Success)
            {
                int depth = 0, i = m.Index + m.Length;
                bool quoted = false;
                for (; i < sql.Length; i++)
                {
                    char c = sql[i];
                    if (c == '\'') quoted = !quoted;
                    if (quoted) continue;
                    if (c == '(') depth++;
                    else if (c == ')' && --depth < 0) break;
                    else if (c == ';' && depth == 0) break;
                }
                string head = "SELECT " + m.Groups[1].Value;
                sql = sql.Substring(0, m.Index) + head + sql.Substring(m.Index + m.Length, i - m.Index - m.Length) + " LIMIT " + m.Groups[2].Value + sql.Substring(i);
            }
            return sql;
        }

        // ---- SQLite ----

        void run(string sql, Dictionary<string, object> parameters, List<outcome> outcomes)
        {
            using var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var t in tokenize(sql).Where(x => x.word != null && x.word.StartsWith("@") && !x.word.StartsWith("@@")))
            {
                string name = sql.Substring(t.start, t.end - t.start);
                if (!used.Add(name)) continue;
                if (parameters == null || !parameters.TryGetValue(name, out var value))
                    throw new sql_error(137, $"Must declare the scalar variable \"{name}\".");
                cmd.Parameters.AddWithValue(name, bind(value));
            }
            string first = Regex.Match(sql, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
            if (first == "SELECT" || first == "WITH" || first == "PRAGMA" || first == "VALUES")
            {
                outcomes.Add(read(cmd, sql));
                return;
            }
            int n = cmd.ExecuteNonQuery();
            var o = new outcome();
            switch (first)
            {
                case "INSERT": case "REPLACE": o.cur_cmd = 0xC3; o.count = n; break;
                case "DELETE": o.cur_cmd = 0xC4; o.count = n; break;
                case "UPDATE": o.cur_cmd = 0xC5; o.count = n; break;
                default: o.cur_cmd = 0; break;
            }
            outcomes.Add(o);
        }

        static object bind(object v)
        {
            switch (v)
            {
                case null: return DBNull.Value;
                case bool b: return b ? 1L : 0L;
                case DateTime d: return d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case decimal m: return (double)m;
                case Guid g: return g.ToString().ToUpperInvariant();
                default: return v;
            }
        }

        /// <summary>
        /// Reads a whole result set and gives each column the type of its declaration (BIT, INT,
        /// FLOAT, DATETIME, else NVARCHAR); an expression column takes the type of its values.
        /// </summary>
        outcome read(SqliteCommand cmd, string sql)
        {
            var decl = new List<string>();
            raw.sqlite3_prepare_v2(db.Handle, sql, out sqlite3_stmt stmt, out _);
            try
            {
                int n = raw.sqlite3_column_count(stmt);
                for (int c = 0; c < n; c++) decl.Add(raw.sqlite3_column_decltype(stmt, c).utf8_to_string()?.ToUpperInvariant());
            }
            finally { stmt.Dispose(); }

            var o = new outcome { names = new List<string>(), types = new List<char>(), rows = new List<object[]>() };
            using (var r = cmd.ExecuteReader())
            {
                for (int c = 0; c < r.FieldCount; c++) o.names.Add(r.GetName(c));
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    r.GetValues(row);
                    o.rows.Add(row);
                }
            }
            o.count = o.rows.Count;
            // DECIMAL, NUMERIC and MONEY columns come back as FLOAT and DATE or DATETIME2 as
            // DATETIME, while SQL Server keeps the declared type; a column with no declared type,
            // such as COUNT(*) or another expression, gets INT, BIGINT, FLOAT or NVARCHAR from the
            // values it holds.
            for (int c = 0; c < o.names.Count; c++)
            {
                string d = c < decl.Count ? decl[c] : null;
                char type;
                if (d == null)
                {
                    var values = o.rows.Select(x => x[c]).Where(x => !(x is DBNull)).ToList();
                    if (values.Count == 0 || values.All(x => x is long)) type = values.All(x => (long)x >= int.MinValue && (long)x <= int.MaxValue) ? 'i' : 'l';
                    else if (values.All(x => x is long || x is double)) type = 'f';
                    else type = 's';
                }
                else if (d.Contains("BIT")) type = 'b';
                else if (d.Contains("BIGINT")) type = 'l';
                else if (d.Contains("INT")) type = 'i';
                else if (d.Contains("FLOAT") || d.Contains("REAL") || d.Contains("DOUBLE") || d.Contains("DECIMAL") || d.Contains("NUMERIC") || d.Contains("MONEY")) type = 'f';
                else if (d.Contains("DATE")) type = 'd';
                else type = 's';
                if (type == 'i' && o.rows.Any(x => x[c] is long l && (l < int.MinValue || l > int.MaxValue))) type = 'l';
                o.types.Add(type);
                foreach (var row in o.rows) row[c] = convert(row[c], type);
            }
            return o;
        }

        static object convert(object v, char type)
        {
            if (v is DBNull) return v;
            string s = v as string;
            switch (type)
            {
                case 'b':
                    if (s != null) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) ? true : s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase) ? false : DBNull.Value;
                    return System.Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;
                case 'i':
                case 'l':
                    if (s != null) return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? l : double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d0) ? (long)d0 : DBNull.Value;
                    return v is double d1 ? (long)d1 : v;
                case 'f':
                    if (s != null) return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : DBNull.Value;
                    return System.Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case 'd':
                    if (s != null && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt)) return dt;
                    return DBNull.Value;
                default:
                    if (v is double f) return f.ToString("R", CultureInfo.InvariantCulture);
                    if (v is byte[] bytes) return Encoding.UTF8.GetString(bytes);
                    return System.Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }
    }
}
