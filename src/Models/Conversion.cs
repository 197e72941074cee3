/*
 * Converts between plain numbers and short text values carrying a one-letter scale suffix (k, M or
 * m), and rounds values to a set count of significant digits. Parsing goes from ConvertValue to
 * GetPrefix and GetNumber, which split the suffix off and scale the number. Formatting goes from
 * AddPrefix to RoundToSignificantDigits, which picks a suffix from the count of integer characters
 * and pads short results with zeros. CheckValidPrefix tells suffixed text from plain numbers, and
 * CheckMinPrefixVal keeps milli values at or above 1. All members are static and share only the
 * AllowablePrefix list.
 */
using System;

namespace DiffAmpCalc.Models
{
    public class Conversion
    {
        /// <summary>
        /// Suffixes are matched case-sensitively against the last character only, so "M" means
        /// times 10^6 and "m" means times 10^-3.
        /// </summary>
        private static char[] AllowablePrefix = { 'k', 'M', 'm' };

        /// <summary>
        /// Scales the number before the suffix by its power of ten, so "4.7k" gives 4.7 × 10^3 =
        /// 4700. Text with no suffix is multiplied by 10^0, and empty text yields 0.
        /// </summary>
        public static double ConvertValue(string val)
        {
            double exp = 0;
            double num = GetNumber(val);
            switch (GetPrefix(val))
            {
                case "k":
                    exp = 3;
                    break;
                case "M":
                    exp = 6;
                    break;
                case "m":
                    exp = -3;
                    break;
            }

            num = num * (Math.Pow(10, exp));
            return num;
        }

        /// <summary>
        /// Raises val to 1 when check contains "m" and val is below 1, so 0.5 becomes 1. Any other
        /// check text returns val unchanged.
        /// </summary>
        public static double CheckMinPrefixVal(string check, double val)
        {
            double checkVal = val;
            if (check.IndexOf("m") > -1)
            {
                if (checkVal < 1)
                {
                    checkVal = 1;
                }
            }

            return checkVal;
        }

