/*
 * Extends int and decimal with rounding, null-tolerant arithmetic and unit conversions between
 * millimetres, twips and screen pixels. Runden rounds halves away from zero, AufRunden rounds
 * toward positive infinity and AbRunden toward negative infinity; each scales by 10 to the power
 * of the decimal places, rounds, and scales back. The int overloads pass negated places so that
 * they round to tens, hundreds and so on. The arithmetic helpers return 0 when the second operand
 * is null or zero and can round the result. Every conversion multiplies or divides by
 * TwipsPerMillimeter or by a DPI-based screen factor through those helpers, and the int and
 * place-less overloads all end in the decimal overload that takes a count of places.
 */
using System;
using System.Drawing;

namespace Dorririo.VelreNor.FrameWork
{
    public static class clsNumericExtenstion
    {
        /// <summary>
        /// Public and writable, so any change affects every millimetre conversion in this class.
        /// </summary>
        public static decimal TwipsPerMillimeter = 56.69291338583M; // TwipsPerInch(1440) / MillimeterPerInch(25.4)

        #region Rundungen

        //--------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Rundet ein Zahl auf Vorkommastellen. Bsp.: Vorkommastellen: 
        /// 
        /// Runden(12345, 0) = 12345
        /// Runden(12345, 1) = 12350
        /// Runden(12345, 2) = 12300
        /// Runden(12345, 3) = 12000
        /// </summary>
        static public int Runden(this int Value, int pVorKommastellen = 2)
        {
            // Negating the places makes the factor 0.01 for hundreds: Runden(12345, 2) scales to
            // 123.45, rounds to 123 and scales back to 12300.
            return Runden(Value.toDec(), -pVorKommastellen).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Rundet ein Zahl auf Kommastellen. Bsp.: Kommastellen: 
        /// 
        /// Runden(0.12345, 0) = 0
        /// Runden(0.12345, 1) = 0.1
        /// Runden(0.12345, 2) = 0.12
        /// Runden(0.12345, 3) = 0.123
        /// </summary>
        static public decimal Runden(this decimal Value, int pKommastellen = 2)
        {
            try
            {
                // Adding plus or minus 0.5 before truncation rounds halves away from zero: 2.345
                // at 2 places gives 234.5 + 0.5 = 235, so 2.35, and -2.345 gives -2.35.
                decimal nRundung = Value >= 0M ? 0.5M : -0.5M;

                // The power is computed as a double and then converted, so negative places give
                // factors such as 0.01 for rounding to hundreds.
                decimal faktor = Math.Pow(10.0, pKommastellen).toDec();

                decimal number = Value * faktor;

                // The cast to long truncates toward zero and throws OverflowException when the
                // scaled value leaves the long range of about 9.2e18; with 14 places that happens
                // above roughly 92,233.
                return (long)(number + nRundung) / faktor;
            }
            catch (Exception ex) // System.OverflowException
            {
                // Any exception, overflow included, makes the result 0 instead of propagating.
                return 0M;
            }
        }
        //--------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Rundet ein Zahl auf Vorkommastellen. Bsp.: Vorkommastellen: 
        ///
        /// AufRunden(21, 0) = 21
        /// AufRunden(21, 1) = 30
        /// AufRunden(21, 2) = 100
        /// AufRunden(21, 3) = 1000
        /// </summary>
        static public int AufRunden(this int Value, int pVorKommastellen = 2)
        {
            // AufRunden(21, 1) uses a factor of 0.1: 2.1 is raised to 3 and scaled back to 30.
            return AufRunden(Value.toDec(), -pVorKommastellen).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Rundet ein Zahl auf Kommastellen. Bsp.: Kommastellen: 
        ///
        /// AufRunden(123.45, 0) = 124
        /// AufRunden(123.45, 1) = 123.5
        /// 
        /// AufRunden(123.45, -1) = 130
        /// AufRunden(123.45, -2) = 200
        /// AufRunden(123.45, -3) = 1000
        /// </summary>
        static public decimal AufRunden(this decimal Value, int pKommastellen = 2)
        {
            decimal faktor = Math.Pow(10.0, pKommastellen).toDec();

            // Math.Ceiling moves toward positive infinity, so negative values move toward zero:
            // -123.45 at 0 places becomes -123. Unlike Runden, an overflow here propagates to the
            // caller.
            return Math.Ceiling(Value * faktor) / faktor;
        }
        //--------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Rundet ein Zahl auf Vorkommastellen. Bsp.: Vorkommastellen: 
        ///
        /// AbRunden(12345, 0) = 12345
        /// AbRunden(12345, 1) = 12340
        /// AbRunden(12345, 2) = 12300
        /// AbRunden(12345, 3) = 12000
        /// AbRunden(12345, 4) = 10000
        /// AbRunden(12345, 5) = 0
        /// </summary>
        static public int AbRunden(this int Value, int pVorKommastellen = 2)
        {
            // AbRunden(12345, 2) scales to 123.45, floors to 123 and returns 12300.
            return AbRunden(Value.toDec(), -pVorKommastellen).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        /// <summary>
        /// Rundet ein Zahl auf Kommastellen. Bsp.: Kommastellen: 
        ///
        /// AbRunden(0.12345, 0) = 0
        /// AbRunden(0.12345, 1) = 0.1
        /// AbRunden(0.12345, 2) = 0.12
        /// AbRunden(0.12345, 3) = 0.123
        /// </summary>
        static public decimal AbRunden(this decimal Value, int pKommastellen = 2)
        {
            decimal faktor = Math.Pow(10.0, pKommastellen).toDec();

            // Math.Floor moves toward negative infinity, so -0.12345 at 2 places gives -12.345,
            // floored to -13, hence -0.13.
            return Math.Floor(Value * faktor) / faktor;
        }
        //--------------------------------------------------------------------------------------------------------------

        #endregion



        #region Arithmetische Funktionen

        //--------------------------------------------------------------------------------------------------------------
        static public decimal Division(this int Value, Object pNenner)
        {
            // The int is widened to decimal, so the quotient keeps its fraction: 10.Division(4) is
            // 2.5.
            return Division(Value.toDec(), pNenner);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Division2(this int Value, Object pNenner)
        {
            // Example: 2.Division2(3) gives 0.666..., which rounds to 0.67.
            return Runden(Division(Value, pNenner), 2);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Division(this int Value, Object pNenner, int pKommastellen)
        {
            // Example: 10.Division(3, 1) gives 3.333..., rounded to 3.3.
            return Runden(Division(Value, pNenner), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Division(this decimal Value, Object pNenner)
        {
            // A null or zero denominator yields 0 instead of a DivideByZeroException, so the
            // caller cannot tell it apart from a real zero quotient.
            if (pNenner.isNullOr0())
                return 0;

            // The denominator arrives as object and is converted with toDec before dividing.
            return Value / pNenner.toDec();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Division2(this decimal Value, Object pNenner)
        {
            return Runden(Division(Value, pNenner), 2);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Division(this decimal Value, Object pNenner, int pKommastellen)
        {
            return Runden(Division(Value, pNenner), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int Multiplikation(this int Value, int pMultiplikator)
        {
            // Both operands are whole numbers, so the decimal product is exact before toInt
            // converts it back.
            return Multiplikation(Value.toDec(), pMultiplikator).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Multiplikation(this int Value, Object pMultiplikator)
        {
            // Widened to decimal so that a fractional multiplier keeps its fraction: 3 times 1.5
            // gives 4.5.
            return Multiplikation(Value.toDec(), pMultiplikator);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Multiplikation2(this int Value, Object pMultiplikator)
        {
            return Runden(Multiplikation(Value, pMultiplikator), 2);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Multiplikation(this int Value, Object pMultiplikator, int pKommastellen)
        {
            return Runden(Multiplikation(Value, pMultiplikator), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Multiplikation(this decimal Value, Object pMultiplikator)
        {
            // A null multiplier yields 0 without being converted; for zero the result is 0 either
            // way.
            if (pMultiplikator.isNullOr0())
                return 0;

            return Value * pMultiplikator.toDec();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Multiplikation2(this decimal Value, Object pMultiplikator)
        {
            // Example: 0.125M.Multiplikation2(3) is 0.375, which rounds half away from zero to
            // 0.38.
            return Runden(Multiplikation(Value, pMultiplikator), 2);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Multiplikation(this decimal Value, Object pMultiplikator, int pKommastellen)
        {
            return Runden(Multiplikation(Value, pMultiplikator), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Prozentrechnung(this int Value, Object pProzent)
        {
            return Prozentrechnung(Value.toDec(), pProzent);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Prozentrechnung2(this int Value, Object pProzent)
        {
            return Runden(Prozentrechnung(Value, pProzent), 2);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Prozentrechnung(this int Value, Object pProzent, int pKommastellen)
        {
            return Runden(Prozentrechnung(Value, pProzent), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Prozentrechnung(this decimal Value, Object pProzent)
        {
            // A null or zero percentage returns 0 at once.
            if (pProzent.isNullOr0())
                return 0;

            // The percentage is given as a whole number: 250 at 20 gives 250 * 20 * 0.01 = 50.
            return Value * pProzent.toDec() * 0.01M;
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Prozentrechnung2(this decimal Value, Object pProzent)
        {
            // Example: 199.99 at 19 gives 37.9981, which rounds to 38.00.
            return Runden(Prozentrechnung(Value, pProzent), 2);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Prozentrechnung(this decimal Value, Object pProzent, int pKommastellen)
        {
            return Runden(Prozentrechnung(Value, pProzent), pKommastellen);
        }

        #endregion



        #region Umrechnungen

        //--------------------------------------------------------------------------------------------------------------
        static public int MM_to_Twips(this int Value)
        {
            // Rounds to whole twips: 10 mm is 566.929... twips, rounded to 567.
            return MM_to_Twips(Value.toDec()).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal MM_to_Twips(this int Value, int pKommastellen)
        {
            // Keeps pKommastellen decimals: 1 mm at 2 places gives 56.69.
            return MM_to_Twips(Value.toDec(), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int MM_to_Twips(this decimal Value)
        {
            // Zero places rounds to whole twips before toInt converts the value.
            return MM_to_Twips(Value, 0).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal MM_to_Twips(this decimal Value, int pKommastellen)
        {
            // Multiplikation scales by TwipsPerMillimeter and rounds in one step.
            return Value.Multiplikation(TwipsPerMillimeter, pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int Twips_to_MM(this int Value)
        {
            // 567 twips divided by TwipsPerMillimeter is about 10.0013, which rounds to 10.
            return Twips_to_MM(Value.toDec()).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Twips_to_MM(this int Value, int pKommastellen)
        {
            return Twips_to_MM(Value.toDec(), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int Twips_to_MM(this decimal Value)
        {
            return Twips_to_MM(Value, 0).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Twips_to_MM(this decimal Value, int pKommastellen)
        {
            // Division returns 0 instead of failing if TwipsPerMillimeter has been set to 0.
            return Value.Division(TwipsPerMillimeter, pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal TwipsPerScreenPixelX
        {
            // The factor is DpiX / 1440 and is read from the screen on each access: at 96 DPI it
            // is 0.0666..., the pixels of one twip, so 1440 twips map to 96 pixels.
            get { return 0.0006944444444444444444444444M * Graphics.FromHwnd(IntPtr.Zero).DpiX.toDec(); }
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal TwipsPerScreenPixelY
        {
            // Same as the X factor, but taken from the vertical DPI, which can differ from DpiX.
            get { return 0.0006944444444444444444444444M * Graphics.FromHwnd(IntPtr.Zero).DpiY.toDec(); }
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int Twips_to_ScreenPixelX(this int Value)
        {
            return Twips_to_ScreenPixelX(Value.toDec()).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Twips_to_ScreenPixelX(this int Value, int pKommastellen)
        {
            return Twips_to_ScreenPixelX(Value.toDec(), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int Twips_to_ScreenPixelX(this decimal Value)
        {
            // Rounds to whole pixels first, then toInt converts the rounded decimal.
            return Twips_to_ScreenPixelX(Value, 0).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Twips_to_ScreenPixelX(this decimal Value, int pKommastellen)
        {
            // Twips times the factor gives pixels: 720 twips at 96 DPI are 720 * 0.0666... = 48
            // pixels.
            return Value.Multiplikation(TwipsPerScreenPixelX, pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int Twips_to_ScreenPixelY(this int Value)
        {
            return Twips_to_ScreenPixelY(Value.toDec()).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Twips_to_ScreenPixelY(this int Value, int pKommastellen)
        {
            return Twips_to_ScreenPixelY(Value.toDec(), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int Twips_to_ScreenPixelY(this decimal Value)
        {
            return Twips_to_ScreenPixelY(Value, 0).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal Twips_to_ScreenPixelY(this decimal Value, int pKommastellen)
        {
            // Uses the vertical factor: at 120 DPI, 720 twips become 720 * 0.0833... = 60 pixels.
            return Value.Multiplikation(TwipsPerScreenPixelY, pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int ScreenPixelX_to_Twips(this int Value)
        {
            return ScreenPixelX_to_Twips(Value.toDec()).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal ScreenPixelX_to_Twips(this int Value, int pKommastellen)
        {
            return ScreenPixelX_to_Twips(Value.toDec(), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int ScreenPixelX_to_Twips(this decimal Value)
        {
            return ScreenPixelX_to_Twips(Value, 0).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal ScreenPixelX_to_Twips(this decimal Value, int pKommastellen)
        {
            // Pixels divided by the factor give twips: 48 pixels at 96 DPI are 48 / 0.0666... =
            // 720 twips; a factor of 0 yields 0.
            return Value.Division(TwipsPerScreenPixelX, pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int ScreenPixelY_to_Twips(this int Value)
        {
            return ScreenPixelY_to_Twips(Value.toDec()).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal ScreenPixelY_to_Twips(this int Value, int pKommastellen)
        {
            return ScreenPixelY_to_Twips(Value.toDec(), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int ScreenPixelY_to_Twips(this decimal Value)
        {
            return ScreenPixelY_to_Twips(Value, 0).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal ScreenPixelY_to_Twips(this decimal Value, int pKommastellen)
        {
            // Uses the vertical factor, so the result follows DpiY.
            return Value.Division(TwipsPerScreenPixelY, pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int MM_to_ScreenPixelX(this int Value)
        {
            return MM_to_ScreenPixelX(Value.toDec()).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal MM_to_ScreenPixelX(this int Value, int pKommastellen)
        {
            return MM_to_ScreenPixelX(Value.toDec(), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int MM_to_ScreenPixelX(this decimal Value)
        {
            return MM_to_ScreenPixelX(Value, 0).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal MM_to_ScreenPixelX(this decimal Value, int pKommastellen)
        {
            // Goes through twips kept at 14 decimals so that only the final pixel value is
            // rounded: 10 mm is 566.9291338583 twips, which at 96 DPI is 37.795..., rounded to 38
            // at 0 places.
            return MM_to_Twips(Value, 14).Twips_to_ScreenPixelX(pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int MM_to_ScreenPixelY(this int Value)
        {
            return MM_to_ScreenPixelY(Value.toDec()).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal MM_to_ScreenPixelY(this int Value, int pKommastellen)
        {
            return MM_to_ScreenPixelY(Value.toDec(), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int MM_to_ScreenPixelY(this decimal Value)
        {
            return MM_to_ScreenPixelY(Value, 0).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal MM_to_ScreenPixelY(this decimal Value, int pKommastellen)
        {
            // Beyond about 1,627 mm the 14-place intermediate overflows long inside Runden, which
            // returns 0, so the X and Y pixel results are then 0 as well.
            return MM_to_Twips(Value, 14).Twips_to_ScreenPixelY(pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int ScreenPixelX_to_MM(this int Value)
        {
            return ScreenPixelX_to_MM(Value.toDec()).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal ScreenPixelX_to_MM(this int Value, int pKommastellen)
        {
            return ScreenPixelX_to_MM(Value.toDec(), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int ScreenPixelX_to_MM(this decimal Value)
        {
            return ScreenPixelX_to_MM(Value, 0).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal ScreenPixelX_to_MM(this decimal Value, int pKommastellen)
        {
            // Reverses the path: 38 pixels at 96 DPI are 570 twips, and divided by
            // TwipsPerMillimeter that is about 10.054, rounded to 10, so a round trip from 10 mm
            // can shift by rounding.
            return ScreenPixelX_to_Twips(Value, 14).Twips_to_MM(pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int ScreenPixelY_to_MM(this int Value)
        {
            return ScreenPixelY_to_MM(Value.toDec()).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal ScreenPixelY_to_MM(this int Value, int pKommastellen)
        {
            return ScreenPixelY_to_MM(Value.toDec(), pKommastellen);
        }
        //--------------------------------------------------------------------------------------------------------------
        static public int ScreenPixelY_to_MM(this decimal Value)
        {
            return ScreenPixelY_to_MM(Value, 0).toInt();
        }
        //--------------------------------------------------------------------------------------------------------------
        static public decimal ScreenPixelY_to_MM(this decimal Value, int pKommastellen)
        {
            // At 96 DPI the 14-place twips value overflows long beyond roughly 6,150 pixels, and
            // the result then falls back to 0.
            return ScreenPixelY_to_Twips(Value, 14).Twips_to_MM(pKommastellen);
        }

        #endregion
    }
}
