/*
 * Defines the product shapes served to clients and reports, each built from a dictionary of query
 * columns. product_dto_min is the base listing row and can fetch its critical_depo_count on
 * request. product_dto nests per-depot amounts, and product_dto_depot_party combines an item, a
 * depot and its lots. product_dto_draft turns a min row into a keyed entry with units. The income
 * classes round money values to two places.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using DORROLOR.business;
using DORROLOR.data;

namespace DORROLOR.model
{
    public class product_dto_min
    {
        public int id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public double amount_total { get; set; }
        public string unit_main { get; set; }
        public bool has_party { get; set; }
        public bool critical { get; set; }
        public int critical_depo_count { get; set; }

        public product_dto_min()
        {

        }

        /// <summary>
        /// critical_depo_count is not read here; it stays 0 until read_critical_depo_count runs.
        /// </summary>
        public product_dto_min(Dictionary<string, object> d)
        {
            id = convert._to_int(d["id"]);
            code = d["code"].ToString();
            name = d["name"].ToString();
            amount_total = convert._to_double(d["amount_total"]);
            has_party = convert._to_bool(d["has_party"]);
            unit_main = d["unit_main"].ToString();
            critical = convert._to_bool(d["critical"]);
        }

        /// <summary>
        /// Returns the same instance so the call can be chained after construction, e.g. new
        /// product_dto_min(d).read_critical_depo_count(kod, id). Non-critical products skip the
        /// lookup and keep 0, which saves a query for each such row.
        /// </summary>
        public product_dto_min read_critical_depo_count(string firma_kod, int FIRMA_ID)
        {
           if (critical)
            {
                critical_depo_count =_MALZEME.get_critical_depo_count(firma_kod, FIRMA_ID, id);
            }
            

            return this;
        }
    }

    public class product_dto_depot
    {
        public int depot_id { get; set; }
        public string depot_name { get; set; }
        public double amount { get; set; }
        public string unit_main { get; set; }

        public product_dto_depot()
        {

        }

        public product_dto_depot(Dictionary<string, object> d)
        {
            depot_id = convert._to_int(d["depot_id"]);
            depot_name = d["depot_name"].ToString();
            amount = convert._to_double(d["amount"]);
            unit_main = d["unit_main"].ToString();
        }
    }

    public class product_dto
    {
        /// <summary>
        /// id is a string here because it is read with ToString, unlike the int id of the other
        /// product shapes.
        /// </summary>
        public string id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public double amount_total { get; set; }
        public bool has_party { get; set; }
        public string unit_main { get; set; }
        public List<product_dto_depot> depots { get; set; }

        public product_dto()
        {

        }

        /// <summary>
        /// depots stores the given list reference, so the caller's list and this object share the
        /// same list.
        /// </summary>
        public product_dto(Dictionary<string, object> d, List<product_dto_depot> depots)
        {
            id = d["id"].ToString();
            code = d["code"].ToString();
            name = d["name"].ToString();
            amount_total = convert._to_double(d["amount_total"]);
            has_party = convert._to_bool(d["has_party"]);
            unit_main = d["unit_main"].ToString();

            this.depots = depots;
        }
    }

    public class product_dto_v2
    {
        public int id { get; set; }
        public string desc { get; set; }
        public int unit_id { get; set; }
        public string unit { get; set; }
        public double factor1 { get; set; }
        public double factor2 { get; set; }

        public product_dto_v2()
        {

        }

        public product_dto_v2(Dictionary<string, object> d)
        {
            id = convert._to_int(d["ID"]);
            desc = d["ACIKLAMASI"].ToString();
            unit = d["BIRIM"].ToString();
            unit_id = convert._to_int(d["BIRIM_ID"]);
            factor1 = convert._to_double(d["CARPAN1"]);
            factor2 = convert._to_double(d["CARPAN2"]);
        }
    }

    public class product_dto_party
    {
        public string party_no { get; set; }
        public double amount { get; set; }
        public string unit_main { get; set; }

        public product_dto_party()
        {

        }

        public product_dto_party(Dictionary<string, object> d)
        {
            party_no = d["party_no"].ToString();
            amount = convert._to_double(d["amount"]);
            unit_main = d["unit_main"].ToString();
        }
    }

    public class product_dto_depot_party
    {
        public int id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public bool has_party { get; set; }

        public int depot_id { get; set; }
        public string depot_name { get; set; }
        public List<product_dto_party> parties { get; set; }

        public product_dto_depot_party()
        {

        }

        /// <summary>
        /// id, code, name and has_party come from the MALZEME. The depot fields use only the
        /// AMBAR's ID and ACIKLAMASI.
        /// </summary>
        public product_dto_depot_party(MALZEME m, AMBAR a, List<product_dto_party> parties)
        {
            id = m.ID;
            code = m.KODU;
            name = m.ACIKLAMASI;
            has_party = m.SERI_LOT;
            
            depot_id = a.ID;
            depot_name = a.ACIKLAMASI;

            this.parties = parties;
        }
    }

    public class product_dto_draft
    {
        public string key { get; set; }
        public string code { get; set; }
        public string title { get; set; }
        public string unit_main { get; set; }
        public List<product_unit> units { get; set; }

        public product_dto_draft()
        {

        }

        /// <summary>
        /// key is the numeric id as text, e.g. id 42 gives "42".
        /// </summary>
        public product_dto_draft(product_dto_min d, List<product_unit> units)
        {
            key = d.id.ToString();
            code = d.code;
            title = d.name;
            unit_main = d.unit_main;
            this.units = units;
        }
    }

    public class product_dto_app
    {
        public int id { get; set; }
        public string name { get; set; }
        public string unit { get; set; }
        public double price { get; set; }
        public int tax { get; set; }
        public string image { get; set; }
        public bool already_counted { get; set; }
        /// <summary>
        /// lot_no starts as an empty string rather than null. The dictionary constructor sets
        /// neither lot_no nor already_counted.
        /// </summary>
        public string lot_no { get; set; } = "";

        public product_dto_app()
        {

        }

        public product_dto_app(Dictionary<string, object> d)
        {
            id = convert._to_int(d["id"]);
            name = d["name"].ToString();
            unit = d["unit"].ToString();
            price = convert._to_double(d["price"]);
            tax = convert._to_int(d["tax"]);
            // A byte array becomes a PNG data URI. Any other value, such as DBNull, makes the cast
            // throw; the exception is swallowed and image stays null.
            try
            {
                image = "data:image/png;base64,"+Convert.ToBase64String((byte[]) d["image"]);
            }
            catch (Exception)
            {
            }
        }
    }

    public class product_income_dep
    {
        public string name { get; set; }
        public double amount_sold { get; set; }
        public double income { get; set; }
        public string income_percentage { get; set; }

        public product_income_dep()
        {

        }

        /// <summary>
        /// income and amount_sold are rounded to two places first, so the percentage is computed
        /// from the rounded income.
        /// </summary>
        public product_income_dep(Dictionary<string, object> d,double total_income)
        {
            name = d["name"].ToString();
            income = Math.Round(convert._to_double(d["income"]),2);
            amount_sold = Math.Round(convert._to_double(d["amount_sold"]),2);

            // Example: income 250.456 rounds to 250.46; with total_income 1000 that is 25.046,
            // which N2 formats as "25.05" using the current culture's separators. A total_income
            // of 0 gives a double infinity or NaN instead of an exception.
            income_percentage =(income/total_income*100).ToString("N2");


        }
    }

    public class product_income
    {
        public string name { get; set; }
        public double amount { get; set; }
        public double price { get; set; }
        public double price_total { get; set; }

        public product_income()
        {

        }

        /// <summary>
        /// All values are rounded to two decimals. price_total is read from the row rather than
        /// computed as amount times price.
        /// </summary>
        public product_income(Dictionary<string, object> d)
        {
            name = d["name"].ToString();
            amount = Math.Round(convert._to_double(d["amount"]), 2);
            price = Math.Round(convert._to_double(d["price"]), 2);
            price = Math.Round(convert._to_double(d["price"]), 2);
            price_total= Math.Round(convert._to_double(d["price_total"]), 2);
        }


    }

    /// <summary>
    /// Carries only a product id.
    /// </summary>
    public class product_dto_set
    {
        public int id { get; set; }
    }

    public class product_dto_report
    {
        public string name { get; set; }
        public double price_total { get; set; }
        public double amount { get; set; }

        public product_dto_report()
        {

        }

        /// <summary>
        /// Values are kept unrounded, unlike product_income.
        /// </summary>
        public product_dto_report(Dictionary<string, object> d)
        {
            name = d["name"].ToString();
            price_total = convert._to_double(d["price_total"]);
            amount = convert._to_double(d["amount"]);
        }
    }
}
