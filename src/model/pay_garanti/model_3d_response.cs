/*
 * Holds the fields returned after a 3D payment step, read from a string dictionary. The
 * constructor reads the required keys with the indexer and the optional ones with
 * GetValueOrDefault, so optional fields may be null. hash_calc rebuilds a SHA-1 over the order id,
 * the terminal id, a caller-supplied amount and the hashed provision password from config.
 */
using DORROLOR.business;
using System;
using System.Collections.Generic;

namespace DORROLOR.model.pay_garanti
{
    public class model_3d_response
    {
        public model_3d_response() { }
        /// <summary>
        /// The keys up to lang are required and throw KeyNotFoundException if missing, but for the
        /// provision password, which the bank's form need not carry.
        /// </summary>
        public model_3d_response(Dictionary<string, string> dic) {
            terminalid = dic["terminalid"];
            mdstatus = dic["mdstatus"];
            mderrormessage = dic["mderrormessage"];
            // oid and orderid are read from separate keys and both must be present; nothing here
            // checks that they match.
            oid = dic["oid"];
            response = dic["response"];
            errmsg = dic["errmsg"];
            procreturncode = dic["procreturncode"];
            clientid = dic["clientid"];
            txncurrencycode = dic["txncurrencycode"];
            errorurl = dic["errorurl"];
            txninstallmentcount = dic["txninstallmentcount"];
            customeremailaddress = dic["customeremailaddress"];
            successurl = dic["successurl"];
            terminalprovisionpassword = dic.GetValueOrDefault("terminalprovisionpassword");
            terminaluserid = dic["terminaluserid"];
            terminalmerchantid = dic["terminalmerchantid"];
            terminalprovuserid = dic["terminalprovuserid"];
            txnamount = dic["txnamount"];
            mode = dic["mode"];
            secure3dsecuritylevel = dic["secure3dsecuritylevel"];
            orderid = dic["orderid"];
            customeripaddress = dic["customeripaddress"];
            secure3dhash = dic["secure3dhash"];
            companyname = dic["companyname"];
            txntype = dic["txntype"];
            apiversion = dic["apiversion"];
            lang = dic["lang"];
            // Each of these keys may be missing; a missing one leaves only its own field null.
            eci = dic.GetValueOrDefault("eci");
            cavv = dic.GetValueOrDefault("cavv");
            xid = dic.GetValueOrDefault("xid");
            md = dic.GetValueOrDefault("md");
            hash = dic.GetValueOrDefault("hash");
            authcode = dic.GetValueOrDefault("authcode");
            version = dic.GetValueOrDefault("version");
            paressyntaxok = dic.GetValueOrDefault("paressyntaxok");
            paresverified = dic.GetValueOrDefault("paresverified");
            txnstatus = dic.GetValueOrDefault("txnstatus");
            ireqcode = dic.GetValueOrDefault("ireqcode");
            ireqdetail = dic.GetValueOrDefault("ireqdetail");
            vendorcode = dic.GetValueOrDefault("vendorcode");
            cavvalgorithm = dic.GetValueOrDefault("cavvalgorithm");
            hostmsg = dic.GetValueOrDefault("hostmsg");
            transid = dic.GetValueOrDefault("transid");
            hostrefnum = dic.GetValueOrDefault("hostrefnum");
            rnd = dic.GetValueOrDefault("rnd");
            hashparams = dic.GetValueOrDefault("hashparams");
            hashparamsval = dic.GetValueOrDefault("hashparamsval");
            // This key is mixed case. With the default comparer, lookups are case-sensitive, so
            // the value arrives only under that exact casing unless the caller built the
            // dictionary with a case-insensitive comparer.
            MaskedPan = dic.GetValueOrDefault("MaskedPan");


    }

        public string terminalid { get; set; }
        public string xid { get; set; }
        public string mdstatus { get; set; }
        public string mderrormessage { get; set; }
        public string txnstatus { get; set; }
        public string eci { get; set; }
        public string cavv { get; set; }
        public string paressyntaxok { get; set; }
        public string paresverified { get; set; }
        public string version { get; set; }
        public string ireqcode { get; set; }
        public string ireqdetail { get; set; }
        public string txninstallmentcount { get; set; }
        public string vendorcode { get; set; }
        public string cavvalgorithm { get; set; }
        public string md { get; set; }
        public string oid { get; set; }
        public string authcode { get; set; }
        public string response { get; set; }
        public string errmsg { get; set; }
        public string hostmsg { get; set; }
        public string procreturncode { get; set; }
        public string transid { get; set; }
        public string hostrefnum { get; set; }
        public string rnd { get; set; }
        public string hash { get; set; }
        public string hashparams { get; set; }
        public string hashparamsval { get; set; }
        public string clientid { get; set; }
        public string MaskedPan { get; set; }
        public string txncurrencycode { get; set; }
        public string errorurl { get; set; }
        public string customeremailaddress { get; set; }
        public string successurl { get; set; }
        public string terminalprovisionpassword { get; set; }
        public string terminaluserid { get; set; }
        public string terminalmerchantid { get; set; }
        public string terminalprovuserid { get; set; }
        public string txnamount { get; set; }
        public string mode { get; set; }
        public string secure3dsecuritylevel { get; set; }
        public string orderid { get; set; }
        public string customeripaddress { get; set; }
        public string secure3dhash { get; set; }
        public string companyname { get; set; }
        public string txntype { get; set; }
        /// <summary>
        /// The constructor does not assign this property; hash_calc takes the amount as a parameter
        /// instead of reading it or txnamount.
        /// </summary>
        public string amount { get; set; }
        public string apiversion { get; set; }
        public string lang { get; set; }

        /// <summary>
        /// Stage one matches model_3d.hash_calc: the SHA-1 of the provision password from config
        /// plus "0" and terminalid, upper-cased. Stage two hashes only orderid, terminalid, the
        /// amount argument and that first hash, without the store key or URLs. For orderid "A1",
        /// terminalid "123" and amount "100", it hashes "A1123100" followed by the first hash.
        /// </summary>
        public string hash_calc(string amount)
        {
            var provision_password = _io._config_value("pay_garanti_provisionpassword");
            var terminal_id = "0" + this.terminalid;

            var password_hash = stringify.sha1(provision_password + terminal_id).ToUpper();

            // The amount argument must be formatted exactly as the other side formatted it, since
            // the string is joined without separators.
            string hashstr = orderid + terminalid + amount + password_hash;
            string hash = stringify.sha1(hashstr).ToUpper();
            return hash;
        }
    }

}
