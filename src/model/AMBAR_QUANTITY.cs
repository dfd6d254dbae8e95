/*
 * Holds per-depot stock quantities. It also defines a small id/title/code projection of a
 * warehouse row. Both read a row of object values.
 */
using DORROLOR.business;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class AMBAR_QUANTITY
    {
        public string DEPOT_CODE { get; set; }
        public string DEPOT_NAME { get; set; }
        public double UNIT_QTY { get; set; }
        public string UNIT_NAME { get; set; }
        public double QTY { get; set; }
        public AMBAR_QUANTITY() { }
        /// <summary>
        /// All five keys are required. The FIS_NO parameter is not read.
        /// </summary>
        public AMBAR_QUANTITY(Dictionary<string, object> d, string FIS_NO = "")
        {
            DEPOT_CODE = d["DEPOT_CODE"].ToString();
            DEPOT_NAME = d["DEPOT_NAME"].ToString();            
            UNIT_QTY = convert._to_double(d["UNIT_QTY"]);
            UNIT_NAME = d["UNIT_NAME"].ToString();
            QTY = convert._to_double(d["QTY"]);
        }
    }



    public class warehouse_dto
    {
        public int id { get; set; }
        public string title { get; set; }
        public string code { get; set; }
        /// <summary>
        /// Maps the ID, ACIKLAMASI and KODU columns to id, title and code. With no parameterless
        /// constructor, an instance can only be made from a row.
        /// </summary>
        public warehouse_dto(Dictionary<string, object> d)
        {
            id = convert._to_int(d["ID"]);
            title = d["ACIKLAMASI"].ToString();
            code = d["KODU"].ToString();
        }
    }
}
