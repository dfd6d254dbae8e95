/*
 * Reads category lists and material dimension values from per-company tables whose names
 * table_name builds from the company code. get and get_ return category rows. The counting methods
 * narrow step by step for one counting: shapes (TUR = 5) first, then qualities under a parent,
 * then the distinct thicknesses and widths of materials with the chosen shape and quality. Each
 * counting query keeps only materials with SERI_LOT = 0 in the groups listed for that SAYIM_ID.
 */
using DORROLOR.business;
using DORROLOR.db;
using DORROLOR.model;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.data
{
    public class _KATEGORILER
    {
        /// <summary>
        /// Builds a per-company table name in brackets, doubling any "]" in it, so the company code
        /// can't close the bracketed name early. For example, code "A1" with suffix "MALZEME" gives
        /// [LANRERO_A1_MALZEME].
        /// </summary>
        private static string table_name(string firma_kod, string suffix)
        {
            return "[" + ("LANRERO_" + firma_kod + "_" + suffix).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Only TUR = 0 rows are read, with MIN_ aliased to min_amount; an empty result gives an
        /// empty list, never null.
        /// </summary>
        public static List<category> get(string firma_kod)
        {
            List<Dictionary<string, object>> dict_cats = dbc_sql.query(@"select ID AS id, KODU AS code, ACIKLAMA AS name, RENK_KODU AS color, MIN_ as min_amount 
                From " + table_name(firma_kod, "KATEGORI") + @"
                WHERE TUR = 0");

            if (!dict_cats.Any())
            {
                return new List<category>();
            }

            return dict_cats.Select(x => new category(x)).ToList();
        }

        public static List<category> get_(string firma_kod, int id)
        {
            // Unlike get, this selects no MIN_ column and has no TUR filter, so every category row
            // of the company is returned.
            List<Dictionary<string, object>> dict_cats = dbc_sql.query(@"select ID AS id, KODU AS code, ACIKLAMA AS name, RENK_KODU AS color From " + table_name(firma_kod, "KATEGORI"));

            if (!dict_cats.Any())
            {
                return new List<category>();
            }

            return dict_cats.Select(x => new category(x)).ToList();
        }

        public static List<category_dto_min> get_counting_shape(string firma_kod, int counting_id)
        {
            // The WHERE conditions on KT and TM reject the NULLs that a missing join match would
            // produce, so only groups with a matching material and shape category yield rows;
            // DISTINCT collapses a shape shared by many materials to one row.
            string query = string.Format(@"SELECT DISTINCT KT.ID, KT.ACIKLAMA FROM {0} AS SG 
                        LEFT OUTER JOIN {1} AS TM ON SG.UST_GRUP_ID = TM.UST_GRUP 
                        LEFT OUTER JOIN {2} AS KT ON TM.SEKIL_ID = KT.ID 
                        WHERE SG.SAYIM_ID = {3} AND KT.TUR = 5 AND TM.SERI_LOT = 0",
                        table_name(firma_kod, "SAYILACAK_GRUPLAR"), table_name(firma_kod, "MALZEME"), table_name(firma_kod, "KATEGORI"), counting_id);

            List<Dictionary<string, object>> dict_cats = dbc_sql.query(query);

            return dict_cats.Select(x => new category_dto_min(x)).ToList();
        }

        public static List<category_dto_min> get_counting_quality(string firma_kod, int counting_id, int UST_ID)
        {
            // Qualities are matched by text, since a material's KALITE must equal the category's
            // ACIKLAMA, and UST_ID limits the result to categories under the given parent.
            string query = string.Format(@"SELECT DISTINCT KT.ID, KT.ACIKLAMA FROM {0} AS SG 
                        LEFT OUTER JOIN {1} AS TM ON SG.UST_GRUP_ID = TM.UST_GRUP 
                        LEFT OUTER JOIN {2} AS KT ON TM.KALITE = KT.ACIKLAMA 
                        WHERE SG.SAYIM_ID = {3} AND KT.TUR = 0 AND KT.UST_ID = {4} AND TM.SERI_LOT = 0",
                        table_name(firma_kod, "SAYILACAK_GRUPLAR"), table_name(firma_kod, "MALZEME"), table_name(firma_kod, "KATEGORI"), counting_id, UST_ID);

            List<Dictionary<string, object>> dict_cats = dbc_sql.query(query);

            return dict_cats.Select(x => new category_dto_min(x)).ToList();
        }

        public static List<double> get_counting_print_thickness(string firma_kod, int counting_id, int SEKIL_ID, string KALITE)
        {
            // Single quotes in KALITE are doubled, so a quality written A'B reaches the query as
            // 'A''B'; a null KALITE formats as an empty string and the filter becomes KALITE = ''.
            string query_cap_kalinlik = string.Format(@"SELECT DISTINCT CAP_KALINLIK
                            FROM {0} AS TM 
                            LEFT OUTER JOIN {1} AS SG ON TM.UST_GRUP = SG.UST_GRUP_ID 
                            WHERE KALITE = '{2}' AND SEKIL_ID = {3} AND SG.SAYIM_ID = {4} AND TM.SERI_LOT = 0 ORDER BY 1",
                            table_name(firma_kod, "MALZEME"), table_name(firma_kod, "SAYILACAK_GRUPLAR"), KALITE?.Replace("'", "''"), SEKIL_ID, counting_id);

            List<Dictionary<string, object>> dict_cat_print_thickness = dbc_sql.query(query_cap_kalinlik);

            if (!dict_cat_print_thickness.Any())
            {
                return new List<double>();
            }

            // Each row holds the single CAP_KALINLIK column, so its first value is the thickness,
            // and ORDER BY 1 above keeps the list ascending.
            return dict_cat_print_thickness.Select(x => convert._to_double(x.Values.First())).ToList();
        }

        public static List<double> get_counting_width(string firma_kod, int counting_id, int SEKIL_ID, string KALITE, double CAP_KALINLIK)
        {
            // CAP_KALINLIK is sent back as a quoted literal made by convert._to_string, so the
            // width list only has entries when that text equals a stored thickness.
            string query_en_et = string.Format(@"SELECT DISTINCT EN_ET
                            FROM {0} AS TM 
                            LEFT OUTER JOIN {1} AS SG ON TM.UST_GRUP = SG.UST_GRUP_ID 
                            WHERE KALITE = '{2}' AND SEKIL_ID = {3} AND CAP_KALINLIK = '{4}' AND SG.SAYIM_ID = {5} AND TM.SERI_LOT = 0 
                            ORDER BY 1",
                            table_name(firma_kod, "MALZEME"), table_name(firma_kod, "SAYILACAK_GRUPLAR"), KALITE?.Replace("'", "''"), SEKIL_ID, convert._to_string(CAP_KALINLIK), counting_id);

            List<Dictionary<string, object>> dict_cat_en_et = dbc_sql.query(query_en_et);

            if (!dict_cat_en_et.Any())
            {
                return new List<double>();
            }

            return dict_cat_en_et.Select(x => convert._to_double(x.Values.First())).ToList();
        }

        public static bool is_sait_wanted(string firma_kod, int ID)
        {
            // Returns true when at least one material row in the category has OZELKODU1 of D, KF
            // or PD; the ID is written into the query as a quoted literal.
            string query = string.Format(@"SELECT KATEGORI_ID 
                            FROM {0} AS TM 
                            WHERE KATEGORI_ID = '{1}' AND OZELKODU1 IN ('D', 'KF', 'PD')", table_name(firma_kod, "MALZEME"), ID);
            List<Dictionary<string, object>> dict_cats = dbc_sql.query(query);

            return dict_cats.Any();
        }
    }
}
