/*
 * Holds static settings and lookups shared across the process: a culture, text formats for date
 * and time, dictionaries reachable by every caller, and the numeric codes for payment, user and
 * row types.
 */
using System.Collections.Generic;
using System.Globalization;

namespace DORROLOR.model
{
    public class entity
    {
        public static string directory_current = "";
        /// <summary>
        /// Spain Spanish culture created with user overrides turned off, so locally changed system
        /// settings do not alter its formats.
        /// </summary>
        public static CultureInfo culture = new CultureInfo("es-ES", false);
        public static string dt_format = "yyyy-MM-dd HH:mm:ss";
        public static string date_format = "yyyy-MM-dd";
        public static string time_format = "HH:mm:ss";
        public static Dictionary<int, string> user_reset_password_codes = new Dictionary<int, string>();

        public static Dictionary<string, order_dto_pay_response> pay_3d_results = new Dictionary<string, order_dto_pay_response>();
        public static Dictionary<string, Dictionary<string, string>> languages;

        public enum enum_payments_type
        {
            credit_card = 1,
            bank_transfer = 2,
            cash = 3,
            cheque = 4
        }
        public enum enum_users_type
        {
            terminal = 1,
            app = 2
        }
        public enum enum_row_parent_type
        {
            order_purchase = 3,
            order_sale = 7,
            production = 2,
            consumption = 6,
            transfer_warehouses = 5152,
            return_sale = 24,
            return_buy = 25,
            entry = 30,
            exit = 31,
        }
        /// <summary>
        /// Shares the same numbers with enum_row_parent_type for their common members. Where the
        /// parent enum has one transfer_warehouses value, this enum has separate send and receive
        /// values.
        /// </summary>
        public enum enum_rows_type
        {
            order_purchase = 3,
            order_sale = 7,
            production = 2,
            consumption = 6,
            transfer_depo_send = 51,
            transfer_depo_receive = 52,
            return_sale = 24,
            return_buy = 25,
            entry = 30,
            exit = 31
        }
    }
}
