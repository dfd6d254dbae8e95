/*
 * Stores and reads payment document rows in a per-firm table named from firma_kod. set inserts one
 * row and reports the outcome in a msg instead of throwing. get returns every row with all values
 * turned into strings.
 */
using DORROLOR.db;
using DORROLOR.model;
using System;
using System.Collections.Generic;
using System.Linq;
using DORROLOR.model.dto;

namespace DORROLOR.data
{
    public class _ODEME_EVRAKLARI
    {
        public static msg set(string firma_kod,int ODEME_ID,string DATA)
        {
            var msg = new msg();
            // Any exception is caught and only its message is printed, so callers must check
            // msg.success.
            try
            {
                dbc_sql.set(@"INSERT INTO " + table_name(firma_kod) + @"
                    (ODEME_ID, DATA) VALUES (@ODEME_ID, @DATA)"
                    , new parameter { name = "@ODEME_ID", value = ODEME_ID }
                    , new parameter { name = "@DATA", value = DATA });
                msg.success = true;
                msg.str = "Items were successfully submitted.";
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                msg.success = false;
                msg.str = "Couldn't insert payment.";
            }
            return msg;
        }
        public static List<ODEME_EVRAK> get(string firma_kod)
        {
            List<Dictionary<string, object>> query = dbc_sql.query("select * " +
                                                                    "From " + table_name(firma_kod));
            // Each value goes through ToString, so ODEME_EVRAK receives string values only. An
            // empty table gives an empty list.
            return query.Select(x => new ODEME_EVRAK(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();
        }
        private static string table_name(string firma_kod)
        {
            // Doubling ']' keeps firma_kod inside one bracketed name.
            return "[LANRERO_" + firma_kod?.Replace("]", "]]") + "_ODEME_EVRAKLARI]";
        }
    }
}
