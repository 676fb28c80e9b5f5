/*
 * Spells a numeric amount in English words through the same pipeline as the Arabic class.
 * EngTafkit fills the static tables and formats the absolute value, and Number_English splits at
 * the dot and joins the fraction with " And ". Get_Number_English cuts three-digit groups and
 * joins them with spaces, and Get_EngNumber spells one group with its scale word. Res and
 * NoDoubleSpace come from FrxCArbTafkit. The three lower methods each store their output in the
 * static Result field and return it, so all callers share that field.
 */
using System;
using System.Globalization;
using FastReport.Utils;

namespace FRCom {
    public class FrxCEngTafkit : IFrxCEngTafkit {
        /// <summary>
        /// Unit words with a leading space. Both columns hold the same words, so the column chosen
        /// through Res does not change the output.
        /// </summary>
        public static string[,] En_F_Array = new string[10, 2];
        /// <summary>
        /// Indexed by the units digit when the tens digit is 1, giving the words for 10 to 19.
        /// </summary>
        public static string[,] En_F_Array1 = new string[10, 2];
        /// <summary>
        /// Row 1 is empty because 10 to 19 come entirely from En_F_Array1.
        /// </summary>
        public static string[,] En_Sec_Array = new string[10, 2];
        public static string[] En_Thd_Array = new string[10];

        /// <summary>
        /// Get_EngNumber stores each group's words here, Get_Number_English resets it and then
        /// stores the joined words, and Number_English stores the final text.
        /// </summary>
        public static string Result = "";

        /// <summary>
        /// As in tafkit, the amount is formatted with two decimals when decimal1 is 2 and three
        /// otherwise. Number_English then reads decimal1 characters after the dot, so a value above 3
        /// makes Substring throw; nothing here catches that.
        /// </summary>
        public static string EngTafkit(double number, string CurrName, string CurrPartName, int decimal1, bool gender)
        {
            string numberStr = "";
            try {
                #region init
                En_F_Array[0, 0] = "";
                En_F_Array[0, 1] = "";
                En_F_Array[1, 0] = " One";    // 1
                En_F_Array[1, 1] = " One";    // 1
                En_F_Array[2, 0] = " Two";   // 2
                En_F_Array[2, 1] = " Two";   // 2
                En_F_Array[3, 0] = " Three";   // 3
                En_F_Array[3, 1] = " Three";    // 3
                En_F_Array[4, 0] = " Four";   // 4
                En_F_Array[4, 1] = " Four";    // 4
                En_F_Array[5, 0] = " Five";    // 5
                En_F_Array[5, 1] = " Five";    // 5
                En_F_Array[6, 0] = " Six";     // 6
                En_F_Array[6, 1] = " Six";     // 6
                En_F_Array[7, 0] = " Seven";    // 7
                En_F_Array[7, 1] = " Seven";    // 7
                En_F_Array[8, 0] = " Eight";  // 8
                En_F_Array[8, 1] = " Eight";    // 8
                En_F_Array[9, 0] = " Nine";    // 9
                En_F_Array[9, 1] = " Nine";    // 9

                En_F_Array1[0, 0] = "Ten"; // 0
                En_F_Array1[0, 1] = "Ten";
                En_F_Array1[1, 0] = " Eleven";     // 1
                En_F_Array1[1, 1] = " Eleven";    // 1
                En_F_Array1[2, 0] = " Twelve";    // 2
                En_F_Array1[2, 1] = " Twelve";   // 2
                En_F_Array1[3, 0] = " Thirteen";    // 3
                En_F_Array1[3, 1] = " Thirteen";    // 3
                En_F_Array1[4, 0] = " Fourteen";    // 4
                En_F_Array1[4, 1] = " Fourteen";   // 4
                En_F_Array1[5, 0] = " Fifteen";    // 5
                En_F_Array1[5, 1] = " Fifteen";    // 5
                En_F_Array1[6, 0] = " Sixteen";    // 6
                En_F_Array1[6, 1] = " Sixteen";   // 6
                En_F_Array1[7, 0] = " Seventeen";    // 7
                En_F_Array1[7, 1] = " Seventeen";    // 7
                En_F_Array1[8, 0] = " Eighteen";    // 8
                En_F_Array1[8, 1] = " Eighteen";   // 8
                En_F_Array1[9, 0] = " Nineteen";    // 9
                En_F_Array1[9, 1] = " Nineteen";    // 9


                // عشرات  
                En_Sec_Array[0, 0] = "";
                En_Sec_Array[0, 1] = "";
                En_Sec_Array[1, 0] = "";     // 1   
                En_Sec_Array[1, 1] = "";     // 1   
                En_Sec_Array[2, 0] = " Twenty";    // 2   
                En_Sec_Array[2, 1] = " Twenty";     // 2   
                En_Sec_Array[3, 0] = " Thirty";    // 3   
                En_Sec_Array[3, 1] = " Thirty";    // 3   
                En_Sec_Array[4, 0] = " Forty";    // 4   
                En_Sec_Array[4, 1] = " Forty";    // 4   
                En_Sec_Array[5, 0] = " Fifty";     // 5      
                En_Sec_Array[5, 1] = " Fifty";     // 5      
                En_Sec_Array[6, 0] = " Sixty";      // 6      
                En_Sec_Array[6, 1] = " Sixty";      // 6      
                En_Sec_Array[7, 0] = " Seventy";     // 7      
                En_Sec_Array[7, 1] = " Seventy";     // 7      
                En_Sec_Array[8, 0] = " Eighty";    // 8      
                En_Sec_Array[8, 1] = " Eighty";    // 8      
                En_Sec_Array[9, 0] = " Ninety";     // 9      
                En_Sec_Array[9, 1] = " Ninety";     // 9      

                // المئات
                En_Thd_Array[0] = " Nine Hundred"; // 9  
                En_Thd_Array[1] = " One Hundred"; // 1  
                En_Thd_Array[2] = " Two Hundred"; // 2  
                En_Thd_Array[3] = " Three Hundred"; // 3  
                En_Thd_Array[4] = " Four Hundred"; // 4  
                En_Thd_Array[5] = " Five Hundred"; // 5  
                En_Thd_Array[6] = " Six Hundred"; // 6  
                En_Thd_Array[7] = " Seven Hundred"; // 7  
                En_Thd_Array[8] = " Eight Hundred"; // 8  
                En_Thd_Array[9] = " Nine Hundred"; // 9 

                #endregion
                // The invariant culture keeps the dot that Number_English splits on. For 2005 with
                // decimal1 2 this gives "2005.00".
                numberStr = Math.Abs(number).ToString(decimal1 == 2 ? "0.00" : "0.000", CultureInfo.InvariantCulture);
            }
            catch (Exception ex) {
                FRLogger.Error("EngTafkit", ex, "");
                FRMessageBox.Information("EngTafkit :" + ex.ToString());
                return "";
            }
            // For 2005 this returns "Two Thousand Five" followed by CurrName, because the fraction
            // "00" is skipped. For -2005 the text starts with "Minus ".
            return (number < 0 ? "Minus " : "") + Number_English(numberStr, CurrName, CurrPartName, decimal1,false);
        }

