/*
 * Defines a stored user record and the user shapes returned to clients. KULLANICI is filled from a
 * dictionary of query columns. The user class is built from values the caller passes and derives a
 * role string from a type number and an admin flag. user_cari_dto and user_dto_teltalio copy
 * selected fields from a user; user_cari_dto also merges in contact details from a customer_self.
 */
using DORROLOR.business;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace DORROLOR.model
{
    public class KULLANICI
    {
        public int ID { get; set; }
        public int TURU { get; set; }
        public string UNVAN { get; set; }
        public string SKINS { get; set; }
        public int FIRMA_ID { get; set; }
        public int SUBE_ID { get; set; }
        public bool ADMIN_ { get; set; }
        public int DEPO_ID { get; set; }
        public int DEPARTMANID { get; set; }
        public bool WEBYETKISI { get; set; }
        public string MAIL_ADRESI { get; set; }
        public bool AMBAR_DEGISTIREBILIR { get; set; }
        public int DEFAULT_AMBAR { get; set; }
        public string AVATAR { get; set; }
        public int? CARI_ID { get; set; }

        public KULLANICI()
        {

        }

        /// <summary>
        /// ID, TURU, SKINS, UNVAN, FIRMA_ID, SUBE_ID, ADMIN_ and DEPO_ID are required keys. The
        /// rest are optional and default to 0, false or "" when absent. SKINS and UNVAN use
        /// ToString, so a null value for either throws NullReferenceException.
        /// </summary>
        public KULLANICI(Dictionary<string, object> d)
        {
            ID = convert._to_int(d["ID"]);
            TURU = convert._to_int(d["TURU"]);
            SKINS = d["SKINS"].ToString();
            UNVAN = d["UNVAN"].ToString();
            FIRMA_ID = convert._to_int(d["FIRMA_ID"]);
            SUBE_ID = convert._to_int( d["SUBE_ID"]);
            ADMIN_ = convert._to_bool(d["ADMIN_"]);
            DEPO_ID = convert._to_int(d["DEPO_ID"]);
            DEPARTMANID = (d.ContainsKey("DEPARTMANID"))? convert._to_int(d["DEPARTMANID"]) : 0;
            // An absent CARI_ID becomes 0, not null; the user constructor maps a customer id of 0
            // to null.
            CARI_ID = (d.ContainsKey("CARI_ID")) ? convert._to_int_(d["CARI_ID"]) : 0;
            WEBYETKISI = (d.ContainsKey("WEBYETKISI")) ? convert._to_bool(d["WEBYETKISI"]) : false;
            MAIL_ADRESI = (d.ContainsKey("MAIL_ADRESI")) ? d["MAIL_ADRESI"].ToString() : "";
            AMBAR_DEGISTIREBILIR = (d.ContainsKey("AMBAR_DEGISTIREBILIR")) ? convert._to_bool(d["AMBAR_DEGISTIREBILIR"]) : false;
            DEFAULT_AMBAR = (d.ContainsKey("DEFAULT_AMBAR")) ? convert._to_int(d["DEFAULT_AMBAR"]) : 0;
            AVATAR = (d.ContainsKey("AVATAR")) ? d["AVATAR"].ToString() : "";
        }
    }

    public class user
    {
        public int id { get; set; }
        public string name { get; set; }
        public string company { get; set; }
        public string depo { get; set; }
        public bool depo_has_address { get; set; }
        public int? customer_id { get; set; }
        public string token { get; set; }
        public string avatar { get; set; }
        public string role { get; set; }
        public string email { get; set; }

        public user(int id,string name,string depo)
        {
            this.id = id;
            this.name = name;
            this.depo = depo;
        }

        /// <summary>
        /// The parameter order differs from the field order: token comes before customer_id, and
        /// email before avatar. Positional callers must follow this parameter list.
        /// </summary>
        public user(int id, string name, string company, string depo, bool depo_has_address, string token, int? customer_id,string email, string avatar,int type ,bool is_admin)
        {
            this.id = id;
            this.name = name;
            this.company = company;
            this.depo = depo;
            this.depo_has_address = depo_has_address;
            this.token = token;
            this.customer_id = customer_id;
            // A customer id of 0 is stored as null, so an unset link serialises as null rather
            // than 0.
            if (this.customer_id == 0)
            {
                customer_id = null;
                this.customer_id = customer_id;
            }
            this.email = email;
            this.avatar = avatar;

            // Type 0 maps to "desktop", 1 to "terminal" and 2 to "web"; any other value leaves
            // role null.
            switch (type)
            {
                case 0:
                    role = "desktop";
                    break;
                case 1:
                    role = "terminal";
                    break;
                case 2:
                    role = "web";
                    break;
            }

            // Admin rights only upgrade the terminal and web roles. A desktop admin keeps
            // "desktop" and an unknown type stays null. Example: type 1 with is_admin true gives
            // "admin".
            if (is_admin)
            {
                if (role== "terminal" || role == "web")
                {
                    role = "admin";
                }
                
            }
        }
    }

    public class user_cari_dto
    {
        public int id { get; set; }
        public string name { get; set; }
        public string company { get; set; }
        public string address { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string avatar { get; set; }
        public string token { get; set; }

        /// <summary>
        /// id, company, token and avatar come from the user, while name comes from the customer and
        /// replaces the user's own name.
        /// </summary>
        public user_cari_dto(user _user, customer_self _customer)
        {
            id = _user.id;
            company = _user.company;
            token = _user.token;
            avatar=_user.avatar;
            this.address = _customer.address;
            this.email = _customer.email;
            this.phone = _customer.phone;
            this.name = _customer.name;
        }
    }

    public class user_dto_teltalio
    {
        public int id { get; set; }
        public string name { get; set; }
        public string company { get; set; }
        public string depo { get; set; }
        public string token { get; set; }
        public string avatar { get; set; }
        public bool is_production_company { get; set; }

        public user_dto_teltalio()
        {

        }

        /// <summary>
        /// company, role, email and customer_id are not carried over; is_production_company is
        /// supplied by the caller.
        /// </summary>
        public user_dto_teltalio(user _user, bool is_production_company)
        {
            id = _user.id;
            name = _user.name;
            depo = _user.depo;
            token = _user.token;
            avatar = _user.avatar;
            this.is_production_company = is_production_company;
        }
    }
}
