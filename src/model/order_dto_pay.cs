/*
 * Carries a pay request and the state built around it. order_dto_pay holds the address, customer,
 * delivery date, payment method, card data and item list. order_dto_pay_response bundles the firm,
 * request, user and amount with either the whole order or just a customer id.
 */
using DORROLOR.model.dto;
using DORROLOR.business;
using DORROLOR.data;
using System;
using System.Collections.Generic;

namespace DORROLOR.model
{
    public class order_dto_pay
    {
        public int address_id { get; set; }
        public int customer_id { get; set; }
        public DateTime delivery_date { get; set; }
        public int payment_method { get; set; }
        public dto.payment_info_card payment_info_card { get; set; }
        public List<order_item_dto_set> order_items { get; set; }
    }
    public class order_dto_pay_response
    {
        public order_dto_pay_response() { }
        public order_dto_pay_response(FIRMA _FIRMA, request_basic req_basic, KULLANICI user, order_dto_pay order, double amount)
        {
            this._FIRMA = _FIRMA;
            this.req_basic = req_basic;
            this.user = user;
            this.order = order;
            this.amount = amount;
        }
        /// <summary>
        /// Used when there is no order object: order stays null and customer_id is stored instead.
        /// Neither constructor sets verified or response, so they start as false and null.
        /// </summary>
        public order_dto_pay_response(FIRMA _FIRMA, request_basic req_basic, KULLANICI user,double amount,int customer_id) {
            this._FIRMA = _FIRMA;
            this.req_basic = req_basic;
            this.user = user;
            this.amount = amount;
            this.customer_id = customer_id;
        }

        public FIRMA _FIRMA { get; set; }
        public request_basic req_basic { get; set; }
        public KULLANICI user { get; set; }
        public int customer_id { get; set; }
        public double amount { get; set; }
        public bool verified { get; set; }
        public order_dto_pay order { get; set; }
        public pay_garanti.model_3d_response response { get; set; }
    }
}