        /// <summary>
        /// Input that parses as a number is rewritten with a suffix chosen by its count of integer
        /// characters (4 to 6 gives k, 7 to 9 gives M) and rounded to three significant digits.
        /// Numeric text with an integer part of "0" or empty becomes milli. Non-numeric text passes
        /// through, except that valid milli values are raised to at least 1.
        /// </summary>
        public static string AddPrefix(string val)
        {
            string strPotentialVal = "";
            string potentialStr = val;
            string potentialOrgStr = val;
            int intDecimalPlacePos = 0;
            // The length counts every character of the text, including a leading minus sign.
            strPotentialVal = val.Length.ToString();

            if (double.TryParse(potentialStr, out double potentialDouble) == true)
            {
                if (potentialOrgStr.IndexOf(".") == -1)
                {
                    // The decimal point goes after 1, 2 or 3 digits so the mantissa fits the
                    // suffix: "4700" becomes "4.700" plus "k", and "47000000" becomes "47.000000"
                    // plus "M". Other lengths are only rounded, with no suffix.
                    switch (strPotentialVal)
                    {
                        case "4":
                            potentialStr = potentialStr.Substring(0, 1) + "." + potentialStr.Substring(1);

                            potentialStr = RoundToSignificantDigits(potentialStr, 3) + "k";
                            break;
                        case "5":
                            potentialStr = potentialStr.Substring(0, 2) + "." + potentialStr.Substring(2);

                            potentialStr = RoundToSignificantDigits(potentialStr, 3) + "k";
                            break;
                        case "6":
                            potentialStr = potentialStr.Substring(0, 3) + "." + potentialStr.Substring(3);

                            potentialStr = RoundToSignificantDigits(potentialStr, 3) + "k";
                            break;
                        case "7":
                            potentialStr = potentialStr.Substring(0, 1) + "." + potentialStr.Substring(1);

                            potentialStr = RoundToSignificantDigits(potentialStr, 3) + "M";
                            break;
                        case "8":
                            potentialStr = potentialStr.Substring(0, 2) + "." + potentialStr.Substring(2);

                            potentialStr = RoundToSignificantDigits(potentialStr, 3) + "M";
                            break;
                        case "9":
                            potentialStr = potentialStr.Substring(0, 3) + "." + potentialStr.Substring(3);

                            potentialStr = RoundToSignificantDigits(potentialStr, 3) + "M";
                            break;
                        default:
                            potentialStr = RoundToSignificantDigits(potentialStr, 3);
                            break;
                    }
                }
                else
                {
                    // An integer part of "0" or empty, as in "0.25" or ".25", means the value is
                    // below 1.
                    if (potentialOrgStr.Split(char.Parse("."))[0] == "0" || potentialOrgStr.Split(char.Parse("."))[0] == "")
                    {
                        //if number less than 1 then add m
                        potentialStr = CheckMinPrefixVal("m", double.Parse(val) * (Math.Pow(10, 3d))).ToString();
                        // The value was scaled by 10^3 and raised to at least 1 on the line above.
                        // "0.25" gives 250 and then "250m", while "0.0001" gives 0.1, which is
                        // clamped to 1 and becomes "1.00m".
                        potentialStr = RoundToSignificantDigits(potentialStr, 3) + "m";
                    }
                    else
                    {
                        // For a decimal with an integer part of 1 or more, only the integer digits
                        // pick the case. The point is removed and reinserted after 1, 2 or 3
                        // digits, so "4700.5" becomes "4.7005" before rounding and then gets "k".
                        intDecimalPlacePos = val.IndexOf(".");
                        strPotentialVal = val.Split(char.Parse("."))[0].Length.ToString();
                        potentialStr = potentialStr.Remove(intDecimalPlacePos, 1);

                        switch (strPotentialVal)
                        {
                            case "4":
                                potentialStr = potentialStr.Substring(0, 1) + "." + potentialStr.Substring(1);

                                potentialStr = RoundToSignificantDigits(potentialStr, 3) + "k";
                                break;
                            case "5":
                                potentialStr = potentialStr.Substring(0, 2) + "." + potentialStr.Substring(2);

                                potentialStr = RoundToSignificantDigits(potentialStr, 3) + "k";
                                break;
                            case "6":
                                potentialStr = potentialStr.Substring(0, 3) + "." + potentialStr.Substring(3);

                                potentialStr = RoundToSignificantDigits(potentialStr, 3) + "k";
                                break;
                            case "7":
                                potentialStr = potentialStr.Substring(0, 1) + "." + potentialStr.Substring(1);

                                potentialStr = RoundToSignificantDigits(potentialStr, 3) + "M";
                                break;
                            case "8":
                                potentialStr = potentialStr.Substring(0, 2) + "." + potentialStr.Substring(2);

                                potentialStr = RoundToSignificantDigits(potentialStr, 3) + "M";
                                break;
                            case "9":
                                potentialStr = potentialStr.Substring(0, 3) + "." + potentialStr.Substring(3);

                                potentialStr = RoundToSignificantDigits(potentialStr, 3) + "M";
                                break;
                            default:
                                // The default case rounds the untouched input, not the copy with
                                // its point removed.
                                potentialStr = RoundToSignificantDigits(val, 3);
                                break;

                        }

                    }
                }
            }
            else
            {
                // Text that isn't a plain number is returned unchanged unless it is a valid
                // suffixed value containing "m". In that case the number before "m" is raised to
                // at least 1, so "0.5m" becomes "1m".
                if (CheckValidPrefix(potentialStr) == true)
                {
                    if (potentialStr.IndexOf("m") > -1)
                    {
                        potentialStr = potentialStr.Split(char.Parse("m"))[0];
                        potentialStr = CheckMinPrefixVal("m", double.Parse(potentialStr)).ToString();
                        potentialStr = potentialStr + "m";
                    }
                }
            }

            return potentialStr;
        }

