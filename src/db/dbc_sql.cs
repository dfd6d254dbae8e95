/*
 * Wraps dbc in two helpers: query reads every row into a list of dictionaries keyed by column
 * name, and set runs a statement that returns no rows. Parameters are attached by name with
 * AddWithValue, so the SQL text must use the same names. query reports any failure as a null list,
 * so callers have to tell null apart from an empty list.
 */
using DORROLOR.db;
using DORROLOR.model.dto;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;


namespace DORROLOR.db
{
    public static class dbc_sql
    {

        public static List<Dictionary<string, object>> query(string CommandText)
        {
            // Same as passing a null parameter map, so no parameters are added.
            return query(CommandText, null);
        }

        public static List<Dictionary<string, object>> query(string CommandText, Dictionary<string, object> parameters)
        {
            SqlDataReader _reader = null;
            try
            {
                SqlCommand cmd = new SqlCommand
                {
                    CommandText = CommandText,
                };

                if (parameters != null)
                    foreach (var item in parameters)
                        cmd.Parameters.AddWithValue(item.Key, item.Value);

                _reader = dbc.exec(cmd);

                if (_reader == null)
                {
                    Console.WriteLine("Query result is null");
                    return null;
                }

                // A query that returns no rows produces an empty list, not null.
                List<Dictionary<string, object>> dictionaryList = new List<Dictionary<string, object>>();

                while (_reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();

                    for (int i = 0; i < _reader.FieldCount; i++)
                    {
                        string field_name = _reader.GetName(i);
                        object field_value = _reader[field_name];

                        // When two columns share a name, as in a join read with SELECT *, the name
                        // indexer returns the first of them and later ones are skipped, so each
                        // key holds one value.
                        if (!row.ContainsKey(field_name))
                        {
                            row.Add(field_name, field_value);
                        }
                    }

                    dictionaryList.Add(row);
                }

                // Closing the reader frees the shared connection for the next command.
                _reader.Close();
                _reader.DisposeAsync();
                cmd.Dispose();

                return dictionaryList;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // An open reader would keep the shared connection busy for every later command.
                _reader?.Close();
                return null;
            }
        }

        /// <summary>
        /// Unlike query, this does not catch errors from exec_non_query, so they reach the caller.
        /// The affected row count is discarded.
        /// </summary>
        public static void set(string query, params parameter[] parameters)
        {
            SqlCommand cmd = new SqlCommand("")
            {
                CommandText = query
            };

            foreach (var item in parameters)
                cmd.Parameters.AddWithValue(item.name, item.value);

            dbc.exec_non_query(cmd);
            cmd.Dispose();
        }


    }
}
