/*
 * Reads the delivery addresses of one customer (CARI_ID) from the per-company _SEVKIYAT_ADRESLERI
 * table through dbc_sql.query. It offers the first address, a searched and paged list with its
 * total count, and a check that an address ID belongs to the customer.
 */
using DORROLOR.model;
using DORROLOR.db;
using DORROLOR.business;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.data
{
    public class _SEVKIYAT_ADRESLERI
    {
        /// <summary>
        /// Returns null when the customer has no addresses; with no ORDER BY, the database decides
        /// which row comes first.
        /// </summary>
        public static SEVKIYAT_ADRES get_first(string firma_kod, int CARI_ID)
        {
            string sql = $@"select * 
                        From LANRERO_{firma_kod}_SEVKIYAT_ADRESLERI
                        WHERE CARI_ID = {CARI_ID}";
            var result = dbc_sql.query(sql);
            if (result.Count() == 0)
            {
                return null;
            }
            var items = result
                .Select(x => new SEVKIYAT_ADRES(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();
            return items.First();
        }

        /// <summary>
        /// Quotes in s are doubled before it goes into the LIKE patterns. n counts every match
        /// before paging, so skip 20 and take 10 returns matches 21–30 by ID while n holds the full
        /// total. A null s gives '%%', which matches every non-null value.
        /// </summary>
        public static List<SEVKIYAT_ADRES> get(string firma_kod, int CARI_ID, string s, int skip, int take, out int n)
        {
            s = s?.Replace("'", "''");
            n = convert._to_int(dbc_sql.query(
                $@"select COUNT(*)
                        From LANRERO_{firma_kod}_SEVKIYAT_ADRESLERI
                        WHERE (KODU LIKE '%{s}%' OR ADRES LIKE '%{s}%' OR TELEFON1 LIKE '%{s}%')
                            AND CARI_ID = {CARI_ID}").First().Values.First());
            string sql = $@"select * 
                        From LANRERO_{firma_kod}_SEVKIYAT_ADRESLERI
                        WHERE (KODU LIKE '%{s}%' OR ADRES LIKE '%{s}%' OR TELEFON1 LIKE '%{s}%')
                            AND CARI_ID = {CARI_ID}
                        ORDER BY ID
                        OFFSET     {skip} ROWS
                        FETCH NEXT {take} ROWS ONLY;";
            var result = dbc_sql.query(sql);
            var items = result
                .Select(x => new SEVKIYAT_ADRES(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();
            return items;
        }

        /// <summary>
        /// True only when an address with this ID exists and belongs to the given customer.
        /// </summary>
        public static bool exist(string firma_kod, int CARI_ID, int ID)
        {
            string sql = $@"select * 
                        From LANRERO_{firma_kod}_SEVKIYAT_ADRESLERI
                        WHERE ID = {ID} AND CARI_ID = {CARI_ID};";
            var result = dbc_sql.query(sql);
            return result.Any();
        }
    }
}
