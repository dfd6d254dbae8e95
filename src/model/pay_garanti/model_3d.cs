/*
 * Builds the form fields for a 3D card payment request. Terminal, merchant and mode settings come
 * from config keys prefixed pay_garanti_, and card, amount, order and customer data come from the
 * arguments. The constructor ends by computing secure3dhash with hash_calc, so every hashed field
 * must be set before that call. to_dictionary then turns the object into name/value pairs keyed by
 * property name.
 */
using DORROLOR.business;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORROLOR.model.pay_garanti
{
    public class model_3d
    {
        public model_3d() { }
        public model_3d(string cardnumber, string cardexpiredatemonth, string cardexpiredateyear, string cardcvv2, string amount, string order_id, string customeremailaddress, string customeripaddress, string lang)
        {
            mode = _io._config_value("pay_garanti_mode");
            apiversion = _io._config_value("pay_garanti_apiversion");
            secure3dsecuritylevel = _io._config_value("pay_garanti_secure3dsecuritylevel");

            terminaluserid = _io._config_value("pay_garanti_terminaluserid");
            terminalprovuserid = _io._config_value("pay_garanti_terminalprovuserid");
            terminalprovisionpassword = _io._config_value("pay_garanti_provisionpassword");
            terminalid = _io._config_value("pay_garanti_terminalid");
            terminalmerchantid = _io._config_value("pay_garanti_terminalmerchantid");
            txntype = _io._config_value("pay_garanti_txntype");
            txncurrencycode = _io._config_value("pay_garanti_txncurrencycode");
            companyname = _io._config_value("pay_garanti_companyname");
            // lang is appended to both return URLs, so a config value X with lang "en" gives
            // "Xen".
            successurl = _io._config_value("pay_garanti_successurl")+lang;
            errorurl = _io._config_value("pay_garanti_errorurl")+ lang;

            this.cardnumber = cardnumber;
            this.cardexpiredatemonth = cardexpiredatemonth;
            this.cardexpiredateyear = cardexpiredateyear;
            this.cardcvv2 = cardcvv2;
            this.txnamount = amount;
            this.orderid= order_id;
            this.customeremailaddress=customeremailaddress;
            this.customeripaddress=customeripaddress;
            this.lang = lang;

            // This must run last, because the hash reads terminalid, orderid, txnamount, both URLs
            // and txntype. Changing any of them afterwards leaves secure3dhash stale until
            // hash_calc runs again.
            secure3dhash = hash_calc();
        }
        public string mode { get; set; }
        public string apiversion { get; set; }
        public string terminalprovuserid { get; set; }
        public string terminalprovisionpassword { get; set; }
        public string terminaluserid { get; set; }
        public string terminalmerchantid { get; set; }
        public string txntype { get; set; }
        public string txnamount { get; set; }
        public string txncurrencycode { get; set; }
        public string orderid { get; set; }
        public string companyname { get; set; }
        public string terminalid { get; set; }
        public string successurl { get; set; }
        public string errorurl { get; set; }
        public string customeremailaddress { get; set; }
        public string customeripaddress { get; set; }
        public string secure3dhash { get; set; }
        public string cardnumber { get; set; }
        public string cardexpiredatemonth { get; set; }
        public string cardexpiredateyear { get; set; }
        public string cardcvv2 { get; set; }

        public string lang { get; set; }

        /// <summary>
        /// No constructor sets this property, so it stays "0" and enters the hash as that text.
        /// </summary>
        public string txninstallmentcount { get; set; } = "0";

        /// <summary>
        /// The argument constructor replaces this default with a config value; "3D" holds only
        /// after the parameterless constructor.
        /// </summary>
        public string secure3dsecuritylevel { get; set; } = "3D";

        /// <summary>
        /// Hashes in two stages. First it takes the SHA-1 of the provision password read from
        /// config plus the terminal id with a leading "0", upper-cased. Then it takes the SHA-1 of
        /// the fields below concatenated with the store key and that first hash, also upper-cased.
        /// With terminalid "123", stage one uses "0123" but stage two uses "123".
        /// </summary>
        public string hash_calc()
        {
            var provision_password = _io._config_value("pay_garanti_provisionpassword");
            var storeKey = _io._config_value("pay_garanti_storekey");
            var terminal_id = "0" + this.terminalid;

            var password_hash = stringify.sha1(provision_password + terminal_id).ToUpper();

            // There are no separators and the order is fixed, so reordering or reformatting any
            // field, for example txnamount, changes the hash.
            string hashstr = terminalid + orderid + txnamount + successurl + errorurl + txntype + txninstallmentcount + storeKey + password_hash;
            string hash = stringify.sha1(hashstr).ToUpper();
            return hash;
        }

        public Dictionary<string, string> to_dictionary() {
            // The cast works because every public property is a string, and adding a property of
            // another type would throw here. The provision password stays out of the form: the hash
            // carries it.
            var res = this.GetType()
            .GetProperties()
            .Where(prop => prop.Name != nameof(terminalprovisionpassword))
            .ToDictionary(prop => prop.Name, prop => (string)prop.GetValue(this, null));
            // Keys match the property spelling, e.g. "cardnumber" and "secure3dhash", and include
            // the card fields and lang.
            return res;
        }


    }
}
