/*
 * Computes a weight figure for steel stock from its shape, its process and its dimensions, through
 * one shared instance. formulGetir chooses one of the private formulas by the shape string and the
 * process string, and every result grows linearly with the length argument. The config value
 * "is_yukselen" decides whether the chains keyed on shape and process pairs apply or the chain
 * keyed on shape alone. Each formula has a Boy counterpart that solves the same expression for
 * length when given a weight.
 */
using System;
using DORROLOR.business;

namespace DORROLOR.data
{
    public class clsFormulHesaplama
    {
        /// <summary>
        /// Lock object that guards the lazy creation of __ornek.
        /// </summary>
        static object __kilit = new Object();

        static clsFormulHesaplama __ornek;

        /// <summary>
        /// Every read takes the lock, so two threads that ask at the same time still get the same
        /// single instance.
        /// </summary>
        public static clsFormulHesaplama Instance
        {
            get
            {
                lock (__kilit)
                {
                    if (__ornek == null)
                        __ornek = new clsFormulHesaplama();
                    return __ornek;
                }
            }

        }

        //Yuvarlak Çelik Haddelerde; (2. Fonksiyon) 
        private double formul1(double cap, double boy)
        {

            // Multiplies the squared diameter by .00616 and by length over 1000. For example, cap
            // 20 and boy 1000 give 400 * .00616 = 2.464.
            return Math.Pow(cap, 2) * .00616 * boy / 1000;
        }

        //Kilogram Girilen İsterse Kaç Metre Yazıyor?
        private double formul1Boy(double cap, double kilo)
        {
            // Inverse of formul1: cap 20 and kilo 2.464 give 2464 / 2.464 = 1000.
            return kilo * 1000 / (Math.Pow(cap, 2) * .00616);
        }


        //Yuvarlak Dövme Çubuklarda
        private double formul2(double cap, double boy)
        {

            // Adds 5 to the diameter before squaring. So cap 20 and boy 1000 give 625 * .00616 =
            // 3.85, against 2.464 in formul1.
            return Math.Pow(cap + 5, 2) * .00616 * boy / 1000;
        }

        //Yuvarlak Döveme Kilo Girilen isterse Kaç Metre Yazıyor?
        private double formul2Boy(double cap, double kilo)
        {
            return kilo * 1000 / (Math.Pow(cap + 5, 2) * .00616);
        }

        //Sıcak Haddelenmiş Lama, Kare ve Rulolar
        private double formul3(double kalinlik, double en, double boy)
        {

            // Multiplies the rectangular section by .008. For example, kalinlik 10, en 50 and boy
            // 2000 give 500 * .008 * 2 = 8.
            return kalinlik * en * .008 * boy / 1000;
        }

        //Sıcak Haddelenmiş Lama, Kare ve Rulolar - Kilo Girilen İsterse Kaç Metre Yazıyor?
        private double formul3Boy(double kalinlik, double en, double kilo)
        {
            return kilo * 1000 / (kalinlik * en * .008);

        }
        //Dövme ve Speciale Lama

        private double formul4(double kalinlik, double en, double boy)
        {
            // Widens both sides, by 3 and by 5, before applying .008. So kalinlik 10, en 50 and
            // boy 2000 give 13 * 55 * .008 * 2 = 11.44.
            return (kalinlik + 3) * (en + 5) * .008 * boy / 1000;
        }

        //Dövme ve Speciale Lama - Kilo Girilen İsterse Kaç Metre Yazıyor?
        private double formul4Boy(double kalinlik, double en, double kilo)
        {
            return kilo * 1000 / ((kalinlik + 3) * (en + 5) * .008);
        }

        //Sıcak Sac Levha

        private double formul5(double kalinlik, double en, double boy)
        {

            // Only the width gets the extra 20. For example, kalinlik 2, en 1000 and boy 2000 give
            // 2 * 1020 * .008 * 2 = 32.64.
            return kalinlik * (en + 20) * .008 * boy / 1000;
        }


        //Sıcak Sac Levha - Kilo Girilen İsterse Kaç Metre Yazıyor?
        private double formul5Boy(double kalinlik, double en, double kilo)
        {

            return kilo * 1000 / (kalinlik * (en + 20) * .008);
        }

        //Sıcak Haddelenmiş Altıköşe Çelikler
        private double formul6(double cap, double boy)
        {

            // Same form as formul1 but with .00685 instead of .00616, so cap 20 and boy 1000 give
            // 2.74.
            return Math.Pow(cap, 2) * .00685 * boy / 1000;
        }


        //Sıcak Haddelenmiş Altıköşe Çelikler - Kilo Girilen İsterse Kaç Metre Yazıyor?
        private double formul6Boy(double cap, double kilo)
        {

            return kilo * 1000 / (Math.Pow(cap, 2) * .00685);
        }