        /// <summary>
        /// Splits at the first dot, when it is past position 0, into integer digits and exactly
        /// Decimals fraction characters. For "0.25" the result is Zero, Cur_Name, And Twenty Five,
        /// then Cur_PartName.
        /// </summary>
        public static string Number_English(string Number, string Cur_Name, string Cur_PartName, int Decimals, bool Gender)
        {
            string FirstPart = "", LastPart, AfterDigit;
            AfterDigit = Number;
            int sDot = Number.IndexOf(".");
            if (sDot > 0) {
                FirstPart = Number.Substring(sDot + 1, Decimals);
                AfterDigit = Number.Substring(0, sDot);
            }
            LastPart = Get_Number_English(AfterDigit, Cur_Name, true);
            AfterDigit = "";
            if (FirstPart != "" && FirstPart != "00" && FirstPart != "000") {
                string tempStr = Get_Number_English(FirstPart, Cur_PartName, true);
                AfterDigit = " And " + tempStr;
            }

            Result = LastPart + AfterDigit;

            return Result;
        }
        /// <summary>
        /// Unlike the Arabic version, zero keeps the currency name, and groups are joined by spaces
        /// with no connecting word.
        /// </summary>
        public static string Get_Number_English(string Number, string Curr_Name, bool Gender)
        {
            string[] sNumberArr = new string[5];
            string[] sCurrNumberArr = new string[4];
            string temp, sTemp;
            int sIdx, sLen;
            for (var i = 0; i < 5; i++) {
                sNumberArr[i] = "";
            }
            for (var i = 0; i < 4; i++) {
                sCurrNumberArr[i] = "";
            }
            Result = "";
            sTemp = "";
            temp = "";
            sIdx = -1;

            // Only the exact text "0" takes this path. "00" spells no group and returns an empty
            // string without the currency name.
            if (Number == "0") {
                Result = "Zero " + Curr_Name;
                return Result;
            }

            if (Number == "") {
                Result = "";
                return Result;
            }
            temp = Number.Trim();
            sLen = temp.Length;
            sNumberArr[0] = temp;
            // This is the same right-to-left split as GetNumberArabic: "1234567" gives "567",
            // "234" and "1" at indexes 0 to 2. Only indexes 0 to 3 are spelled.
            while (sLen >= 3) {
                sLen = sLen - 3;
                sIdx = sIdx + 1;
                sNumberArr[sIdx] = temp.Substring(sLen, 3);
                temp = temp.Substring(0, sLen);
            }

            sNumberArr[sIdx + 1] = temp;
            sIdx = 0;

            for (; sIdx < 4; sIdx++) {
                if (sNumberArr[sIdx].Length > 0) {
                    sCurrNumberArr[sIdx] = Get_EngNumber(sNumberArr[sIdx], sIdx, true);
                }
            }

            for (sIdx = 3; sIdx >= 0; sIdx--) {
                if (sCurrNumberArr[sIdx].Length > 0) {
                    // Each non-empty group is wrapped in spaces, and the surplus is trimmed and
                    // collapsed below.
                    sTemp = sTemp + " " + sCurrNumberArr[sIdx] + " ";
                }
            }

            if (sTemp.Length > 0) {
                sTemp = sTemp + Curr_Name;
            }
            Result = FrxCArbTafkit.NoDoubleSpace(sTemp.Trim());
            return Result;
        }
        /// <summary>
        /// Spells one group of up to three digits. Idx 0 adds no scale word and 1 to 3 add
        /// Thousand, Million or Billion. Any other Idx returns Result as it stands.
        /// </summary>
        public static string Get_EngNumber(string S, int Idx, bool Gender)
        {
            Int32 jj;
            int[] sNum = new int[4];
 
            string[] sNumArr = new string[3];

            jj = 0;
            string temp;

            sNum[0] = 0;
            sNum[1] = -1;
            sNum[2] = -1;
            sNum[3] = -1;

            sNumArr[0] = "";
            sNumArr[1] = "";
            sNumArr[2] = "";

            // Each of these three identical steps prepends at most one zero, so "7" becomes "007".
            // After that, all three digit positions are read and none of sNum[1] to sNum[3] stays
            // -1.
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
                // Unit words get a trailing space, and the extra spaces are collapsed later by
                // NoDoubleSpace.
                sNumArr[0] = En_F_Array[sNum[1], FrxCArbTafkit.Res(true)] + " ";
            }

