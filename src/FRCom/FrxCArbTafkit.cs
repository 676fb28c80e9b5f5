/*
 * Spells a numeric amount in Arabic words, with one currency name for the whole part and another
 * for the fraction. tafkit fills the shared static word tables, formats the absolute value and
 * hands the text to NumberArabic, which splits it at the dot. GetNumberArabic cuts each part into
 * three-digit groups from the right and joins their words, and GetNumber spells one group with its
 * scale word. The tables are filled only inside tafkit, so the lower methods depend on a prior
 * tafkit call. Most methods catch any exception, log it, show it in a message box and return an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FastReport.Utils;

namespace FRCom {
    public class FrxCArbTafkit : IFrxCArbTafkit {


        /// <summary>
        /// Unit words indexed by digit. Column 0 is the default and column 1 is used when GetNumber
        /// finds ة in the currency name after its first character. Entries stay null until tafkit
        /// runs.
        /// </summary>
        public static string[,] F_Array = new string[10, 2];
        /// <summary>
        /// Replacement unit words for 11 and 12, indexed by the units digit with the same two
        /// columns.
        /// </summary>
        public static string[,] F_Array1 = new string[3, 2];
        /// <summary>
        /// Tens words indexed by the tens digit. The row for 1 is the teen word appended straight
        /// after the unit word, which is why its entries start with a space.
        /// </summary>
        public static string[,] Sec_Array = new string[10, 2];
        public static string[] Thd_Array = new string[10];

        /// <summary>
        /// Returns the spelled amount, prefixed with the negative word when number is below zero.
        /// With decimal1 2, 1250.75 becomes "1250.75", and NumberArabic spells 1250 with CurrName
        /// and 75 with CurrPartName. Any other decimal1 formats three decimals but is still passed
        /// on as the count of fraction characters to read.
        /// </summary>
        public static string tafkit(double number, string CurrName, string CurrPartName, int decimal1, bool gender)
        {
            string numberStr = "";
            try {
                #region init
                // The tables are rewritten with the same values on every call, so the lower
                // methods see filled tables only after the first tafkit call.
                F_Array[0, 0] = "";
                F_Array[0, 1] = "";
                F_Array[1, 0] = "واحد";    // 1
                F_Array[1, 1] = "واحد";    // 1
                F_Array[2, 0] = "اثنان";   // 2
                F_Array[2, 1] = "اثنان";   // 2
                F_Array[3, 0] = "ثلاثة";   // 3
                F_Array[3, 1] = "ثلاث";    // 3
                F_Array[4, 0] = "أربعة";   // 4
                F_Array[4, 1] = "أربع";    // 4
                F_Array[5, 0] = "خمسة";    // 5
                F_Array[5, 1] = "خمس";    // 5
                F_Array[6, 0] = "ستة";     // 6
                F_Array[6, 1] = "ست";     // 6
                F_Array[7, 0] = "سبعة";    // 7
                F_Array[7, 1] = "سبع";    // 7
                F_Array[8, 0] = "ثمانية";  // 8
                F_Array[8, 1] = "ثمان";    // 8
                F_Array[9, 0] = "تسعة";    // 9
                F_Array[9, 1] = "تسع";    // 9

                F_Array1[0, 0] = "";
                F_Array1[0, 1] = "";
                F_Array1[1, 0] = "أحد";     // 1
                F_Array1[1, 1] = "إحدى";    // 1
                F_Array1[2, 0] = "اثنا";    // 2
                F_Array1[2, 1] = "اثنتا";   // 2

                // عشرات  
                Sec_Array[0, 0] = "";
                Sec_Array[0, 1] = "";
                Sec_Array[1, 0] = " عشرة";     // 1   
                Sec_Array[1, 1] = " عشر";     // 1   
                Sec_Array[2, 0] = "عشرون";     // 2   
                Sec_Array[2, 1] = "عشرون";     // 2   
                Sec_Array[3, 0] = "ثلاثون";    // 3   
                Sec_Array[3, 1] = "ثلاثون";    // 3   
                Sec_Array[4, 0] = "أربعون";    // 4   
                Sec_Array[4, 1] = "أربعون";    // 4   
                Sec_Array[5, 0] = "خمسون";     // 5      
                Sec_Array[5, 1] = "خمسون";     // 5      
                Sec_Array[6, 0] = "ستون";      // 6      
                Sec_Array[6, 1] = "ستون";      // 6      
                Sec_Array[7, 0] = "سبعون";     // 7      
                Sec_Array[7, 1] = "سبعون";     // 7      
                Sec_Array[8, 0] = "ثمانون";    // 8      
                Sec_Array[8, 1] = "ثمانون";    // 8      
                Sec_Array[9, 0] = "تسعون";     // 9      
                Sec_Array[9, 1] = "تسعون";     // 9      

                // المئات
                Thd_Array[0] = "تسعمائة"; // 9  
                Thd_Array[1] = "مائة"; // 1  
                Thd_Array[2] = "مائتان"; // 2  
                Thd_Array[3] = "ثلاثمائة"; // 3  
                Thd_Array[4] = "أربعمائة"; // 4  
                Thd_Array[5] = "خمسمائة"; // 5  
                Thd_Array[6] = "ستمائة"; // 6  
                Thd_Array[7] = "سبعمائة"; // 7  
                Thd_Array[8] = "ثمانمائة"; // 8  
                Thd_Array[9] = "تسعمائة"; // 9 


                #endregion

                // The invariant culture keeps the "." that NumberArabic splits on. The sign is
                // spelled as a word in front, and the digits are read from the absolute value.
                if (decimal1 == 2)
                    numberStr = Math.Abs(number).ToString("0.00", CultureInfo.InvariantCulture);
                else
                    numberStr = Math.Abs(number).ToString("0.000", CultureInfo.InvariantCulture);
            }
            catch (Exception ex) {
                // Only table setup and formatting are guarded here. The NumberArabic call in the
                // return statement relies on that method's own catch.
                FRLogger.Error("tafkit", ex, "");
                FRMessageBox.Information("tafkit :" + ex.ToString());
                return "";
            }
            return (number < 0 ? "سالب " : "") + NumberArabic(numberStr, CurrName, CurrPartName, decimal1, false);
        }
        /// <summary>
        /// Spells one run of integer digits followed by Curr_Name. Each three-digit group is passed
        /// to GetNumber with its index (0 units, 1 thousands, 2 millions, 3 billions) as the scale.
        /// </summary>
        public static string GetNumberArabic(string Number, string Curr_Name, bool Gender)
        {
            string[] sNumberArr = new string[5];
            string[] sCurrNumberArr = new string[4];
            string Res1, Result;
            string sTemp;
            Int32 sIdx, sLen;

            for (var i = 0; i < 5; i++) {
                sNumberArr[i] = "";
            }
            for (var i = 0; i < 4; i++) {
                sCurrNumberArr[i] = "";
            }


            string numberStr = "";
            try {
                numberStr = "";
                Result = "";
                Res1 = "";
                sTemp = "";
                sIdx = -1;

                // Only the exact text "0" gives the zero word, and it comes without the currency
                // name. "00" instead goes through the groups, spells nothing and returns an empty
                // string.
                if (Number == "0") {
                    numberStr = "صفر";
                    return numberStr;
                }

                if (Number == "") {
                    numberStr = "";
                    return numberStr;
                }

                // Only surrounding spaces are trimmed. A sign or other non-digit makes
                // Convert.ToInt32 throw inside GetNumber, which then returns an empty group.
                Res1 = Number.Trim();
                sLen = Res1.Length;
                sNumberArr[0] = Res1;
                // For example, "1234567" yields "567" at index 0 and "234" at index 1, then the
                // leftover "1" goes to index 2. When the length is a multiple of three the
                // leftover is empty, and empty groups are skipped below, which reads indexes 0 to
                // 3 only.
                while (sLen >= 3) {
                    sLen = sLen - 3;
                    sIdx = sIdx + 1;
                    sNumberArr[sIdx] = Res1.Substring(sLen, 3);
                    Res1 = Res1.Substring(0, sLen);
                }

                sNumberArr[sIdx + 1] = Res1;
                sIdx = 0;

                for (; sIdx < 4; sIdx++) {
                    if (sNumberArr[sIdx].Length > 0) {
                        sCurrNumberArr[sIdx] = GetNumber(sNumberArr[sIdx], sIdx, true, Curr_Name);
                    }
                }

                // Groups are emitted from the highest down. A group is followed by the joining "و"
                // only when a lower group also produced words, so empty groups such as the zero
                // thousands in 1,000,005 are skipped and the millions still join the units.
                for (sIdx = 3; sIdx >= 0; sIdx--) {
                    if (sCurrNumberArr[sIdx].Length > 0) {
                        if (sIdx != 0 && String.Join("", sCurrNumberArr, 0, sIdx).Length > 0) {
                            sTemp = sTemp + sCurrNumberArr[sIdx] + "  و";
                        }
                        else {
                            sTemp = sTemp + sCurrNumberArr[sIdx] + " ";
                        }
                    }
                }

                // The currency name is added only when some group produced words, so an all-zero
                // part gives an empty string rather than a bare currency name.
                if (sTemp.Length > 0) {
                    sTemp = sTemp + Curr_Name;
                }
                // The joiners carry two spaces, and NoDoubleSpace reduces every run to one.
                Result = NoDoubleSpace(sTemp);

            }
            catch (Exception ex) {
                FRLogger.Error("GetNumberArabic", ex, "");
                FRMessageBox.Information("GetNumberArabic :" + ex.ToString());
                return "";
            }

            numberStr = Result;
            return numberStr;
        }
        /// <summary>
        /// The fractional part is taken as exactly Decimals characters after the dot, so the number
        /// string must carry at least that many. A fraction of "00" or "000" is skipped.
        /// </summary>
        public static string NumberArabic(string Number, string Cur_Name, string Cur_PartName, int Decimals, bool Gender)
        {
            string numberStr = "";
            try {
                 string FirstPart = "", LastPart, AfterDigit;
                AfterDigit = Number;
                // A missing dot, or a dot at position 0, leaves the whole text as the integer
                // part, and no fraction is spelled.
                int sDot = Number.IndexOf(".");
                if (sDot > 0) {
                    FirstPart = Number.Substring(sDot + 1, Decimals);
                    AfterDigit = Number.Substring(0, sDot);
                }
                LastPart = GetNumberArabic(AfterDigit, Cur_Name, true);
                AfterDigit = "";
                // "12.500" with Decimals 3 gives FirstPart "500", spelled with Cur_PartName after
                // the joiner, while "12.000" gives only the integer words.
                if (FirstPart != "" && FirstPart != "00" && FirstPart != "000") {
                    string tempStr = GetNumberArabic(FirstPart, Cur_PartName, true);
                    AfterDigit = "  و" + tempStr;
                }

                numberStr = LastPart + AfterDigit;
            }
            catch (Exception ex) {
                FRLogger.Error("NumberArabic", ex, "");
                FRMessageBox.Information("NumberArabic :" + ex.ToString());
                return "";
            }
            return numberStr;
        }

        /// <summary>
        /// Idx 0 adds no scale word, 1 to 3 add the thousands, millions or billions word, and any
        /// other value yields an empty string. Curr_Name only steers the choice of table column.
        /// </summary>
        public static string GetNumber(string S, int Idx, bool Gender, string Curr_Name)
        {
            string numberStr = "";
            try {
                // Above 0 means ة occurs after the first character of the currency name. It then
                // selects column 1 of the unit tables and reverses the column choice for teens.
                int feminineMarkIndex = Curr_Name.IndexOf("ة");
                Int32 jj;
                int[] sNum = new int[4];
                string[] sNumArr = new string[3];
                jj = 0;
                string M;

                // sNum[1] to sNum[3] hold the units, tens and hundreds digits, with -1 meaning not
                // read. sNumArr holds the units, tens and hundreds words in that order.
                sNum[0] = 0;
                sNum[1] = -1;
                sNum[2] = -1;
                sNum[3] = -1;

                sNumArr[0] = "";
                sNumArr[1] = "";
                sNumArr[2] = "";

                // Each of these three identical steps prepends at most one zero, so input of up to
                // three characters becomes exactly three ("7" becomes "007"). Every digit position
                // is therefore read below, and only the last three characters of longer input are
                // used.
                jj = S.Length;
                if (jj < 3) {
                    S = "0" + S;
                }
                jj = S.Length;
                if (jj < 3) {
                    S = "0" + S;
                }
                jj = S.Length;
                if (jj < 3) {
                    S = "0" + S;
                }

                jj = S.Length;

                sNum[1] = System.Convert.ToInt32(S.Substring(jj - 1, 1));
                if (sNum[1] != 0) {
                    // The next check turns a null entry, which occurs before tafkit has run, into
                    // an empty string.
                    sNumArr[0] = feminineMarkIndex > 0 ? F_Array[sNum[1], Res(true)] : F_Array[sNum[1], Res(false)];
                    if (sNumArr[0] == null)
                        sNumArr[0] = "";
                }

                jj = jj - 1;
                if (jj > 0) {
                    sNum[2] = System.Convert.ToInt32(S.Substring(jj - 1, 1));
                    // For tens digit 1 with the mark, exactly 10 uses column 1 and 11 to 19 use
                    // column 0. Without the mark the choice is reversed. Other tens digits use
                    // column 0, whose words match column 1.
                    if (sNum[2] == 1) {
                        sNumArr[1] = feminineMarkIndex > 0
                            ? (sNumArr[0] == "" ? Sec_Array[sNum[2], Res(true)] : Sec_Array[sNum[2], Res(false)])
                            : (sNumArr[0] == "" ? Sec_Array[sNum[2], Res(false)] : Sec_Array[sNum[2], Res(true)]);
                    }
                    else {
                        sNumArr[1] = Sec_Array[sNum[2], Res(false)];
                    }
                }

                // The unit word comes before the tens, so for 25 the unit word takes the joiner
                // and the tens word follows. Teens get no joiner, and for 11 and 12 the unit word
                // is swapped for the F_Array1 form.
                if (sNum[2] > 1 && sNumArr[0] != "") {
                    sNumArr[0] = sNumArr[0] + "  و";
                }
                else if (sNum[2] == 1) {
                    if (sNum[1] == 1 || sNum[1] == 2) {
                        sNumArr[0] = feminineMarkIndex > 0 ? F_Array1[sNum[1], Res(true)] : F_Array1[sNum[1], Res(false)];
                    }
                }
                jj = jj - 1;
                if (jj > 0) {
                    sNum[3] = System.Convert.ToInt32(S.Substring(jj - 1, 1));
                    if (sNum[3] != 0) {
                        sNumArr[2] = Thd_Array[sNum[3]];
                    }
                }
                if (Idx == -1 && sNum[3] != -1) {
                    return numberStr;
                }
                // The hundreds word takes the joiner only when a unit or tens word follows, so 300
                // has none while 305 does.
                if (sNum[3] > 0)
                    if (sNumArr[0] != "" || sNumArr[1] != "") {
                        sNumArr[2] = sNumArr[2] + "  و";
                    }
                if (Idx == -1) {
                    M = sNumArr[2] + sNumArr[0] + sNumArr[1];
                    numberStr = (sNum[1] > 0 && sNum[2] == -1 && sNum[3] == -1) ? Sec_Array[sNum[1], Res(true)] : M;
                }
                else if (Idx == 0) {
                    // The order is hundreds, units, tens, so 325 gives the 300 word, the 5 word
                    // and then the 20 word.
                    numberStr = sNumArr[2] + sNumArr[0] + sNumArr[1];
                } else if (Idx == 1) {
                    // Because of the padding, exactly 1 or 2 in the thousands group uses the bare
                    // singular or dual word without a number word in front. For 3 to 9 the test for
                    // sNum[2] == -1 never matches, so those values take the branch after it, and
                    // exactly 10 takes the plural branch for a tens digit of 1.
                    if (sNum[1] == 1 && sNum[2] == 0 && sNum[3] == 0) {
                        numberStr = " ألف";
                    }
                    else if (sNum[1] == 2 && sNum[2] == 0 && sNum[3] == 0) {
                        numberStr = " ألفان";
                    } else if (sNum[1] > 2 && sNum[2] == -1 && sNum[3] == -1) {
                        numberStr = sNumArr[0] + " آلاف";
                    } else if (sNum[1] > 2 && sNum[2] == 0 && sNum[3] != -1) {
                        // Units 3 to 9 with tens 0 take the plural whatever the hundreds digit, so
                        // 105 thousand ends in the plural, while 115 or 121 thousand fall through
                        // to the singular.
                        numberStr = sNumArr[2] + sNumArr[0] + sNumArr[1] + " آلاف";
                    }
                    else if (sNum[1] == 0 && sNum[2] == 1 && sNum[3] == 0) {
                        numberStr = sNumArr[2] + sNumArr[0] + sNumArr[1] + " آلاف";
                    }
                    else if (sNum[1] == 0 && sNum[2] == 0 && sNum[3] == 0) {
                        // An all-zero thousands group gives an empty string, which GetNumberArabic
                        // skips.
                        numberStr = sNumArr[2] + sNumArr[0] + sNumArr[1];
                    }
                    else {
                        // Everything else takes the singular scale word, including 100 and every
                        // value from 11 to 99.
                        numberStr = sNumArr[2] + sNumArr[0] + sNumArr[1] + " ألف";
                    }
                }
                else if (Idx == 2) {
                    // Millions repeat the thousands tests with the million words: "001" gives the
                    // singular alone, "002" the dual, units 3 to 9 with tens 0 and exactly 10 the
                    // plural, "000" nothing, and the rest the singular.
                    if (sNum[1] == 1 && sNum[2] == 0 && sNum[3] == 0) {
                        numberStr = " مليون";
                    }
                    else if (sNum[1] == 2 && sNum[2] == 0 && sNum[3] == 0) {
                        numberStr = "مليونان";
                    } else if (sNum[1] > 2 && sNum[2] == -1 && sNum[3] == -1) {
                        numberStr = sNumArr[0] + " ملايين";
                    } else if (sNum[1] > 2 && sNum[2] == 0 && sNum[3] != -1) {
                        numberStr = sNumArr[2] + sNumArr[0] + sNumArr[1] + " ملايين";
                    } else if (sNum[1] == 0 && sNum[2] == 1 && sNum[3] == 0) {
                        numberStr = sNumArr[2] + sNumArr[0] + sNumArr[1] + " ملايين";
                    }
                    else if (sNum[1] == 0 && sNum[2] == 0 && sNum[3] == 0) {
                        numberStr = sNumArr[2] + sNumArr[0] + sNumArr[1];
                    }
                    else {
                        numberStr = sNumArr[2] + sNumArr[0] + sNumArr[1] + " مليون";
                    }
                } else if (Idx == 3) {
                    if (sNum[1] == 1 && sNum[2] == 0 && sNum[3] == 0) {
                        numberStr = " مليار";
                    }
                    else if (sNum[1] == 2 && sNum[2] == 0 && sNum[3] == 0) {
                        numberStr = "ملياران";
                    } else if (sNum[1] > 2 && sNum[2] == -1 && sNum[3] == -1) {
                        numberStr = sNumArr[0] + "مليارات";
                    } else if (sNum[1] > 2 && sNum[2] == 0 && sNum[3] != -1) {
                        numberStr = sNumArr[2] + sNumArr[0] + sNumArr[1] + " مليارات";
                    } else if (sNum[1] == 0 && sNum[2] == 1 && sNum[3] == 0) {
                        numberStr = sNumArr[2] + sNumArr[0] + sNumArr[1] + " مليارات";
                    }
                    else {
                        numberStr = sNumArr[2] + sNumArr[0] + sNumArr[1] + " مليار";
                    }
                }
            }
            catch (Exception ex) {
                FRLogger.Error("NumberArabic", ex, "");
                FRMessageBox.Information("NumberArabic :" + ex.ToString());
                return "";
            }
            return numberStr;
        }
        /// <summary>
        /// Maps a column flag to a table column: true gives 1 and false gives 0. The English class
        /// uses it too.
        /// </summary>
        public static int Res(bool b)
        {
            if (b) return 1;
            return 0;
        }
        /// <summary>
        /// Builds ch repeated count times, and a count of zero or less gives an empty string.
        /// </summary>
        public static string StringOfChar(char ch, int count)
        {
            string numberStr = "";
            for (Int32 i = 1; i <= count; i++) {
                numberStr = numberStr + ch.ToString();
            }
            return numberStr;
        }
        /// <summary>
        /// Collapses each run of spaces to one without trimming, so "a   b" becomes "a b". A null
        /// argument throws inside the try and yields an empty string.
        /// </summary>
        public static string NoDoubleSpace(string vStr)
        {
            try {
                int i = 0;
                while (i < vStr.Length - 1) {
                    if (vStr[i] == ' ' && vStr[i + 1] == ' ') {
                        // i stays put after a removal, so the same position is compared again,
                        // which is how longer runs shrink to one space.
                        vStr = vStr.Remove(i + 1, 1);
                    }
                    else {
                        i = i + 1;
                    }
                }
            }
            catch (Exception ex) {
                FRLogger.Error("NoDoubleSpace", ex, "");
                FRMessageBox.Information("NoDoubleSpace :" + ex.ToString());
                return "";
            }
            return vStr;
        }
    }
}