        //Soğuk Çekme Çelik Borular
        private double formul7(double cap, double et, double boy)
        {

            // Multiplies (cap - et) by et / 40. For example, cap 30, et 4 and boy 1000 give 26 *
            // 0.1 = 2.6.
            return (cap - et) * (et / 40) * boy / 1000;
        }

        private double formul7Boy(double cap, double et, double kilo)
        {
            // When cap equals et the divisor would be zero, so the method returns 0 instead of an
            // infinite value.
            if (cap - et != 0)
                return kilo * 1000 / ((cap - et) * (et / 40));
            else return 0;
        }

        //Soğuk Haddelenmiş Lama, Kare ve Rulolar

        private double formul8(double kalinlik, double en, double boy)
        {
            // Same form as formul3 but with .00785, so kalinlik 10, en 50 and boy 2000 give 7.85
            // instead of 8.
            return kalinlik * en * .00785 * boy / 1000;
        }

        //Soğuk Haddelenmiş Lama, Kare ve Rulolar - Kilo Girilen İsterse Kaç metre Yazıyor?
        private double formul8Boy(double kalinlik, double en, double kilo)
        {

            return kilo * 1000 / (kalinlik * en * .00785);
        }

        //Sıcak Haddelenmiş Köşebent
        private double formul9(double kalinlik, double en, double boy)
        {
            // The section is kalinlik times (2 * en - kalinlik). For example, kalinlik 5, en 40
            // and boy 1000 give 5 * .008 * 75 = 3.
            return kalinlik * .008 * boy / 1000 * ((2 * en) - kalinlik);
        }

        //Sıcak Haddelemiş Köşebent - Kilo Girilen İsterse Kaç Metre Yazıyor?
        private double formul9Boy(double kalinlik, double en, double kilo)
        {
            return kilo * 1000 / (kalinlik * .008 * (2 * en - kalinlik));
        }

        //Soğuk Çekme Tel
        private double formul10(double cap, double boy)
        {
            // Same expression as formul1, kept as a separate entry that the TEL branches reach.
            return Math.Pow(cap, 2) * .00616 * boy / 1000;
        }


        //Soğuk Çekme Tel - Kilo Girilen İsterse Kaç Metre Yazıyor?
        private double formul10Boy(double cap, double kilo)
        {
            return kilo / (Math.Pow(cap, 2) * .00616);
        }

