/*
 * Looks up and updates customer account rows in per-company SQL tables whose names include a
 * company code. Every method first reduces that code to letters, digits and underscores. The
 * search methods also encode the search text and double its single quotes before building LIKE
 * filters by string interpolation. The three search methods return one page through OFFSET/FETCH
 * and report a total match count through an out parameter, falling back to the page size when the
 * count query throws. The single-row read returns null when nothing matches, and the update sends
 * its field values as named parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.data
{
    public class _CARILER
    {
        /// <summary>
        /// Doubling each single quote keeps the text inside the surrounding quoted literal; for
        /// example, O'Neil becomes O''Neil. Null passes through as null.
        /// </summary>
        private static string sql_literal(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Keeps only letters, digits and underscores because the result is pasted into a table
        /// name; for example, ab-1;x becomes ab1x. Null is returned unchanged.
        /// </summary>
        private static string sql_identifier(string value)
        {
            return value == null ? value : new string(value.Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
        }

        public static List<DORROLOR.model.customer> search(string firma_kod, string s, int skip, int take, out int n)
        {
            // Encoding runs before quote doubling, so any quote in the encoded text is doubled as
            // well.
            s = DORROLOR.business.stringify.utf8_encode(s);
            s = sql_literal(s);
            firma_kod = sql_identifier(firma_kod);

            var query = DORROLOR.db.dbc_sql.query($@"
                SELECT ID AS id, DURUMU AS status, KODU AS code, ACIKLAMASI AS name, VERGINO AS tax_no, VERGIDAIRESI AS tax_zone 
                From LANRERO_{firma_kod}_CARILER
                WHERE ACIKLAMASI LIKE '%{s}%' OR KODU LIKE '%{s}%'
                ORDER BY ACIKLAMASI
                OFFSET     {skip} ROWS
                FETCH NEXT {take} ROWS ONLY;");

            // The page's row count is the value n keeps if the count query below throws.
            n = query.Count();

            try
            {
                // Replaces n with the full match count, ignoring paging. With 25 matches, skip 20
                // and take 10, the page holds 5 rows while n becomes 25.
                n = business.convert._to_int(DORROLOR.db.dbc_sql.query($"SELECT COUNT(*) From LANRERO_{firma_kod}_CARILER WHERE ACIKLAMASI LIKE '%{s}%' OR KODU LIKE '%{s}%';").First().Values.First());
            }
            catch (Exception)
            {
                
            }

            // Every column value is converted to a string before the model is built.
            return query.Select(x => new model.customer(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();
        }

        public static List<model.customer_dto> search_dto(string firma_kod, string s, int skip, int take, out int n)
        {
            s = DORROLOR.business.stringify.utf8_encode(s);
            s = sql_literal(s);
            firma_kod = sql_identifier(firma_kod);

            // id is always the constant 0 here. Rows with a zero balance are excluded both here
            // and in the matching count query.
            var query = DORROLOR.db.dbc_sql.query($@"
                SELECT 0 as id, LBR.Kodu AS code, LBR.[Müşteri] AS name, LBR.Bakiyex AS current_balance
                From LogoBakiyeRaporu_{firma_kod} AS LBR
                WHERE (LBR.[Müşteri] LIKE '%{s}%' OR LBR.Kodu LIKE '%{s}%') AND LBR.Bakiyex <> 0
                ORDER BY LBR.[Müşteri]
                OFFSET     {skip} ROWS
                FETCH NEXT {take} ROWS ONLY;");

            n = query.Count();

            try
            {
                n = business.convert._to_int(DORROLOR.db.dbc_sql.query($@"SELECT COUNT(*) From LogoBakiyeRaporu_{firma_kod} AS LBR 
                    WHERE (LBR.[Müşteri] LIKE '%{s}%' OR LBR.Kodu LIKE '%{s}%') AND LBR.Bakiyex <> 0;").First().Values.First());
            }
            catch (Exception)
            {

            }

            return query.Select(x => new model.customer_dto(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();
        }

        public static List<model.customer_dto_teltalio> search_teltalio(string firma_kod, string s, int skip, int take, out int n)
        {
            s = DORROLOR.business.stringify.utf8_encode(s);
            s = sql_literal(s);
            firma_kod = sql_identifier(firma_kod);

            // Same filter and ordering as search, but it selects only the id, code and name
            // columns.
            var query = DORROLOR.db.dbc_sql.query($@"
                SELECT ID AS id, KODU AS code, ACIKLAMASI AS name
                From LANRERO_{firma_kod}_CARILER
                WHERE ACIKLAMASI LIKE '%{s}%' OR KODU LIKE '%{s}%'
                ORDER BY ACIKLAMASI
                OFFSET     {skip} ROWS
                FETCH NEXT {take} ROWS ONLY;");

            n = query.Count();

            try
            {
                n = business.convert._to_int(DORROLOR.db.dbc_sql.query($"SELECT COUNT(*) From LANRERO_{firma_kod}_CARILER WHERE ACIKLAMASI LIKE '%{s}%' OR KODU LIKE '%{s}%';").First().Values.First());
            }
            catch (Exception)
            {

            }

            return query.Select(x => new model.customer_dto_teltalio(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();
        }

        public static model.customer_self get_(string firma_kod, int id)
        {
            firma_kod = sql_identifier(firma_kod);

            var res = DORROLOR.db.dbc_sql.query( $@"
                SELECT ID AS id, DURUMU AS status, KODU AS code, ACIKLAMASI AS name, VERGINO AS tax_no, VERGIDAIRESI AS tax_zone
                , TELEFON1 AS phone, EPOSTA AS email, ADRES AS address
                From LANRERO_{firma_kod}_CARILER
                WHERE ID = {id}");

            // A missing ID yields null instead of an exception. The id is an int, so it is
            // interpolated as a plain number.
            if (res.Count()== 0)
            {
                return null;
            }

            // Unlike the search methods, this passes the raw row to the model without converting
            // values to strings.
            return new model.customer_self(res.First());

        }

        public static List<model.CARI> get(string firma_kod)
        {
            firma_kod = sql_identifier(firma_kod);

            // Returns at most 20 rows with no ORDER BY, so the database decides which rows come
            // back.
            var query = DORROLOR.db.dbc_sql.query($@"
                SELECT TOP(20) *
                From LANRERO_{firma_kod}_CARILER");
            return query.Select(x => new model.CARI(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();
        }

        public static bool set(string firma_kod, int ID, Dictionary<string, string> parameters)
        {
            try
            {
                firma_kod = sql_identifier(firma_kod);

                // The keys name, phone, email and address must all be present. A missing key
                // throws inside the try, so the method returns false.
                db.dbc_sql.set($@"UPDATE LANRERO_{firma_kod}_CARILER SET ACIKLAMASI = @name, TELEFON1 = @phone, EPOSTA = @email, ADRES = @address WHERE ID = {ID}", new model.dto.parameter[]
                {
                    new model.dto.parameter{ name = "@name", value = parameters["name"] }
                    , new model.dto.parameter{ name = "@phone", value = parameters["phone"] }
                    , new model.dto.parameter{ name = "@email", value = parameters["email"] }
                    , new model.dto.parameter{ name = "@address", value = parameters["address"] }
                });

                return true;
            }
            catch (Exception e)
            {

                Console.WriteLine(e);
                // false covers every failure, including database errors, after the exception is
                // written to the console.
                return false;
            }
        }
    }
}
