/*
 * Converts between ISO 8601–style duration text such as "P3Y" or "PT12H" and a number plus a unit
 * name, in both directions. The two readers scan the text the same way: they skip letters until
 * digits appear, then stop at the first letter after those digits. That letter gives the unit, and
 * the digits before it give the value. DurationToStandard builds the text back from a number and a
 * unit name. DeepClone copies an object through JSON.
 */
using System;
using DorisRuleEngine.DeathCertificate.Standard;

namespace DCComponents
{
    public static class Utils
    {
        /// <summary>
        /// Returns the number before the first unit letter. For "P3Y", P is skipped because no
        /// digit has been seen yet, 3 sets res to 3, and Y returns 3. For "PT12H", the digits build
        /// 1 and then 12, and H returns 12. The result is 0 for empty input, for any character that
        /// is neither a digit nor a letter in the tested ranges, and for text that ends without a
        /// unit letter.
        /// </summary>
        public static int DurationFromStandardGetValue(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }

            int res = -1;
            foreach (char c in s)
            {
                // The upper bounds are exclusive, so 'Z' and 'z' fall through to the final else
                // branch.
                if ((c >= 'A' && c < 'Z') || (c >= 'a' && c < 'z'))
                {
                    if (res != -1)
                    {
                        return res;
                    }
                }
                else if (c >= '0' && c <= '9')
                {
                    if (res == -1)
                    {
                        res = int.Parse(c.ToString());
                    }
                    else
                    {
                        // Shifts the running value one decimal place, so "45" gives 4 and then
                        // 4*10+5 = 45.
                        res = res * 10 + int.Parse(c.ToString());
                    }
                }
                else
                {
                    return 0;
                }
            }

            // Reached when the text ends right after its digits or has none, as in "P5" or "P".
            return 0;
        }
        /// <summary>
        /// Scans like DurationFromStandardGetValue, but returns the unit name of the first letter
        /// after the digits. A 'T' seen earlier marks the time part, which decides between months
        /// and minutes: "P5M" gives "Months" and "PT5M" gives "Minutes". Failures return the string
        /// "null", not a null reference.
        /// </summary>
        public static string DurationFromStandardGetType(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "null";
            }

            int res = -1;
            bool isPeriod = true;
            foreach (char c in s)
            {
                if ((c >= 'A' && c < 'Z') || (c >= 'a' && c < 'z'))
                {
                    if (c == 'T')
                    {
                        isPeriod = false;
                    }
                    if (res != -1)
                    {
                        return GetTypeFromChar(c, isPeriod);
                    }       
                }
                else if (c >= '0' && c <= '9')
                {
                    if (res == -1)
                    {
                        res = int.Parse(c.ToString());
                    }
                    else
                    {
                        res = res * 10 + int.Parse(c.ToString());
                    }
                }
                else
                {
                    return "null";
                }
            }

            return "null";
        }

        /// <summary>
        /// Y, W, D, H and S map the same way in either part, and only M depends on isPeriod; any
        /// other letter gives "null".
        /// </summary>
        public static string GetTypeFromChar(char c, bool isPeriod)
        {
            if (c == 'Y')
            {
                return "Years";
            }
            else if (c == 'M' & isPeriod)
            {
                return "Months";
            }
            else if (c == 'W')
            {
                return "Weeks";
            }
            else if (c == 'D')
            {
                return "Days";
            }
            else if (c == 'H')
            {
                return "Hours";
            }
            else if (c == 'M' && !isPeriod)
            {
                return "Minutes";
            }
            else if (c == 'S')
            {
                return "Seconds";
            }


            return "null";
        }

        /// <summary>
        /// Inverse of the two readers: 12 with "Hours" gives "PT12H", which reads back as 12 and
        /// "Hours". Date units take the P prefix and time units take PT, so Months and Minutes both
        /// end in M yet stay distinct. "Unknown", "null" or any other name gives an empty string,
        /// which the readers turn into 0 and "null".
        /// </summary>
        public static string DurationToStandard(int value, string type)
        {
            if (type == "Unknown" || type == "null")
            {
                return "";
            }
            if (type == "Years")
            {
                return "P" + value.ToString() + "Y";
            }
            else if (type == "Months")
            {
                return "P" + value.ToString() + "M";
            }
            else if (type == "Weeks")
            {
                return "P" + value.ToString() + "W";
            }
            else if (type == "Days")
            {
                return "P" + value.ToString() + "D";
            }
            else if (type == "Hours")
            {
                return "PT" + value.ToString() + "H";
            }
            else if (type == "Minutes")
            {
                return "PT" + value.ToString() + "M";
            }
            else if (type == "Seconds")
            {
                return "PT" + value.ToString() + "S";
            }

            return "";
        }


        /// <summary>
        /// Copies by serializing to JSON and reading it back, so the copy shares no references with
        /// obj. It holds only what System.Text.Json writes and reads, by default public properties.
        /// Indenting only changes the intermediate text.
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            var options = new System.Text.Json.JsonSerializerOptions { WriteIndented = true };
            return System.Text.Json.JsonSerializer.Deserialize<T>(System.Text.Json.JsonSerializer.Serialize(obj, options), options);
        }
    }

    
}