        /// <summary>
        /// Returns 0 when no branch matches. No formula uses kilo.
        /// </summary>
        public double formulGetir(string skl, string yzy, double cap_kalinlik, double en_et, double _boy, double kilo)
        {
            // y stays 0 when no branch matches, and the caller receives that 0 as the result.
            double y = 0;

            // The switch is looked up through _io._config_value on every call, and looked up again
            // further down. When the switch is off, only skl is checked: KARE passes cap_kalinlik
            // as both sides and ignores en_et, and OTOMAT goes to formul6 rather than formul1.
            if (_io._config_value("is_yukselen") == "true")
            {
                // Each chain depends on order: the first matching pair wins, so a pair listed in
                // two branches gets the formula of the earlier branch.
                if (skl == "YUVARLAK" && yzy == "HADDE" || skl == "YUVARLAK" && yzy == "K.SOYMA" || skl == "YUVARLAK" && yzy == "TORNALI" || skl == "YUVARLAK" && yzy == "SOĞUK" || skl == "YUVARLAK" && yzy == "Y.DOĞ." || skl == "MİL" && yzy == "SOĞUK" || skl == "OTOMAT" && yzy == "HADDE" || skl == "OTOMAT" && yzy == "SOĞUK")
                    y = formul1(cap_kalinlik, _boy);
                else if (skl == "YUVARLAK" && yzy == "DÖVME")
                    y = formul2(cap_kalinlik, _boy);
                else if (skl == "TEL" && yzy == "SOĞUK")
                    y = formul10(cap_kalinlik, _boy);
                else if (skl == "LAMA" && yzy == "HADDE" || skl == "KARE" && yzy == "HADDE" || skl == "RULO" && yzy == "HADDE")
                    y = formul3(cap_kalinlik, en_et, _boy);
                else if (skl == "LAMA" && yzy == "SOĞUK" || skl == "RULO" && yzy == "SOĞUK" || skl == "KARE" && yzy == "SOĞUK")
                    y = formul8(cap_kalinlik, en_et, _boy);
                else if (skl == "LAMA" && yzy == "DÖVME" || skl == "LAMA" && yzy == "FREZE" || skl == "LAMA" && yzy == "PLANYA" || skl == "KARE" && yzy == "DÖVME" || skl == "KARE" && yzy == "FREZE" || skl == "KARE" && yzy == "SOĞUK" || skl == "KARE" && yzy == "PLANYA")
                    y = formul4(cap_kalinlik, en_et, _boy);
                else if (skl == "SAC" && yzy == "HADDE" || skl == "SAC" && yzy == "SOĞUK")
                    y = formul5(cap_kalinlik, en_et, _boy);
                else if (skl == "ALTIKÖŞE" && yzy == "HADDE" || skl == "ALTIKÖŞE" && yzy == "SOĞUK")
                    y = formul6(cap_kalinlik, _boy);
                else if (skl == "BORU" && yzy == "Ç.ÇEKME" || skl == "BORU" && yzy == "DÖVME" || skl == "BORU" && yzy == "ŞAFT")
                    y = formul7(cap_kalinlik, en_et, _boy);
                else if (skl == "KÖŞEBENT" && yzy == "SICAK")
                    y = formul9(cap_kalinlik, en_et, _boy);
            }
            else if (skl == "YUVARLAK")
                y = formul1(cap_kalinlik, _boy);
            else if (skl == "TEL")
                y = formul10(cap_kalinlik, _boy);
            else if (skl == "LAMA" || skl == "RULO")
                y = formul3(cap_kalinlik, en_et, _boy);
            else if (skl == "KARE")
                y = formul3(cap_kalinlik, cap_kalinlik, _boy);
            else if (skl == "SAC")
                y = formul5(cap_kalinlik, en_et, _boy);
            else if (skl == "ALTIKÖŞE" || skl == "OTOMAT")
                y = formul6(cap_kalinlik, _boy);
            else if (skl == "BORU")
                y = formul7(cap_kalinlik, en_et, _boy);
            else if (skl == "KÖŞEBENT")
                y = formul9(cap_kalinlik, en_et, _boy);

            // The shape-only result stands without the "is_yukselen" switch.
            if (_io._config_value("is_yukselen") != "true")
                return y;

            // This second chain runs after the "is_yukselen" block. On a match it overwrites y;
            // TEL, KÖŞEBENT and unmatched pairs keep the earlier result.
            if (skl == "YUVARLAK" && yzy == "HADDE" || skl == "YUVARLAK" && yzy == "K.SOYMA" || skl == "YUVARLAK" && yzy == "TORNALI" || skl == "YUVARLAK" && yzy == "SOĞUK" || skl == "YUVARLAK" && yzy == "Y.DOĞ." || skl == "MİL" && yzy == "SOĞUK" || skl == "OTOMAT" && yzy == "HADDE" || skl == "OTOMAT" && yzy == "SOĞUK")
                y = formul1(cap_kalinlik, _boy);
            else if (skl == "YUVARLAK" && yzy == "DÖVME")
                y = formul2(cap_kalinlik, _boy);
            else if (skl == "LAMA" && yzy == "HADDE" || skl == "KARE" && yzy == "HADDE" || skl == "RULO" && yzy == "HADDE")
                y = formul3(cap_kalinlik, en_et, _boy);
            else if (skl == "LAMA" && yzy == "SOĞUK" || skl == "RULO" && yzy == "SOĞUK" || skl == "KARE" && yzy == "SOĞUK")
                y = formul8(cap_kalinlik, en_et, _boy);
            else if (skl == "LAMA" && yzy == "DÖVME" || skl == "LAMA" && yzy == "FREZE" || skl == "LAMA" && yzy == "PLANYA" || skl == "KARE" && yzy == "DÖVME" || skl == "KARE" && yzy == "FREZE" || skl == "KARE" && yzy == "PLANYA")
                y = formul4(cap_kalinlik, en_et, _boy);
            else if (skl == "SAC" && yzy == "HADDE" || skl == "SAC" && yzy == "SOĞUK")
                y = formul5(cap_kalinlik, en_et, _boy);
            else if (skl == "ALTIKÖŞE" && yzy == "HADDE" || skl == "ALTIKÖŞE" && yzy == "SOĞUK" || skl == "OTOMAT" && yzy == "ALTIKÖŞE")
                y = formul6(cap_kalinlik, _boy);
            else if (skl == "BORU" && yzy == "Ç.ÇEKME" || skl == "BORU" && yzy == "DÖVME" || skl == "BORU" && yzy == "ŞAFT")
                y = formul7(cap_kalinlik, en_et, _boy);

            // Example: KARE with HADDE, cap 10, en 50 and boy 2000 ends here as 8 when the switch
            // is on. When the switch is off, the method returned earlier with 10 * 10 * .008 * 2 =
            // 1.6.
            return y;
        }

    }
}
