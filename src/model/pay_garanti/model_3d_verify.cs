/*
 * Holds the fields of a 3D-secure payment verification request and flattens them into a map from
 * name to value. The full constructor combines three sources: terminal and merchant settings from
 * config keys that start with pay_garanti_, the amount and order id from the caller, and the
 * authentication values from a model_3d_response. to_dictionary then turns each public property
 * into an entry keyed by its exact property name.
 */
using DORROLOR.business;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.model.pay_garanti
{
    public class model_3d_verify
    {
        public string mode { get; set; }
        public string apiversion { get; set; }
        public string terminalprovuserid { get; set; }
        public string terminalprovisionpassword { get; set; }
        public string terminaluserid { get; set; }
        public string terminalmerchantid { get; set; }
        public string txntype { get; set; }
        /// <summary>
        /// The full constructor never assigns this property, so it keeps "0" there as well as in
        /// the parameterless constructor.
        /// </summary>
        public string txninstallmentcount { get; set; } = "0";
        public string txnamount { get; set; }
        public string txncurrencycode { get; set; }
        public string orderid { get; set; }
        public string companyname { get; set; }
        public string terminalid { get; set; }
        public string customeremailaddress { get; set; }
        public string customeripaddress { get; set; }
        public string cardholderpresentcode { get; set; }
        public string secure3dauthenticationcode { get; set; }
        public string secure3dtxnid { get; set; }
        public string secure3dmd { get; set; }
        public string secure3dsecuritylevel { get; set; } = "3D";
        public string lang { get; set; }

        /// <summary>
        /// Leaves every property null except the two that have defaults, for callers that set
        /// properties one by one.
        /// </summary>
        public model_3d_verify() { }

        public model_3d_verify(string amount, string order_id, model_3d_response _response)
        {
            mode = _io._config_value("pay_garanti_mode");
            apiversion = _io._config_value("pay_garanti_apiversion");
            // The response's eci overwrites this further down, so the config value does not
            // survive construction.
            secure3dsecuritylevel = _io._config_value("pay_garanti_secure3dsecuritylevel");
            terminaluserid = _io._config_value("pay_garanti_terminaluserid");
            terminalprovuserid = _io._config_value("pay_garanti_terminalprovuserid");
            terminalprovisionpassword = _io._config_value("pay_garanti_provisionpassword");
            terminalid = _io._config_value("pay_garanti_terminalid");
            terminalmerchantid = _io._config_value("pay_garanti_terminalmerchantid");
            txntype = _io._config_value("pay_garanti_txntype");
            txncurrencycode = _io._config_value("pay_garanti_txncurrencycode");
            companyname = _io._config_value("pay_garanti_companyname");
            // Fixed at "13" for every request built by this constructor.
            cardholderpresentcode = "13";
            txnamount = amount;
            orderid = order_id;
            customeremailaddress = _response.customeremailaddress;
            customeripaddress = _response.customeripaddress;
            // The response's cavv, md and xid fill the secure3d fields, and its eci replaces the
            // security level.
            secure3dauthenticationcode = _response.cavv;
            secure3dmd = _response.md;
            secure3dtxnid = _response.xid;
            secure3dsecuritylevel = _response.eci;
            lang = this.lang;

        }


        public Dictionary<string, string> to_dictionary()
        {
            var properties = this.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            // Property names, in their lower-case spelling, become the keys, so renaming a
            // property changes the output key. The cast works only because every public property
            // is a string, and unset properties give null values. GetProperties does not guarantee
            // declaration order, so neither does the dictionary.
            return properties.ToDictionary(prop => prop.Name, prop => (string)prop.GetValue(this, null));
        }
    }
}
