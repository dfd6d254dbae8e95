/*
 * Shapes document headers and lines for listing and creation. Header views come from a raw row or
 * from an FBASLIK_DTO, and waybill_dto_set with its item lines is the creation input. FSATIR maps
 * a stored line row with its quantities and factors. A creation line can be built from a
 * product_dto_comp, with its order ids carried over as task ids.
 */
using DORROLOR.business;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class waybill_dto 
    {
        public int id { get; set; }
        public string no { get; set; }
        public int depot_id { get; set; }
        public string depot { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public int items_count { get; set; }

        public waybill_dto()
        {
        }

        /// <summary>
        /// Reads the same keys as FBASLIK_DTO's dictionary constructor and uses the same date
        /// format and SAAT conversion, so both paths give identical text for one row.
        /// </summary>
        public waybill_dto(Dictionary<string, string> d)
        {
            id = convert._to_int(d["ID"]);
            no = d["FIS_NO"];
            depot_id = convert._to_int(d["AMBAR_ID"]);
            depot = d["AMBAR"];
            date = convert._to_datetime(d["TARIH"]).ToString(entity.date_format);
            time = DORROLOR.business.stringify.saat_to_dt(convert._to_long(d["SAAT"]));
            items_count = convert._to_int(d["items_count"]);
        }

        /// <summary>
        /// Copies an FBASLIK_DTO field by field with no reformatting, since its date and time are
        /// already text.
        /// </summary>
        public waybill_dto(FBASLIK_DTO _FBASLIK_DTO)
        {
            id = _FBASLIK_DTO.ID;
            no = _FBASLIK_DTO.FIS_NO;
            depot_id = _FBASLIK_DTO.AMBAR_ID;
            depot = _FBASLIK_DTO.AMBAR;
            date = _FBASLIK_DTO.date;
            time =_FBASLIK_DTO.time;
            items_count = _FBASLIK_DTO.items_count;
        }
    }

    public class waybill_dto_comp
    {
        public int id { get; set; }
        public string no { get; set; }
        public int depot_id { get; set; }
        public string depot { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public List<waybill_item_dto> items { get; set; }

        public waybill_dto_comp()
        {
        }

        /// <summary>
        /// Fills the same header fields as waybill_dto except items_count. items stays null here
        /// until a caller assigns it.
        /// </summary>
        public waybill_dto_comp(Dictionary<string, string> d)
        {
            id = convert._to_int(d["ID"]);
            no = d["FIS_NO"];
            depot_id = convert._to_int(d["AMBAR_ID"]);
            depot = d["AMBAR"];
            date = convert._to_datetime(d["TARIH"]).ToString(entity.date_format);
            time = DORROLOR.business.stringify.saat_to_dt(convert._to_long(d["SAAT"]));
        }

        public waybill_dto_comp(FBASLIK_DTO _FBASLIK_DTO)
        {
            id = _FBASLIK_DTO.ID;
            no = _FBASLIK_DTO.FIS_NO;
            depot_id = _FBASLIK_DTO.AMBAR_ID;
            depot = _FBASLIK_DTO.AMBAR;
            date = _FBASLIK_DTO.date;
            time = _FBASLIK_DTO.time;
        }
    }

    /// <summary>
    /// Input for creating a document. depot_id_2 is nullable, so a second depot can be left out.
    /// </summary>
    public class waybill_dto_set
    {
        public string no { get; set; }
        public string desc { get; set; }
        public int depot_id { get; set; }
        public int task_id { get; set; }
        public bool check_bundle { get; set; }
        public bool shipment_ev { get; set; }
        public bool depo_transfer_fast { get; set; }
        public int? depot_id_2 { get; set; }
        public List<waybill_item_dto_set> items { get; set; }

        public waybill_dto_set()
        {
        }
    }

    public class FSATIR
    {
        public int ID { get; set; }
        public int BASLIK_ID { get; set; }
        public int AMBAR_ID { get; set; }
        public int SIPARIS_SATIR_ID { get; set; }
        public int SIPARIS_BASLIK_ID { get; set; }
        public int TURU { get; set; }
        public int ITEM_ID { get; set; }
        public int BIRIM_ID { get; set; }
        public int? ADRES_ID { get; set; }
        public string LOT_NO { get; set; }
        public double MIKTAR { get; set; }
        public double YUKLENEN_MIKTAR { get; set; }
        public double CARPAN1 { get; set; }
        public double CARPAN2 { get; set; }
        public bool SERI_LOT { get; set; }
        public int SATIR_NO { get; set; }
        public int SAP_RowID { get; set; }
        public string SAP_DocumentNo { get; set; }
        public string SAP_FicheNoItem { get; set; }

        public FSATIR()
        {
        }

        /// <summary>
        /// Every key read with the indexer must exist; only ADRES_ID is optional and stays null
        /// when missing. LOT_NO must hold a non-null value, because ToString is called on it. The
        /// SAP_ fields are not read here and keep their defaults.
        /// </summary>
        public FSATIR(Dictionary<string, object> d)
        {
            ID = convert._to_int(d["ID"]);
            BASLIK_ID = convert._to_int(d["BASLIK_ID"]);
            AMBAR_ID = convert._to_int(d["AMBAR_ID"]);
            SIPARIS_SATIR_ID = convert._to_int(d["SIPARIS_SATIR_ID"]);
            SIPARIS_BASLIK_ID = convert._to_int(d["SIPARIS_BASLIK_ID"]);
            TURU = convert._to_int(d["TURU"]);
            ITEM_ID = convert._to_int(d["ITEM_ID"]);
            BIRIM_ID = convert._to_int(d["BIRIM_ID"]);
            ADRES_ID = d.ContainsKey("ADRES_ID") ? convert._to_int_(d["ADRES_ID"]) : null;
            LOT_NO = d["LOT_NO"].ToString();
            MIKTAR = convert._to_double(d["MIKTAR"]);
            YUKLENEN_MIKTAR = convert._to_double(d["YUKLENEN_MIKTAR"]);
            CARPAN1 = convert._to_double(d["CARPAN1"]);
            CARPAN2 = convert._to_double(d["CARPAN2"]);
            SERI_LOT = convert._to_bool(d["SERI_LOT"]);
            SATIR_NO = convert._to_int(d["SATIR_NO"]);
        }
    }

    public class waybill_item_dto 
    {
        public int id { get; set; }
        public string product { get; set; }
        public double amount { get; set; }
        public string unit { get; set; }

        public waybill_item_dto()
        {
        }

        /// <summary>
        /// The row needs id and amount, plus non-null product and unit values, since ToString is
        /// called on them.
        /// </summary>
        public waybill_item_dto(Dictionary<string, object> d)
        {
            id = convert._to_int(d["id"]);
            product = d["product"].ToString();
            amount = convert._to_double(d["amount"]);
            unit = d["unit"].ToString();
        }
    }

    /// <summary>
    /// One entry of waybill_dto_set.items. address_id, task_id and task_item_id are nullable, so a
    /// line may have no address or task.
    /// </summary>
    public class waybill_item_dto_set 
    {
        public double amount { get; set; }
        public int stuff_id { get; set; }
        public int unit_id { get; set; }
        public int? address_id { get; set; }
        public string lot_no { get; set; }
        public double factor_1 { get; set; }
        public double factor_2 { get; set; }
        public string exp_date { get; set; }
        public int? task_id { get; set; }
        public int? task_item_id { get; set; }
        public int bundle_id { get; set; }
        public string scanned_code { get; set; }
        public string box_no { get; set; }

        public waybill_item_dto_set()
        {
        }

        /// <summary>
        /// Maps a product line to a creation line: order_id and order_item_id become task_id and
        /// task_item_id, and exp_dt becomes exp_date. bundle_id and box_no keep their defaults, and
        /// scanned_code is set to "".
        /// </summary>
        public waybill_item_dto_set(product_dto_comp x)
        {
            address_id = x.address_id;
            amount = x.amount;
            exp_date = x.exp_dt;
            factor_1 = x.factor_1;
            factor_2 = x.factor_2;
            // lot is used when it has text; when it is null or empty, lot_no is used instead. For
            // example, lot "" with lot_no "L7" gives "L7".
            lot_no = string.IsNullOrEmpty(x.lot)? x.lot_no:x.lot;
            scanned_code = "";
            stuff_id = x.stuff_id;
            task_id = x.order_id;
            task_item_id = x.order_item_id;
            unit_id = x.unit_id;
        }
    }
}