        /// <summary>
        /// Splits at the first occurrence of the suffix character and parses the part before it, so
        /// "10k" gives 10. Empty text gives 0, and text that doesn't parse makes double.Parse
        /// throw.
        /// </summary>
        public static double GetNumber(string val)
        {
            double returnVal = 0;
            string prefixQualifier = GetPrefix(val);
            if (prefixQualifier != "")
            {
                returnVal = double.Parse(val.Split(Convert.ToChar(prefixQualifier))[0]);
            }
            else
            {
                if (val != "")
                {
                    returnVal = double.Parse(val);
                }

            }
            return returnVal;
        }

        /// <summary>
        /// Returns the suffix matching the last character, or "" for empty text or no match. At
        /// most one entry can match, since each compares the same single character.
        /// </summary>
        public static string GetPrefix(string val)
        {
            string prefix = "";
            for (int i = 0; i < AllowablePrefix.Length; i++)
            {
                if (val != "" && val.Substring(val.Length - 1) == AllowablePrefix[i].ToString())
                {
                    prefix = AllowablePrefix[i].ToString();
                }
            }
            return prefix;
        }

        /// <summary>
        /// True only for non-empty text other than "Hi-Z" that is not a plain number, ends in an
        /// allowed suffix, has a parseable number before it, and contains the suffix character
        /// once. "4.7kk" splits into three pieces and fails.
        /// </summary>
        public static bool CheckValidPrefix(string val)
        {
            bool checkVal = false;
            double tstDbl;
            if (val != "Hi-Z" && val != "" && double.TryParse(val, out tstDbl) == false)
            {
                if (GetPrefix(val) != "")
                {
                    if (double.TryParse(val.Split(Convert.ToChar(GetPrefix(val)))[0], out tstDbl) == true)
                    {
                        if (val.Split(Convert.ToChar(GetPrefix(val))).Length < 3) //Don't allow for double prefix
                        {
                            checkVal = true;
                        }
                    }
                }
            }
            return checkVal;
        }

        /// <summary>
        /// Returns val untouched when it doesn't parse. Otherwise it rounds to the given number of
        /// significant digits by dividing by the power of ten just above the value, rounding, and
        /// scaling back.
        /// </summary>
        public static string RoundToSignificantDigits(string val, int digits)
        {
            string potentialStr = val;
            if (double.TryParse(val, out double d) == true)
            {
                string roundedVal = Math.Round(Convert.ToDouble(val), digits - 1).ToString();
                double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(double.Parse(roundedVal)))) + 1);
                potentialStr = (scale * Math.Round(double.Parse(roundedVal) / scale, digits)).ToString();
                // Zero makes Log10 give negative infinity, scale 0 and 0/0 NaN, so the first
                // rounded value is used instead.
                potentialStr = ((potentialStr == "NaN") ? roundedVal : potentialStr);

                // This length ignores a minus sign but counts the decimal point. Results shorter
                // than digits get one or two zero places, so "5" becomes "5.00" and zero becomes
                // "0.00".
                int vallength = ((potentialStr.IndexOf("-") == -1) ? potentialStr.Length : potentialStr.Length - 1);
                if (vallength < digits)
                {
                    switch (digits - vallength)
                    {
                        case 1:
                            potentialStr = string.Format("{0:0.0}", Convert.ToDouble(potentialStr));
                            break;
                        case 2:
                            potentialStr = string.Format("{0:0.00}", Convert.ToDouble(potentialStr));
                            break;
                    }



                }
                else
                {
                    if (potentialStr.IndexOf(".") != -1)
                    {
                        // Here the decimal point is left out of the count, so "4.7" counts 2
                        // digits and is formatted with one decimal place.
                        int vallength1 = potentialStr.Split(char.Parse("."))[0].Length + potentialStr.Split(char.Parse("."))[1].Length;
                        vallength1 = ((potentialStr.IndexOf("-") == -1) ? vallength1 : vallength1 - 1);

                        if (vallength1 < digits)
                        {
                            switch (digits - vallength1)
                            {
                                case 1:
                                    potentialStr = string.Format("{0:0.0}", Convert.ToDouble(potentialStr));
                                    break;
                                case 2:
                                    potentialStr = string.Format("{0:0.00}", Convert.ToDouble(potentialStr));
                                    break;
                            }
                        }
                    }
                }
            }

            return potentialStr;
        }


    }
}
