/*
 * Holds a category row read from a column dictionary and turns its stored integer colour into
 * text.
 */
using System.Collections.Generic;
using DORROLOR.business;

namespace DORROLOR.model
{
    public class category
    {
        public int id { get; set; }
        public string code { get; set; }
        public string name { get; set; }
        public string color { get; set; }
        public double min_amount { get; set; }

        public category()
        {

        }

        public category(Dictionary<string, object> d)
        {
            id = convert._to_int(d["id"]);
            code = d["code"].ToString();
            name = d["name"].ToString();
            // FromArgb treats the int as 32-bit ARGB, and Color.ToString gives a description
            // rather than a hex code. Example: 16711680 (0x00FF0000) gives "Color [A=0, R=255,
            // G=0, B=0]".
            color = System.Drawing.Color.FromArgb(convert._to_int(d["color"])).ToString();
            min_amount = convert._to_double(d["min_amount"]);
        }
    }
}