            jj = jj - 1;
            if (jj > 0) {
                sNum[2] = System.Convert.ToInt32(S.Substring(jj - 1, 1));
                if (sNum[2] != 0) {
                    // Both columns hold the same word, so the test on the unit word does not
                    // change the result.
                    sNumArr[1] = sNumArr[0] != "" ? En_Sec_Array[sNum[2], FrxCArbTafkit.Res(false)] : En_Sec_Array[sNum[2], FrxCArbTafkit.Res(true)];
                }
            }

            // For tens 2 to 9 the unit word, which follows the tens word, gets a further space.
            if (sNum[2] > 1 && sNumArr[0] != "") {
                sNumArr[0] = sNumArr[0] + " ";
            }
            else if (sNum[2] == 1) {
                // For 10 to 19 the unit word is replaced by the En_F_Array1 entry, so 15 gives "
                // Fifteen". The check keeps the index within the table's 0 to 9 range.
                int Num = (sNum[1] >= 0 && sNum[1] <= 9) ? sNum[1] : 0;
                sNumArr[0] = En_F_Array1[Num, FrxCArbTafkit.Res(true)];
            }

            jj = jj - 1;
            if (jj > 0) {
                sNum[3] = System.Convert.ToInt32(S.Substring(jj - 1, 1));
                if (sNum[3] != 0) {
                    sNumArr[2] = En_Thd_Array[sNum[3]];
                }
            }

