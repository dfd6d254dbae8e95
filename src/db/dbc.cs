/*
 * Runs SQL commands on one static connection that is opened on first use and reused after that.
 * Both entry points reopen it through cnn_, which reads the "db" config value, and they do so only
 * when the connection is null or Closed. exec returns a reader and catches failures, while
 * exec_non_query lets failures propagate.
 */
using System;
using System.Data.SqlClient;
using DORROLOR.business;

namespace DORROLOR.db
{
    public static class dbc
    {
        /// <summary>
        /// Created without being opened, so its state is Closed and the first call replaces it with
        /// an open connection.
        /// </summary>
        static SqlConnection cnn = new SqlConnection();

        private static SqlConnection cnn_()
        {
            string strCnn = _io._config_value("db");
            SqlConnection cnn = new SqlConnection(strCnn);
            cnn.Open();

            return cnn;
        }

        public static SqlDataReader exec(SqlCommand _cmd)
        {
            try
            {
                if (cnn == null || cnn.State == System.Data.ConnectionState.Closed)
                {
                    cnn = cnn_();
                }

                _cmd.Connection = cnn;
                // The caller owns the returned reader and must close it, because it stays bound to
                // the shared connection.
                return _cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                Console.WriteLine(_cmd.CommandText);
                Console.WriteLine(e);
                // A failure prints the command text and the exception and returns null, which
                // dbc_sql.query turns into its own null result.
                return null;
            }
        }

        public static int exec_non_query(SqlCommand _cmd)
        {
            /**
            * Return: Insert or Update or Delete etc.
 			 */

            if (cnn == null || cnn.State == System.Data.ConnectionState.Closed)
            {
                cnn = cnn_();
            }

            _cmd.Connection = cnn;
            // Returns the number of affected rows; exceptions are not caught here.
            return _cmd.ExecuteNonQuery();
        }

    }
}
