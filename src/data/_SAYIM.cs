/*
 * Reads and writes counting rows in per-firm SQL tables, whose names are built by placing
 * firma_kod between the LANRERO_ prefix and a fixed suffix. DEPOSAYIMB rows are listed for a user
 * and date range by get and get_v2. process adds scanned amounts to DEPOSAYIMS rows in several
 * steps: it first runs process_validate and then process_validate_allow, marks the SAYIM_RAFLARI
 * row open through _SAYIM_RAF.set, and records lot detail through _SERILOT. SAYIM_RAFLARI state is
 * shared with _SAYIM_RAF: set opens a row (ACIK_MI = 1), sayim_raf_kapat closes it (ACIK_MI = 0),
 * and a closed row makes process_validate_allow refuse further changes. set_counting_item_lot and
 * set_counting_item replace quantities instead of adding to them, and get_amount sums them.
 */
using DORROLOR.business;
using DORROLOR.model;
using DORROLOR.model.dto;
using System;
using System.Collections.Generic;
using System.Linq;


namespace DORROLOR.data
{
    public class _SAYIM
    {
        /// <summary>
        /// Returns DEPOSAYIMB rows with DURUM = 1 that list KULLANICI_ID in SAYIM_PERSONELLERI,
        /// each extended with the owning user's UNVAN and the joined LANRERO_AMBARLAR row's
        /// ADRESLEMELI_TAKIP; DISTINCT drops repeats when the personnel join matches the same row
        /// more than once.
        /// </summary>
        public static List<SAYIM_TASK> get(string firma_kod, int KULLANICI_ID, DateTime dt_from, DateTime dt_to)
        {
            // The upper bound is moved one day forward so that, when dt_to has no time part, rows
            // stamped during the dt_to day itself still satisfy B.TARIH <= bound.
            string str = string.Format(
                @"SELECT DISTINCT B.*, KL.UNVAN AS KULLANICI, AM.ADRESLEMELI_TAKIP, B.KULLANICI_ID AS KULLANICI_ID
            From LANRERO_{0}_DEPOSAYIMB AS B
            INNER JOIN LANRERO_{1}_SAYIM_PERSONELLERI AS SP ON B.ID = SP.SAYIM_ID
            INNER JOIN LANRERO_KULLANICILAR AS KL ON B.KULLANICI_ID = KL.ID
            INNER JOIN LANRERO_AMBARLAR AS AM ON AM.ID = B.DEPO_ID
             WHERE B.DURUM = 1 AND SP.KULLANICI_ID = '{2}' AND B.TARIH >= '{3}' AND B.TARIH <= '{4}'",
                firma_kod, firma_kod, KULLANICI_ID, dt_from.ToString(entity.date_format), dt_to.AddDays(1).ToString(entity.date_format));

            var db_result = db.dbc_sql.query(str);

            // Each row is handed to SAYIM_TASK as a new dictionary whose values have been turned
            // into their string form.
            var records = db_result.Select(x => new SAYIM_TASK(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();

            return records;
        }

        /// <summary>
        /// Runs the same query as get and differs only in building counting_task objects from the
        /// rows.
        /// </summary>
        public static List<counting_task> get_v2(string firma_kod, int KULLANICI_ID, DateTime dt_from, DateTime dt_to)
        {
            string str = string.Format(
                    @"SELECT DISTINCT B.*, KL.UNVAN AS KULLANICI, AM.ADRESLEMELI_TAKIP, B.KULLANICI_ID AS KULLANICI_ID
            From LANRERO_{0}_DEPOSAYIMB AS B
            INNER JOIN LANRERO_{1}_SAYIM_PERSONELLERI AS SP ON B.ID = SP.SAYIM_ID
            INNER JOIN LANRERO_KULLANICILAR AS KL ON B.KULLANICI_ID = KL.ID
            INNER JOIN LANRERO_AMBARLAR AS AM ON AM.ID = B.DEPO_ID
             WHERE B.DURUM = 1 AND SP.KULLANICI_ID = '{2}' AND B.TARIH >= '{3}' AND B.TARIH <= '{4}'",
                    firma_kod, firma_kod, KULLANICI_ID, dt_from.ToString(entity.date_format), dt_to.AddDays(1).ToString(entity.date_format));

            var db_result = db.dbc_sql.query(str);
            var records = db_result.Select(x => new counting_task(x.ToDictionary(a => a.Key, b => b.Value.ToString()))).ToList();

            return records;
        }

        /// <summary>
        /// True when any SERILOT_SAYIMI row with this lot is linked to a DEPOSAYIMS row of task_id
        /// and unit_id; the WHERE filter on S columns drops unmatched rows, so the outer join
        /// behaves like an inner one. Single quotes in lot are doubled so the value stays inside
        /// its SQL string literal.
        /// </summary>
        public static bool lot_exist(string firma_kod, int task_id, int unit_id, string lot)
        {
            string str = string.Format(
                        @"SELECT * FROM LANRERO_{0}_SERILOT_SAYIMI AS SL
                        LEFT OUTER JOIN LANRERO_{1}_DEPOSAYIMS AS S ON SL.SAYIM_SATIR_ID = S.ID
                        WHERE S.BASLIK_ID = {2} AND S.BIRIM_ID = {3} AND LOT_NO = '{4}'",
                        firma_kod, firma_kod, task_id, unit_id, lot?.Replace("'", "''"));
            var db_result = db.dbc_sql.query(str);

            return db_result.Any();
        }

        /// <summary>
        /// Checks run in a fixed order (amount, DEPOSAYIMB row, barcode, product, lot), and the
        /// first failure sets str and returns false. Math.Abs(x) &lt;= 0 holds only for zero, so
        /// negative amounts pass, for example -2 is accepted while 0 is rejected.
        /// </summary>
        public static bool process_validate(string firma_kod, double SAYILAN_M, string LOT_NO, SAYIM_B sayim_b, BARKOD_KAYIT barkod, out string str)
        {
            str = "";

            if (Math.Abs(SAYILAN_M) <= 0)
            {
                str = "Invalid amount";
                str = "Geçersiz miktar";
                return false;
            }
            if (sayim_b == null)
            {
                str = "Wrong info";
                str = "Yanlış bilgi";
                return false;
            }
            if (barkod == null)
            {
                str = "Invalid barcode";
                str = "Geçersiz barkod";
                return false;
            }

            MALZEME _MALZEME = data._MALZEME.get_(firma_kod, barkod.ITEM_ID);
            if (_MALZEME == null)
            {
                str = "Invalid product";
                str = "Geçersiz malzeme";
                return false;
            }

            // Only products with SERI_LOT set need a lot; for other products LOT_NO may be empty.
            if (_MALZEME.SERI_LOT && string.IsNullOrEmpty(LOT_NO))
            {
                str = "Enter party number";
                str = "Lot numarasını giriniz";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refuses only when a SAYIM_RAFLARI row exists for this BASLIK_ID and ADRES_ID and its
        /// ACIK_MI is false. A missing row, or a null ADRES_ID (for which _SAYIM_RAF.get_ returns
        /// null without querying), is allowed.
        /// </summary>
        public static bool process_validate_allow(string firma_kod, int BASLIK_ID, int? ADRES_ID, out string str)
        {
            var _SAYIM_RAF = data._SAYIM_RAF.get_(firma_kod, BASLIK_ID, ADRES_ID);
            if (_SAYIM_RAF != null && !_SAYIM_RAF.ACIK_MI)
            {
                str = "You can't change counting for this product in this shelf!";
                str = "Bu rafta bu ürünün sayımını değiştiremezsiniz!";
                return false;
            }
            str = "";
            return true;
        }

        /// <summary>
        /// On any validation failure it returns null with success false and str holding the
        /// message; on success it returns the updated DEPOSAYIMS row with MIKTAR filled in.
        /// </summary>
        public static SAYIM_S process(string firma_kod, int KULLANICI_ID, SAYIM_CLIENT _SAYIM_CLIENT, out bool success, out string str)
        {
            SAYIM_B sayim_b = SAYIM_B_GET_(firma_kod, _SAYIM_CLIENT.BASLIK_ID);
            BARKOD_KAYIT barkod = _BARCODE.get_(firma_kod, _SAYIM_CLIENT.kodu);

            // The barcode is checked here, before process_validate, so an unknown code gets its
            // own message.
            if (barkod == null)
            {
                success = false;
                str = "Barkod not found!";
                return null;
            }
            string LOT_NO = _SAYIM_CLIENT.LOT_NO;
            string SKT = _SAYIM_CLIENT.SKT;

            success = process_validate(firma_kod, _SAYIM_CLIENT.SAYILAN_M, LOT_NO, sayim_b, barkod, out str);
            if (success == false)
            {
                return null;
            }
            success = process_validate_allow(firma_kod, _SAYIM_CLIENT.BASLIK_ID, _SAYIM_CLIENT.ADRES_ID, out str);
            if (success == false)
            {
                return null;
            }

            // process_validate has already returned false for a missing product with this ITEM_ID,
            // so _MALZEME is non-null below as long as the same lookup gives the same result.
            MALZEME _MALZEME = data._MALZEME.get_(firma_kod, barkod.ITEM_ID);

            // The GUID is written to the GUI column only when the batch below inserts a new row.
            string guid = Guid.NewGuid().ToString();

            //Sayım önce girilmemiş ise yeni kayıt al.
            var db_result = db.dbc_sql.query(
                    string.Format(
            @"IF NOT EXISTS (SELECT * From LANRERO_{0}_DEPOSAYIMS WHERE BASLIK_ID = {1} AND BIRIM_ID = {2} AND KULLANICI_ID = {3} AND ISNULL(ADRES_ID, 0) = ISNULL({4}, 0))
                        BEGIN
                            INSERT INTO LANRERO_{5}_DEPOSAYIMS (BASLIK_ID, BIRIM_ID, SAYILAN_M, KULLANICI_ID, ADRES_ID, GUI, SIL) 
                                VALUES
                            ('{6}', '{7}', {8}, '{9}', {10}, '{11}', 0);
                            SELECT SCOPE_IDENTITY();
                        END 
                    ELSE
                        BEGIN
                            UPDATE LANRERO_{12}_DEPOSAYIMS SET SAYILAN_M = SAYILAN_M + {13}
                            WHERE BASLIK_ID = {14} AND BIRIM_ID = {15} AND KULLANICI_ID = {16} AND ISNULL(ADRES_ID, 0) = ISNULL({17}, 0);
                            SELECT ID From LANRERO_{18}_DEPOSAYIMS WHERE BASLIK_ID = {19} AND BIRIM_ID = {20} AND KULLANICI_ID = {21} AND ISNULL(ADRES_ID, 0) = ISNULL({22}, 0);
                        END",
                    firma_kod, _SAYIM_CLIENT.BASLIK_ID, barkod.BIRIM_ID, KULLANICI_ID, convert._to_string(_SAYIM_CLIENT.ADRES_ID),
                    firma_kod, _SAYIM_CLIENT.BASLIK_ID, barkod.BIRIM_ID, convert._to_string(_SAYIM_CLIENT.SAYILAN_M), KULLANICI_ID, convert._to_string(_SAYIM_CLIENT.ADRES_ID), guid,
                    firma_kod, convert._to_string(_SAYIM_CLIENT.SAYILAN_M), _SAYIM_CLIENT.BASLIK_ID, barkod.BIRIM_ID, KULLANICI_ID, convert._to_string(_SAYIM_CLIENT.ADRES_ID),
                    firma_kod, _SAYIM_CLIENT.BASLIK_ID, barkod.BIRIM_ID, KULLANICI_ID, convert._to_string(_SAYIM_CLIENT.ADRES_ID)

                    ));
            // Both branches of the batch end in a SELECT that yields the row ID: SCOPE_IDENTITY
            // for a new row, or the existing row's ID after SAYILAN_M has been increased. Rows
            // match on BASLIK_ID, BIRIM_ID, KULLANICI_ID and address, with ISNULL(...,0) making a
            // null address equal to a null or 0 one. Repeated scans therefore accumulate, for
            // example scans of 3 and then 2 leave SAYILAN_M at 5.
            if (db_result.Count() == 0)
            {
                Console.WriteLine("Hain?!");
                return null;
            }

            // The ID is the first column of the first returned row.
            int SAYIM_ID = convert._to_int(db_result.First().Values.First());

            // Only counts with an address mark the SAYIM_RAFLARI row open, with this user as
            // PERSONEL_ID.
            if (_SAYIM_CLIENT.ADRES_ID.HasValue)
            {
                data._SAYIM_RAF.set(firma_kod, _SAYIM_CLIENT.BASLIK_ID, _SAYIM_CLIENT.ADRES_ID.Value, KULLANICI_ID);
            }

            // The row is reloaded by ID so that SAYILAN_M holds the accumulated total.
            SAYIM_S _SAYIM_S_new = SAYIM_S_GET(firma_kod, SAYIM_ID);

            // process_validate already demands a lot when SERI_LOT is set, so the else branch
            // serves products without lot tracking. Their MIKTAR is the row's total, while
            // lot-tracked items report the quantity read back for this lot after the save.
            if (_MALZEME.SERI_LOT && !string.IsNullOrEmpty(LOT_NO))
            {
                //Seri lot ambar fişi kaydı yapar.
                _SERILOT.save(firma_kod, SAYIM_ID, null, barkod.ITEM_ID, barkod.BIRIM_ID, _SAYIM_CLIENT.SAYILAN_M, LOT_NO, sayim_b.DEPO_ID, KULLANICI_ID, true, null, out int _, 0, "", 3, SKT, _SAYIM_CLIENT.OKUNMA_TARIHI);

                _SAYIM_S_new.MIKTAR = _SERILOT.get_sayim_(firma_kod, LOT_NO, SAYIM_ID).MIKTAR;
            }
            else
            {
                _SAYIM_S_new.MIKTAR = _SAYIM_S_new.SAYILAN_M;
            }
            str = "Done!";
            str = "Bitti!";
            success = true;

            return _SAYIM_S_new;
        }

        /// <summary>
        /// Closes a SAYIM_RAFLARI row by upserting ACIK_MI = 0 with the caller as PERSONEL_ID. A
        /// missing BASLIK_ID or ADRES_ID key makes the dictionary indexer throw, which is caught
        /// and reported as false. The values are sent as SQL parameters, and only firma_kod is
        /// concatenated into the text.
        /// </summary>
        public static bool sayim_raf_kapat(string firma_kod, int KULLANICI_ID, Dictionary<string, string> parameters)
        {
            string SAYIM_ID = "", BOLUM_ID = "";
            try
            {
                SAYIM_ID = parameters["BASLIK_ID"];
                BOLUM_ID = parameters["ADRES_ID"];
            }
            catch (System.Exception)
            {
                return false;
            }

            db.dbc_sql.@set(
                "IF NOT EXISTS (SELECT * FROM LANRERO_" + firma_kod + @"_SAYIM_RAFLARI WHERE SAYIM_ID = @SAYIM_ID AND BOLUM_ID = @BOLUM_ID)
                    BEGIN
                        INSERT INTO LANRERO_" + firma_kod + @"_SAYIM_RAFLARI (PERSONEL_ID, SAYIM_ID, BOLUM_ID, ACIK_MI) 
                            VALUES 
                        (@PERSONEL_ID, @SAYIM_ID, @BOLUM_ID, '0')
                    END 
                ELSE
                    BEGIN
                        UPDATE LANRERO_" + firma_kod + @"_SAYIM_RAFLARI SET ACIK_MI = 0, PERSONEL_ID = @PERSONEL_ID WHERE SAYIM_ID = @SAYIM_ID AND BOLUM_ID = @BOLUM_ID
                    END"
                , new parameter[] {
                        new parameter() { value = KULLANICI_ID, name = "@PERSONEL_ID" }
                        , new parameter() { value = SAYIM_ID, name = "@SAYIM_ID" }
                        , new parameter() { value = BOLUM_ID, name = "@BOLUM_ID" }
                });
            return true;
        }

        /// <summary>
        /// Loads the DEPOSAYIMB row with this ID, or returns null when none exists.
        /// </summary>
        public static SAYIM_B SAYIM_B_GET_(string firma_kod, int BASLIK_ID)
        {
            var db_res = db.dbc_sql.query(string.Format(
            @"select *
            From LANRERO_{0}_DEPOSAYIMB WHERE ID = {1}", firma_kod, BASLIK_ID)).FirstOrDefault();
            if (db_res == null)
            {
                return null;
            }

            SAYIM_B _SAYIM_B = new SAYIM_B(db_res);
            return _SAYIM_B;

        }

        /// <summary>
        /// Returns the newest matching DEPOSAYIMS row, since ORDER BY ID DESC puts it first for
        /// FirstOrDefault.
        /// </summary>
        public static SAYIM_S SAYIM_S_GET(string firma_kod, int BASLIK_ID, int BIRIM_ID, int? ADRES_ID, int KULLANICI_ID)
        {
            string q = string.Format("ADRES_ID = {0}", ADRES_ID);
            // A null ADRES_ID would format as an empty value and leave "ADRES_ID = " incomplete,
            // so IS NULL is used instead. Unlike process, this overload does not treat 0 as equal
            // to null.
            if (!ADRES_ID.HasValue)
            {
                q = "ADRES_ID IS NULL";
            }
            var db_res = db.dbc_sql.query(string.Format(
@"SELECT * From LANRERO_{0}_DEPOSAYIMS WHERE BASLIK_ID = {1} AND BIRIM_ID = {2} AND {3} AND KULLANICI_ID = {4}  ORDER BY ID DESC", firma_kod, BASLIK_ID, BIRIM_ID, q, KULLANICI_ID)).FirstOrDefault();
            if (db_res == null)
            {
                return null;
            }

            SAYIM_S _SAYIM_S = new SAYIM_S(db_res);
            return _SAYIM_S;


        }

        /// <summary>
        /// Returns the newest DEPOSAYIMS row for this BASLIK_ID and BIRIM_ID across every user and
        /// address.
        /// </summary>
        public static SAYIM_S SAYIM_S_GET(string firma_kod, int BASLIK_ID, int BIRIM_ID)
        {
            var db_res = db.dbc_sql.query(string.Format(
@"SELECT * From LANRERO_{0}_DEPOSAYIMS WHERE BASLIK_ID = {1} AND BIRIM_ID = {2} ORDER BY ID DESC", firma_kod, BASLIK_ID, BIRIM_ID)).FirstOrDefault();
            if (db_res == null)
            {
                return null;
            }

            SAYIM_S _SAYIM_S = new SAYIM_S(db_res);
            return _SAYIM_S;
        }

        /// <summary>
        /// Loads a single DEPOSAYIMS row by its ID, or returns null.
        /// </summary>
        public static SAYIM_S SAYIM_S_GET(string firma_kod, int ID)
        {
            var db_res = db.dbc_sql.query(string.Format(
            @"SELECT * From LANRERO_{0}_DEPOSAYIMS WHERE ID = {1}", firma_kod, ID)).FirstOrDefault();
            if (db_res == null)
            {
                return null;
            }

            SAYIM_S _SAYIM_S = new SAYIM_S(db_res);
            return _SAYIM_S;
        }


        /// <summary>
        /// True when the item's UST_GRUP matches a SAYILACAK_GRUPLAR row of this counting; any
        /// exception is printed and reported as false.
        /// </summary>
        public static bool is_item_in_counting_task(string firma_kod, int COUNTING_ID, int ITEM_ID)
        {
            try
            {
                var db_res = db.dbc_sql.query(string.Format(
                    @"SELECT COUNT(SG.ID) 
                                        FROM LANRERO_{0}_SAYILACAK_GRUPLAR AS SG 
                                        LEFT OUTER JOIN LANRERO_{1}_MALZEME AS TM ON TM.UST_GRUP = SG.UST_GRUP_ID
                                        WHERE SG.SAYIM_ID = {2} AND TM.ID = {3}", firma_kod, firma_kod, COUNTING_ID, ITEM_ID));

                // COUNT returns one row even when nothing matches, so this guard only covers an
                // empty result set.
                if (!db_res.Any())
                {
                    return false;
                }

                return convert._to_int(db_res.First().Values.First()) > 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Sets the quantity of one lot on the DEPOSAYIMS row for BASLIK_ID and BIRIM_ID, creating
        /// that row when none exists, and then recomputes the row's SAYILAN_M as the sum of all its
        /// lots. For example, with lots A = 4 and B = 6 the total is 10, and setting A to 1 makes
        /// it 7.
        /// </summary>
        public static bool set_counting_item_lot(string firma_kod, int KULLANICI_ID, int BASLIK_ID, int BIRIM_ID, string LOTNO, string MIKTAR, double BOY)
        {
            try
            {
                var db_check = db.dbc_sql.query(string.Format(
                                            @$"SELECT ID FROM LANRERO_{firma_kod}_DEPOSAYIMS
                                            WHERE BASLIK_ID = {BASLIK_ID} AND BIRIM_ID = {BIRIM_ID}"));

                int id;
                // An id of 0 marks that no DEPOSAYIMS row was found.
                if (!db_check.Any())
                {
                    id = 0;
                }
                else
                {
                    id = convert._to_int(db_check.First().Values.First());
                }


                if (id == 0)
                {
                    db.dbc_sql.@set("INSERT INTO LANRERO_" + firma_kod + @"_DEPOSAYIMS
                                    (BASLIK_ID, BIRIM_ID, SAYILAN_M, KULLANICI_ID) VALUES (@BASLIK_ID, @BIRIM_ID, @SAYILAN_M, @KULLANICI_ID); "

                       , new parameter[] {
                            new parameter() { value = BASLIK_ID, name = "@BASLIK_ID" }
                            , new parameter() { value = BIRIM_ID, name = "@BIRIM_ID" }
                            , new parameter() { value = MIKTAR, name = "@SAYILAN_M" }
                            , new parameter() { value = KULLANICI_ID, name = "@KULLANICI_ID" }
                       });

                    // The INSERT returns no ID, so the newest row for BASLIK_ID and BIRIM_ID is
                    // read back to get the one just created.
                    var db_res = db.dbc_sql.query(string.Format(
                                            @$"SELECT TOP 1 ID FROM LANRERO_{firma_kod}_DEPOSAYIMS
                                            WHERE BASLIK_ID = {BASLIK_ID} AND BIRIM_ID = {BIRIM_ID} ORDER BY ID DESC"));
                    id = convert._to_int(db_res.First().Values.First());
                }

                    // Deleting the lot's rows before inserting makes this call replace the lot
                    // quantity instead of adding to it.
                    db.dbc_sql.@set("DELETE FROM LANRERO_" + firma_kod + @"_SERILOT_SAYIMI WHERE
                        SAYIM_SATIR_ID = @SAYIM_SATIR_ID AND LOTNO = @LOTNO"
                    , new parameter[] {
                        new parameter() { value = id, name = "@SAYIM_SATIR_ID" }
                        , new parameter() { value = LOTNO, name = "@LOTNO" }

                    });



                    string str = "INSERT INTO LANRERO_" + firma_kod + @"_SERILOT_SAYIMI
                (SAYIM_SATIR_ID, MIKTAR, LOTNO, BOY) VALUES (@SAYIM_SATIR_ID, @MIKTAR, @LOTNO, @BOY)";


                    db.dbc_sql.@set(str
                        , new parameter[] {
                        new parameter() { value = id, name = "@SAYIM_SATIR_ID" }
                        , new parameter() { value = MIKTAR, name = "@MIKTAR" }
                        , new parameter() { value = LOTNO, name = "@LOTNO" },
                        new parameter() {value = BOY, name = "@BOY" }
                        });
                    



                // ISNULL turns the SUM of a row with no lots into 0. query is used here to run an
                // UPDATE.
                db.dbc_sql.query(string.Format(
                        @"UPDATE FS SET SAYILAN_M = ISNULL(
                    (SELECT SUM(MIKTAR) FROM LANRERO_{0}_SERILOT_SAYIMI WHERE SAYIM_SATIR_ID = FS.ID)
                    , 0) FROM LANRERO_{1}_DEPOSAYIMS AS FS WHERE FS.ID = {2}", firma_kod, firma_kod, id));

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }

        }

        /// <summary>
        /// Replaces every DEPOSAYIMS row for BASLIK_ID and BIRIM_ID, across all users and
        /// addresses, with a single row holding MIKTAR under KULLANICI_ID. Calls with 5 and then 3
        /// leave 3.
        /// </summary>
        public static void set_counting_item(string firma_kod, int KULLANICI_ID, int BASLIK_ID, int BIRIM_ID, double MIKTAR)
        {


            db.dbc_sql.@set("DELETE FROM LANRERO_" + firma_kod + @"_DEPOSAYIMS WHERE
                BASLIK_ID = @BASLIK_ID AND BIRIM_ID = @BIRIM_ID"

                , new parameter[] {
                        new parameter() { value = BASLIK_ID, name = "@BASLIK_ID" }
                        , new parameter() { value = BIRIM_ID, name = "@BIRIM_ID" }

                });





            db.dbc_sql.@set("INSERT INTO LANRERO_" + firma_kod + @"_DEPOSAYIMS (BASLIK_ID,
                BIRIM_ID, SAYILAN_M, KULLANICI_ID) VALUES(@BASLIK_ID, @BIRIM_ID, @SAYILAN_M, @KULLANICI_ID)"

                , new parameter[] {
                        new parameter() { value = BASLIK_ID, name = "@BASLIK_ID" }
                        , new parameter() { value = BIRIM_ID, name = "@BIRIM_ID" }
                        , new parameter() { value = MIKTAR, name = "@SAYILAN_M" }
                        , new parameter() { value = KULLANICI_ID, name = "@KULLANICI_ID" }
                });



        }

        /// <summary>
        /// Sums SAYILAN_M over every DEPOSAYIMS row for BASLIK_ID and BIRIM_ID, whatever the user.
        /// KULLANICI_ID does not narrow the result.
        /// </summary>
        public static double get_amount(string firma_kod, int KULLANICI_ID, int BASLIK_ID, int BIRIM_ID)
        {

            string str = string.Format(
                @$"SELECT SUM(SAYILAN_M) FROM LANRERO_{firma_kod}_DEPOSAYIMS WHERE BASLIK_ID = {BASLIK_ID} AND BIRIM_ID = {BIRIM_ID}");
            var db_res = db.dbc_sql.query(str);
            // Returns 0 when the query gives no rows.
            if (!db_res.Any())
            {
                return 0;
            }

            return convert._to_double(db_res.First().Values.First());

        }
    }
}