            // Idx -1 stops here once a hundreds digit has been read and returns Result unchanged.
            if (Idx == -1 && sNum[3] != -1) {
                return Result;

            }
            // The hundreds word gets a separating space only when a tens or unit word follows.
            if (sNum[3] > 0) {
                if (sNumArr[0] != "" || sNumArr[1] != "") {
                    sNumArr[2] = sNumArr[2] + " ";
                }
            }
            if (Idx == -1) {
                temp = sNumArr[2] + sNumArr[0] + sNumArr[1];
                Result = (sNum[1] > 0 && sNum[2] == -1 && sNum[3] == -1) ? En_Sec_Array[sNum[1], FrxCArbTafkit.Res(true)] : temp;
            }
            else if (Idx == 0) {
                // English order puts tens before units, the reverse of the Arabic concatenation.
                // With 45, for example, " Forty" is followed by " Five ".
                Result = sNumArr[2] + sNumArr[1] + sNumArr[0];
            } else if (Idx == 1) {
                // After padding the tests for -1 never hold, so a nonzero group reaches either the
                // units-3-to-9 branch or the final one, and both put the words before " Thousand".
                // For example, "002" gives " Two  Thousand", while "000" gives an empty string
                // that Get_Number_English skips.
                if (sNum[1] == 1 && sNum[2] == -1 && sNum[3] == -1) {
                    Result = " One Thousand";
                }
                else if (sNum[1] == 2 && sNum[2] == -1 && sNum[3] == -1) {
                    Result = " Two Thousand";
                }
                else if (sNum[1] > 2 && sNum[2] == -1 && sNum[3] == -1) {
                    Result = sNumArr[0] + " Thousand";
                }
                else if (sNum[1] > 2 && sNum[2] == 0 && sNum[3] != -1) {
                    Result = sNumArr[2] + sNumArr[1] + sNumArr[0] + " Thousand";
                }
                else if (sNum[1] == 0 && sNum[2] == 1 && sNum[3] == -1) {
                    Result = sNumArr[2] + sNumArr[1] + sNumArr[0] + " Thousand";
                }
                else if (sNum[1] == 0 && sNum[2] == 0 && sNum[3] == 0) {
                    Result = sNumArr[2] + sNumArr[1] + sNumArr[0];
                }
                else {
                    Result = sNumArr[2] + sNumArr[1] + sNumArr[0] + " Thousand";
                }
            }
            else if (Idx == 2) {
                // Millions follow the same pattern. The units-3-to-9 branch appends "Million" with
                // no leading space, which the unit word's trailing space supplies.
                if (sNum[1] == 1 && sNum[2] == -1 && sNum[3] == -1) {
                    Result = " One Million";
                }
                else if (sNum[1] == 2 && sNum[2] == -1 && sNum[3] == -1) {
                    Result = "Two Million";
                }
                else if (sNum[1] > 2 && sNum[2] == -1 && sNum[3] == -1) {
                    Result = sNumArr[0] + "Million";
                }
                else if (sNum[1] > 2 && sNum[2] == 0 && sNum[3] != -1) {
                    Result = sNumArr[2] + sNumArr[1] + sNumArr[0] + "Million";
                }
                else if (sNum[1] == 0 && sNum[2] == 1 && sNum[3] == -1) {
                    Result = sNumArr[2] + sNumArr[1] + sNumArr[0] + "Million";
                }
                else if (sNum[1] == 0 && sNum[2] == 0 && sNum[3] == 0) {
                    Result = sNumArr[2] + sNumArr[1] + sNumArr[0];
                }
                else {
                    Result = sNumArr[2] + sNumArr[1] + sNumArr[0] + " Million";
                }
            }
            else if (Idx == 3) {
                // The branches testing for -1 are not reached after padding, so every billions
                // group takes the final branch and ends in " Billion".
                if (sNum[1] == 1 && sNum[2] == -1 && sNum[3] == -1) {
                    Result = "One Billion";
                }
                else if (sNum[1] == 2 && sNum[2] == -1 && sNum[3] == -1) {
                    Result = "Two Billion";
                }
                else if (sNum[1] > 2 && sNum[2] == -1 && sNum[3] == -1) {
                    Result = sNumArr[0] + "Billions";
                }
                else if (sNum[1] == 0 && sNum[2] == 1 && sNum[3] == -1) {
                    Result = sNumArr[2] + sNumArr[1] + sNumArr[0] + "Billion";
                }
                else {
                    Result = sNumArr[2] + sNumArr[1] + sNumArr[0] + " Billion";
                }
            }

            return Result;
        }
    }
}
