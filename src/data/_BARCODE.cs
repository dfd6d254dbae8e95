/*
 * Looks up barcode rows in a company's own tables and turns them into model objects. Each lookup
 * builds a SQL string: the table names are made from firma_kod and bracketed by sql_name, and
 * literal values go through sql_text. It runs the string with dbc_sql.query and reads the result
 * rows as dictionaries keyed by column name. Most methods keep only the first row and add computed
 * stock keys to it, through _MALZEME, _ADRES_SATIRLARI or a count-table query. The enriched
 * dictionary is then handed to a model constructor, and nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DORROLOR.db;
using DORROLOR.model;
using DORROLOR.business;


namespace DORROLOR.data
{
    public class _BARCODE
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil; a null input returns null, which C# interpolation writes as an empty
        /// string.
        /// </summary>
        private static string sql_text(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Wraps an identifier in square brackets and doubles any closing bracket inside it, so A]B
        /// becomes [A]]B]; the whole prefixed table name, firma_kod included, ends up inside one
        /// bracketed name.
        /// </summary>
        private static string sql_name(string value)
        {
            return "[" + value?.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Resolves a scanned barcode to one product row with unit, category and stock figures. A
        /// null barcode throws at TrimStart. SAYIM decides whether the counted quantity for
        /// BASLIK_ID is read, ADRES_ID decides whether an address quantity is added, and AMBAR_ID
        /// always drives the warehouse quantity.
        /// </summary>
        public static BARKOD_MALZEME get(string firma_kod, string barcode, int? BASLIK_ID, bool SAYIM, int? ADRES_ID, int AMBAR_ID)
        {
            // Leading zeros are stripped so a code scanned as 000123 also matches a row stored as
            // 123; the query tests both forms.
            string barcode_trim = barcode.TrimStart('0');
            // LEFT joins keep a barcode row even when its product, unit or category row is
            // missing; those joined columns are then null in SQL.
            string sql = $@"select B.*, MAL.*, MAL_BIR.KODU AS BIRIM, KTG.ACIKLAMA AS KATEGORI, MAL_BIR.CARPAN1, MAL_BIR.CARPAN2, 
                    MAL_BIR.EN, MAL_BIR.BOY, MAL_BIR.DERINLIK, MAL_BIR.AGIRLIK
                From {sql_name($"LANRERO_{firma_kod}_BARKOD")} AS B
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME")} AS MAL ON MAL.ID = B.ITEM_ID
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME_BIRIMI")} AS MAL_BIR ON B.BIRIM_ID = MAL_BIR.ID
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_KATEGORI")} AS KTG ON KTG.ID = MAL.KATEGORI_ID
                WHERE (B.BARKOD = '{sql_text(barcode)}' OR B.BARKOD = '{sql_text(barcode_trim)}')";
            List<Dictionary<string, object>> crud = dbc_sql.query(sql);



            // No matching barcode gives null rather than an exception; when several rows match,
            // only the first is used, in whatever order the query returned them.
            if (!crud.Any()) { return null; }

            var reader = crud.First();

            string MIKTAR_SAYILAN = "0";
            // ToString here requires the BIRIM_ID key to be present in the row; the value is
            // placed unquoted in the count query below.
            string BIRIM_ID = reader["BIRIM_ID"].ToString();
            // The counted quantity stays "0" unless a count line exists for this header and unit;
            // only the first column of the first such row is taken.
            if (SAYIM)
            {
                List<Dictionary<string, object>> sayim_query = dbc_sql.query($"SELECT SAYILAN_M FROM {sql_name($"LANRERO_{firma_kod}_DEPOSAYIMS")} where BASLIK_ID = {BASLIK_ID} AND BIRIM_ID = {sql_text(BIRIM_ID)}");
                if (sayim_query.Count > 0)
                {
                    MIKTAR_SAYILAN = sayim_query.First().Values.First().ToString();
                }
            }

            
            
            // Dictionary.Add throws if the key already exists, so these extra keys rely on the
            // selected columns not using the same names.
            reader.Add("SAYILAN_M", MIKTAR_SAYILAN);
            reader.Add("check_party_exp_date", _GENEL_PARAMETERLER.get_check_party_exp_date());
            // MIKTAR_BOLUM is added only when an address is given, so without ADRES_ID the key is
            // absent; when the address has no line for this item and unit it is "0".
            if (ADRES_ID != null)
            {
                var address_item = _ADRES_SATIRLARI.quantity_MALZEME(firma_kod, convert._to_int(reader["ITEM_ID"]), ADRES_ID, "", convert._to_int(reader["BIRIM_ID"]));
                if(address_item != null)
                {
                    reader.Add("MIKTAR_BOLUM", convert._to_string(address_item.QTY));
                }
                else
                {
                    reader.Add("MIKTAR_BOLUM", "0");
                }
            }
            // Warehouse stock is requested for AMBAR_ID with no address argument and is added on
            // every successful lookup.
            reader.Add("MIKTAR_DEPO", convert._to_string(_MALZEME.get_QTY(firma_kod, convert._to_int(reader["ITEM_ID"]), AMBAR_ID, null)));

            return new BARKOD_MALZEME(reader);
        }
        /// <summary>
        /// Same query and the same enrichment steps as the barcode overload of get above, but the
        /// enriched row is handed to barcode_product instead of BARKOD_MALZEME.
        /// </summary>
        public static barcode_product get_v2(string firma_kod, string barcode, int? BASLIK_ID, bool SAYIM, int? ADRES_ID, int AMBAR_ID)
        {
            string barcode_trim = barcode.TrimStart('0');
            string sql = $@"select B.*, MAL.*, MAL_BIR.KODU AS BIRIM, KTG.ACIKLAMA AS KATEGORI, MAL_BIR.CARPAN1, MAL_BIR.CARPAN2, 
                    MAL_BIR.EN, MAL_BIR.BOY, MAL_BIR.DERINLIK, MAL_BIR.AGIRLIK
                From {sql_name($"LANRERO_{firma_kod}_BARKOD")} AS B
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME")} AS MAL ON MAL.ID = B.ITEM_ID
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME_BIRIMI")} AS MAL_BIR ON B.BIRIM_ID = MAL_BIR.ID
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_KATEGORI")} AS KTG ON KTG.ID = MAL.KATEGORI_ID
                WHERE (B.BARKOD = '{sql_text(barcode)}' OR B.BARKOD = '{sql_text(barcode_trim)}')";
            List<Dictionary<string, object>> crud = dbc_sql.query(sql);



            if (!crud.Any()) { return null; }

            var reader = crud.First();

            string MIKTAR_SAYILAN = "0";
            string BIRIM_ID = reader["BIRIM_ID"].ToString();
            if (SAYIM)
            {
                List<Dictionary<string, object>> sayim_query = dbc_sql.query($"SELECT SAYILAN_M FROM {sql_name($"LANRERO_{firma_kod}_DEPOSAYIMS")} where BASLIK_ID = {BASLIK_ID} AND BIRIM_ID = {sql_text(BIRIM_ID)}");
                if (sayim_query.Count > 0)
                {
                    MIKTAR_SAYILAN = sayim_query.First().Values.First().ToString();
                }
            }



            reader.Add("SAYILAN_M", MIKTAR_SAYILAN);
            reader.Add("check_party_exp_date", _GENEL_PARAMETERLER.get_check_party_exp_date());
            if (ADRES_ID != null)
            {
                var address_item = _ADRES_SATIRLARI.quantity_MALZEME(firma_kod, convert._to_int(reader["ITEM_ID"]), ADRES_ID, "", convert._to_int(reader["BIRIM_ID"]));
                if (address_item != null)
                {
                    reader.Add("MIKTAR_BOLUM", convert._to_string(address_item.QTY));
                }
                else
                {
                    reader.Add("MIKTAR_BOLUM", "0");
                }
            }
            reader.Add("MIKTAR_DEPO", convert._to_string(_MALZEME.get_QTY(firma_kod, convert._to_int(reader["ITEM_ID"]), AMBAR_ID, null)));

            return new barcode_product(reader);
        }

        /// <summary>
        /// Finds a product by item and unit IDs instead of by barcode. Because the WHERE tests MAL
        /// and MAL_BIR columns, rows whose item or unit did not join are excluded, so for those two
        /// tables the LEFT joins act like inner joins.
        /// </summary>
        public static BARKOD_MALZEME get(string firma_kod, int ITEM_ID, int BIRIM_ID, int? AMBAR_ID)
        {
            string sql = $@"select B.*, MAL.*, MAL_BIR.KODU AS BIRIM, KTG.ACIKLAMA AS KATEGORI, MAL_BIR.CARPAN1, MAL_BIR.CARPAN2, 
                    MAL_BIR.EN, MAL_BIR.BOY, MAL_BIR.DERINLIK, MAL_BIR.AGIRLIK
                From {sql_name($"LANRERO_{firma_kod}_BARKOD")} AS B
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME")} AS MAL ON MAL.ID = B.ITEM_ID
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME_BIRIMI")} AS MAL_BIR ON B.BIRIM_ID = MAL_BIR.ID
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_KATEGORI")} AS KTG ON KTG.ID = MAL.KATEGORI_ID
                WHERE MAL.ID = '{ITEM_ID}' AND MAL_BIR.ID = '{BIRIM_ID}'";
            List<Dictionary<string, object>> crud = dbc_sql.query(sql);

            if (!crud.Any()) { return null; }

            var reader = crud.First();

            // Warehouse stock is added only when AMBAR_ID is supplied; otherwise the row has no
            // MIKTAR_DEPO key.
            if(AMBAR_ID != null) { reader.Add("MIKTAR_DEPO", convert._to_string(_MALZEME.get_QTY(firma_kod, ITEM_ID, AMBAR_ID.Value, null))); }

            return new BARKOD_MALZEME(reader);
        }
        /// <summary>
        /// Exact-match barcode lookup: unlike the other overloads it does not also try the
        /// zero-stripped code and adds no stock keys. It selects every column of all joined tables
        /// plus the unit-code and category aliases.
        /// </summary>
        public static BARKOD_MALZEME get(string firma_kod, string barcode, string BOLUM_ID)
        {
            List<Dictionary<string, object>> crud = dbc_sql.query($@"select *, MB.KODU AS BIRIM, KTG.ACIKLAMA AS KATEGORI
                From {sql_name($"LANRERO_{firma_kod}_BARKOD")} AS B
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME")} AS MAL ON MAL.ID = B.ITEM_ID
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME_BIRIMI")} AS MB ON MB.ID = B.BIRIM_ID
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_KATEGORI")} AS KTG ON KTG.ID = MAL.KATEGORI_ID
                WHERE B.BARKOD = '{sql_text(barcode)}'");

            if (!crud.Any()) { return null; }

            return new BARKOD_MALZEME(crud.First());
        }

        /// <summary>
        /// Returns only the raw barcode record. Null or empty input, no match, a null query result
        /// and any exception all produce null; the exception is written to the console, not
        /// rethrown.
        /// </summary>
        public static BARKOD_KAYIT get_(string firma_kod, string barcode)
        {
            try
            {
                if (string.IsNullOrEmpty(barcode))
                    return null;

                string barcode_trim = barcode.TrimStart('0');
                List<Dictionary<string, object>> crud = dbc_sql.query($@"select * From {sql_name($"LANRERO_{firma_kod}_BARKOD")} AS B WHERE (B.BARKOD = '{sql_text(barcode)}' OR B.BARKOD = '{sql_text(barcode_trim)}')");


                if (crud == null || !crud.Any()) { return null; }

                return new BARKOD_KAYIT(crud.First());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }
        /// <summary>
        /// Lists stock for a barcode as SERILOT_VIEW rows; an empty list, never null, means nothing
        /// matched.
        /// </summary>
        public static List<SERILOT_VIEW> get_barcode_malzeme(string firma_kod, string barcode, bool scan_all = true)
        {
            List<SERILOT_VIEW> result = new List<SERILOT_VIEW>();

            string barcode_trim = barcode.TrimStart('0');

            // Starts from the stock view and joins barcode data onto it, summing [BIRIM ADET] per
            // warehouse and barcode row. LOT_NO and SERI_LOT are fixed constants, so every result
            // is a plain non-lot line. Example: stock rows of 3 and 5 in warehouse 1 give one row
            // with MIKTAR 8.
            string sql = $@"SELECT B.ITEM_ID, MAL.ACIKLAMASI, MAL_BIR.KODU AS BIRIM, MAL.KODU, B.BIRIM_ID, AMBAR_ID, AMB.ACIKLAMASI AS AMBAR, 
                                                '' AS LOT_NO, 'false' AS SERI_LOT, SUM([BIRIM ADET]) AS MIKTAR, MAL_BIR.CARPAN1, MAL_BIR.CARPAN2 
                                            FROM {sql_name($"LANRERO_VW_{firma_kod}_STOK")} AS STK
                                            LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_BARKOD")} AS B ON STK.ITEM_ID = B.ITEM_ID
                                            LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME")} AS MAL ON MAL.ID = B.ITEM_ID
                                            LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME_BIRIMI")} AS MAL_BIR ON B.BIRIM_ID = MAL_BIR.ID
                                            LEFT OUTER JOIN LANRERO_AMBARLAR AS AMB ON AMB.ID = AMBAR_ID
                                            WHERE (B.BARKOD = '{sql_text(barcode)}' OR B.BARKOD = '{sql_text(barcode_trim)}')
                                            GROUP BY AMBAR_ID, B.ID, B.ITEM_ID, MAL.ACIKLAMASI, MAL_BIR.KODU, B.BIRIM_ID, AMB.ACIKLAMASI, MAL_BIR.CARPAN1, MAL_BIR.CARPAN2, MAL.KODU";

            // With scan_all false, a single ungrouped row is taken with MIKTAR fixed at 1; with no
            // ORDER BY, which stock row supplies the warehouse is not determined.
            if (!scan_all)
            {
                sql = $@"SELECT TOP 1 B.ITEM_ID, MAL.ACIKLAMASI, MAL_BIR.KODU AS BIRIM, MAL.KODU, B.BIRIM_ID, AMBAR_ID, AMB.ACIKLAMASI AS AMBAR, 
                                                '' AS LOT_NO, 'false' AS SERI_LOT, 1 AS MIKTAR, MAL_BIR.CARPAN1, MAL_BIR.CARPAN2 
                                            FROM {sql_name($"LANRERO_VW_{firma_kod}_STOK")} AS STK
                                            LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_BARKOD")} AS B ON STK.ITEM_ID = B.ITEM_ID
                                            LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME")} AS MAL ON MAL.ID = B.ITEM_ID
                                            LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME_BIRIMI")} AS MAL_BIR ON B.BIRIM_ID = MAL_BIR.ID
                                            LEFT OUTER JOIN LANRERO_AMBARLAR AS AMB ON AMB.ID = AMBAR_ID
                                            WHERE (B.BARKOD = '{sql_text(barcode)}' OR B.BARKOD = '{sql_text(barcode_trim)}')";
            }

            List<Dictionary<string, object>> query = dbc_sql.query(sql);

            if (!query.Any()) { return result; }

            result = query.Select(x => new SERILOT_VIEW(x)).ToList();

            return result;
        }

        /// <summary>
        /// Lists the address lines in one warehouse that hold the scanned item, with the quantity
        /// at each address computed per row.
        /// </summary>
        public static List<SERILOT_VIEW> get_barcode_malzeme_by_address(string firma_kod, string barcode, int AMBAR_ID, bool scan_all = true)
        {
            List<SERILOT_VIEW> result = new List<SERILOT_VIEW>();

            string barcode_trim = barcode.TrimStart('0');

            // The filter on ADS.AMBAR_ID drops rows whose address line did not join, and AMB.ID IS
            // NOT NULL drops lines whose warehouse is missing. Grouping leaves one row per barcode
            // record, address, lot and unit.
            string sql = $@"SELECT ADS.ADRESID AS ADRES_ID, MAL.ID AS ITEM_ID,
                                                 MAL_BIR.KODU AS BIRIM, B.BIRIM_ID, ADS.LOT_NO, MAL.KODU,
                                                 MAL.ACIKLAMASI, BOL.ACIKLAMASI AS ADRES, AMB.ID AS AMBAR_ID, AMB.ACIKLAMASI AS AMBAR, 'false' AS SERI_LOT,
                                                 MAL_BIR.CARPAN1, MAL_BIR.CARPAN2
                                            From {sql_name($"LANRERO_{firma_kod}_BARKOD")} AS B
                                            LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME")} AS MAL ON MAL.ID = B.ITEM_ID
                                            LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME_BIRIMI")} AS MAL_BIR ON B.BIRIM_ID = MAL_BIR.ID
                                            LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_ADRES_SATIRLARI")} AS ADS ON ADS.ITEM_ID = MAL.ID
                                            LEFT OUTER JOIN LANRERO_AMBARLAR AS AMB ON AMB.ID = ADS.AMBAR_ID
                                            LEFT OUTER JOIN LANRERO_BOLUMLER AS BOL ON BOL.ID = ADS.ADRESID
                                            WHERE (B.BARKOD = '{sql_text(barcode)}' OR B.BARKOD = '{sql_text(barcode_trim)}') AND ADS.AMBAR_ID = {AMBAR_ID} AND AMB.ID IS NOT NULL 
                                            GROUP BY B.ID, MAL.ID, ADS.ADRESID, MAL_BIR.KODU, MAL.ACIKLAMASI, BOL.ACIKLAMASI,
                                                AMB.ID, AMB.ACIKLAMASI, B.BIRIM_ID, ADS.LOT_NO, MAL.KODU,
                                                MAL_BIR.CARPAN1, MAL_BIR.CARPAN2";

            // With scan_all false, at most one address line comes back, without grouping or
            // ordering.
            if (!scan_all)
            {
                sql = $@"SELECT TOP 1 ADS.ADRESID AS ADRES_ID, MAL.ID AS ITEM_ID,
                                                 MAL_BIR.KODU AS BIRIM, B.BIRIM_ID, ADS.LOT_NO, MAL.KODU,
                                                 MAL.ACIKLAMASI, BOL.ACIKLAMASI AS ADRES, AMB.ID AS AMBAR_ID, AMB.ACIKLAMASI AS AMBAR, 'false' AS SERI_LOT,
                                                 MAL_BIR.CARPAN1, MAL_BIR.CARPAN2
                                            From {sql_name($"LANRERO_{firma_kod}_BARKOD")} AS B
                                            LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME")} AS MAL ON MAL.ID = B.ITEM_ID
                                            LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME_BIRIMI")} AS MAL_BIR ON B.BIRIM_ID = MAL_BIR.ID
                                            LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_ADRES_SATIRLARI")} AS ADS ON ADS.ITEM_ID = MAL.ID
                                            LEFT OUTER JOIN LANRERO_AMBARLAR AS AMB ON AMB.ID = ADS.AMBAR_ID
                                            LEFT OUTER JOIN LANRERO_BOLUMLER AS BOL ON BOL.ID = ADS.ADRESID
                                            WHERE (B.BARKOD = '{sql_text(barcode)}' OR B.BARKOD = '{sql_text(barcode_trim)}') AND ADS.AMBAR_ID = {AMBAR_ID} AND AMB.ID IS NOT NULL ";
            }

            List<Dictionary<string, object>> query = dbc_sql.query(sql);

            if (!query.Any()) { return result; }

            // MIKTAR is not selected in SQL. Each row gets it from _MALZEME.get_QTY for its item,
            // warehouse and address before the rows are projected.
            foreach(var item in query)
            {
                string BIRIM_ID = item["BIRIM_ID"].ToString();

                item.Add("MIKTAR", convert._to_string(_MALZEME.get_QTY(firma_kod, convert._to_int(item["ITEM_ID"]), convert._to_int(item["AMBAR_ID"]),  convert._to_int(item["ADRES_ID"]))));
            }

            result = query.Select(x => new SERILOT_VIEW(x)).ToList();

            return result;
        }

        /// <summary>
        /// Runs the same barcode query as get but adds only stock figures, both through
        /// _MALZEME.get_QTY: MIKTAR_DEPO for AMBAR_ID on every match, and MIKTAR_ADRES when
        /// ADRES_ID is given. No count-table read or expiry flag is added.
        /// </summary>
        public static product_dto_comp get__comp(string firma_kod, int AMBAR_ID, int? ADRES_ID, string barcode)
        {
            string barcode_trim = barcode.TrimStart('0');
            string sql = $@"select B.*, MAL.*, MAL_BIR.KODU AS BIRIM, KTG.ACIKLAMA AS KATEGORI, MAL_BIR.CARPAN1, MAL_BIR.CARPAN2, 
                    MAL_BIR.EN, MAL_BIR.BOY, MAL_BIR.DERINLIK, MAL_BIR.AGIRLIK
                From {sql_name($"LANRERO_{firma_kod}_BARKOD")} AS B
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME")} AS MAL ON MAL.ID = B.ITEM_ID
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_MALZEME_BIRIMI")} AS MAL_BIR ON B.BIRIM_ID = MAL_BIR.ID
                LEFT OUTER JOIN {sql_name($"LANRERO_{firma_kod}_KATEGORI")} AS KTG ON KTG.ID = MAL.KATEGORI_ID
                WHERE (B.BARKOD = '{sql_text(barcode)}' OR B.BARKOD = '{sql_text(barcode_trim)}')";
            List<Dictionary<string, object>> crud = dbc_sql.query(sql);



            if (!crud.Any()) { return null; }

            var reader = crud.First();

            reader.Add("MIKTAR_DEPO", convert._to_string(_MALZEME.get_QTY(firma_kod, convert._to_int(reader["ITEM_ID"]), AMBAR_ID, null)));
            if (ADRES_ID != null)
            {
                reader.Add("MIKTAR_ADRES", convert._to_string(_MALZEME.get_QTY(firma_kod, convert._to_int(reader["ITEM_ID"]), AMBAR_ID, ADRES_ID)));
            }
            return new product_dto_comp(reader);
        }

    }
}
