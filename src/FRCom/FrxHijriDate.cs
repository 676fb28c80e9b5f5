using System;
using FastReport.Utils;
using FastReport;


namespace FRCom {
    /// <summary>
    /// Converts a Gregorian date to a Hijri date by going through a day count, the fixed date. All
    /// intermediate values are kept in static fields, so simultaneous conversions overwrite each
    /// other's state.
    /// </summary>
    public class FrxHijriDate : IFrxHijriDate {
        private static int GregYear;        // Gregorian calendar year being converted
        private static int GregMonth;      // Month being converted
        private static int GregDayOfWeek;  // Day of the week being converted
        private static int GregDayOfMonth; // Day of month being converted
        private static double FixedDate;       // Result of fixed date
        private static int HijriYear;      // Hijri year being converted
        private static int HijriMonth;     // Hijri month
        private static int HijriDay;       // Hijri day
        private static string HijriStr;  // the Hijri date in string format
        private static double ToFixed;

        private static int iYear;

        private static int iMonth;

        private static int iDay;
        private static int i2Year;

        private static int i2Day;
        private static int i2Month;

        private static string FinalHijriDate;

        public static string HijriDate(DateTime Date)
        {

            try {
                GregYear = Date.Year;
                GregMonth = Date.Month;
                GregDayOfWeek = (int)Date.DayOfWeek;
                GregDayOfMonth = Date.Day;
                FixedDate = GregToFixed(GregYear, GregMonth, GregDayOfMonth);
                // ...Convert to Hijri
                HijriYear = 1421;
                HijriMonth = 11;
                HijriDay = 28;
                ToFixed = HijriToFixed(HijriYear, HijriMonth, HijriDay);
                HijriStr = HijriToStr(HijriYear, HijriMonth, HijriDay);

                FinalHijriDate = FixedToHijri(FixedDate);
            }
            catch (Exception ex) {
                FRMessageBox.Information("HijriDate" + ex.ToString());
                return "";
            }
            return FinalHijriDate;
        }
        public static double GregToFixed(int GYear, int GMonth, int GDay)
        {
            float y1;
            float y2;
            float y3;
            float y4;
            float y5;

            try {
                // The operands are integers, so the division truncates. For GYear 2001, this gives
                // 500, then 20 and 5.
                y1 = (GYear - 1) / 4;
                y2 = (GYear - 1) / 100;
                y3 = (GYear - 1) / 400;
                y4 = (367 * GMonth - 362) / 12;
                y5 = (GMonth <= 2) ? 0 : (isGregLeapYear(GYear) ? -1 : -2);

            }
            catch (Exception ex) {
                FRMessageBox.Information("GregToFixed" + ex.ToString());
                return 0;
            }
            return (365 * (GYear - 1) + y1 - y2 + y3 + y4 + y5 + GDay);
        }
        public static bool isGregLeapYear(int year)
        {
            return ((year % 4 == 0) && (!(year % 100 == 0))
                    || (year % 400 == 0));
        }
        // ...Converts a Hijri date to Fixed ,  Returns Double Number of days
        public static double HijriToFixed(int HYear, int HMonth, int HDay)
        {
            double s;
            // This rounds 29.5 days per elapsed month up to a whole number, so month 3 adds 59
            // days and month 2 adds 30.
            s = Math.Ceiling(29.5 * (HMonth - 1));
            if (s > System.Convert.ToInt32(s)) {
                s = System.Convert.ToInt32(s) + 1;
            }
            return (HDay + s + (HYear - 1) * 354 +
                    (3 + 11 * HYear) / 30 + 227015 - 1);
        }// ...Gets the HijriDate in string format, Returns Hijri Date in string format 
        public static string HijriToStr(int HYear, int HMonth, int HDay)
        {

            string[] sHijriMonth = new string[] { "محرم", "صفر", "ربيع أول", "ربيع ثانى", "جمادى أول", "جمادى ثانى", "رجب", "شعبان", "رمضان", "شوال", "ذو القعدة", "ذو الحجة" };

            // The month index must be between 1 and 12, or the array lookup throws.
            return (HYear + " - " + sHijriMonth[HMonth - 1] + " - " + HDay);


        }
        public static string FixedToHijri(double Fixed)
        {
            try {
                // The year estimate is floored. The month below is the ceiling of the months
                // elapsed since the year began, capped at 12.
                iYear = (int)Math.Floor((30 * (Fixed - 227015) + 10646) / 10631);
                i2Year = iYear;
                i2Month = 1;
                i2Day = 1;

                double s = ((Fixed - 29 - HijriToFixed(i2Year, i2Month, i2Day)) / 29.5 + 1);
                if (s > System.Convert.ToInt32(s)) {
                    s = System.Convert.ToInt32(s) + 1;
                }

                // The month is capped at 12 so that days at the end of the year still fall in the
                // last month.
                iMonth = (s < 12) ? System.Convert.ToInt32(s) : 12;
                i2Year = iYear;
                i2Month = iMonth;
                i2Day = 1;
                iDay = System.Convert.ToInt32((Fixed - HijriToFixed(i2Year, i2Month, i2Day) + 1));
            }
            catch (Exception ex) {
                FRMessageBox.Information("FixedToHijri" + ex.ToString());
                return "";
            }
            return HijriToStr(iYear, iMonth, iDay);
        }
    }





}
