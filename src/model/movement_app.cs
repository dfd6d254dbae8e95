/*
 * Holds one stock movement line for the app: product, unit, amount, lot, address and depot. All
 * six are read from a dictionary in which every key must be present.
 */
using DORROLOR.business;
using System.Collections.Generic;

namespace DORROLOR.model
{
	public class movement_app
	{
		public string product { get; set; }
		public string unit { get; set; }
		public double amount { get; set; }
		public string lot_no { get; set; }
		public string address { get; set; }
		public string depot { get; set; }

		public movement_app()
		{

		}

		public movement_app(Dictionary<string, object> d)
		{
			// Text fields use ToString, so a null value throws, while a DBNull value becomes an
			// empty string.
			product= d["product"].ToString();
			unit = d["unit"].ToString();
			amount= convert._to_double(d["amount"]);
			lot_no = d["lot_no"].ToString();
			address = d["address"].ToString();
			depot = d["depot"].ToString();
		}
	}
}
