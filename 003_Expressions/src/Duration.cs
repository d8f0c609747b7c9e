/*
 * Represents an ISO 8601 style duration as seven separate integer units, years through seconds,
 * and parses, normalizes, prints and compares it. The constructor with an out error reads the text
 * once. It collects digits until a designator letter assigns them. ConvertValues then carries
 * excess upward: 60 seconds to a minute, 24 hours to a day, 7 days to a week, 30 days to a month
 * and 12 months to a year. Compare and the Before/After helpers compare the units
 * lexicographically, so they rely on the units being normalized as parsing leaves them. Static
 * helpers turn pairs of date strings into duration text or an age, and split or join a condition
 * text with a parenthesized duration.
 */
using System;
using System.Text.RegularExpressions;
namespace Expressions
{
    namespace DurationNS
    {
        [Serializable]
        public class Duration
        {
            /// <summary>
            /// Each unit is held separately. Parsing keeps the units within their carry limits, but
            /// the setters and the integer constructor accept any value without normalizing it.
            /// </summary>
            public int Years { get; set; }
            public int Months { get; set; }
            public int Weeks { get; set; }
            public int Days { get; set; }
            public int Hours { get; set; }
            public int Minutes { get; set; }
            public int Seconds { get; set; }
            /// <summary>
            /// IsSet defaults to true, including for the all-zero parameterless and integer
            /// constructors. Only the string constructors set it false, for empty text or text that
            /// fails to parse.
            /// </summary>
            public bool IsSet { get; set; } = true;

			public Duration()
            {
                InitializeEmpty();
            }

            /// <summary>
            /// Zeroes every unit but leaves IsSet as it is, so each caller decides IsSet
            /// separately.
            /// </summary>
            private void InitializeEmpty()
            {
                Years = 0;
                Months = 0;
                Weeks = 0;
                Days = 0;
                Hours = 0;
                Minutes = 0;
                Seconds = 0;
            }
            /// <summary>
            /// Copies the seven units. A null source gives an all-zero duration.
            /// </summary>
            public Duration(Duration copy)
            {
                if (copy == null)
                {
                    InitializeEmpty();
                    return;
                }
                Years = copy.Years;
                Months = copy.Months;
                Weeks = copy.Weeks;
                Days = copy.Days;
                Hours = copy.Hours;
                Minutes = copy.Minutes;
                Seconds = copy.Seconds;
            }
            /// <summary>
            /// Parses through the out-error constructor and keeps its units and IsSet, discarding
            /// the error. Invalid text therefore yields IsSet false instead of an exception.
            /// Example: "PT90M" ends as Hours 1 and Minutes 30.
            /// </summary>
            public Duration(string s)
            {
                if ((s == null) || (s == ""))
                {
                    InitializeEmpty();
                    IsSet = false;
                    return;
                }
                Duration temp = new Duration(s, out FormatException error);
                Years = temp.Years;
                Months = temp.Months;
                Weeks = temp.Weeks;
                Days = temp.Days;
                Hours = temp.Hours;
                Minutes = temp.Minutes;
                Seconds = temp.Seconds;
                IsSet = temp.IsSet;
            }

            /// <summary>
            /// Parses text such as "P1Y2M3DT4H", in either letter case, into the units and then
            /// normalizes them. On failure errorOut holds a FormatException, IsSet stays false, and
            /// units parsed before the bad character keep their values. Null or empty text gives no
            /// error but also leaves IsSet false.
            /// </summary>
            public Duration(string s, out FormatException errorOut)
            {
                IsSet = false;
                // The exception is built up front so that every failure branch returns the same
                // message naming the input.
                FormatException formatError = new FormatException("String format error for the interval " + s + ". Check https://en.wikipedia.org/wiki/ISO_8601#Durations for more informations.");
                Years = 0;
                Months = 0;
                Weeks = 0;
                Days = 0;
                Hours = 0;
                Minutes = 0;
                Seconds = 0;
                //Only empty string is valid for empty values
                if ((s == null) || (s == ""))
                {
                    errorOut = null;
                    return;
                }
                // Only the presence of a leading P is checked here; the loop checks its position
                // again.
                if (!s.ToLower().StartsWith("p"))
                {
                    errorOut = formatError;
                    return;
                }
                // -1 marks that no digits are pending. A designator that arrives while this is -1
                // has no number and is rejected.
                int numberValue = -1;
                // Becomes false at T. It decides whether M means months or minutes, and which
                // designators are allowed.
                bool inDatePart = true;
                for (int i = 0; i < s.Length; i++)
                {
                    if (Char.IsDigit(s[i]))
                    {
                        // Digits accumulate in base 10, so "P12D" holds 1 and then 12 before D
                        // assigns it.
                        if (numberValue == -1)
                            numberValue = (int)Char.GetNumericValue(s[i]);
                        else
                            numberValue = numberValue * 10 + (int)Char.GetNumericValue(s[i]);
                    }
                    else
                    {
                        if ((Char.ToLower(s[i]) == 'p'))
                        {
                            // P is accepted only as the very first character, before any digits.
                            if ((i != 0) || (numberValue != -1))
                            {
                                errorOut = formatError;
                                return;
                            }
                        }
                        else if ((Char.ToLower(s[i]) == 'y'))
                        {
                            // Each designator must follow any larger unit and precede any smaller
                            // one, and may carry a non-zero value only once. "P1D1Y" fails because
                            // Days is already set when Y arrives.
                            if ((Years != 0)
                                || (Months > 0)
                                || (Weeks > 0)
                                || (Days > 0)
                                || (Hours > 0)
                                || (Minutes > 0)
                                || (Seconds > 0)
                                || (!inDatePart)
                                || (numberValue == -1))
                            {
                                errorOut = formatError;
                                return;
                            }
                            // Resetting numberValue makes the next designator require its own
                            // digits.
                            Years = numberValue;
                            numberValue = -1;



                        }
                        else if ((Char.ToLower(s[i]) == 'm') && (inDatePart))
                        {
                            if ((Months != 0)
                                || (Weeks > 0)
                                || (Days > 0)
                                || (Hours > 0)
                                || (Minutes > 0)
                                || (Seconds > 0)
                                || (!inDatePart)
                                || (numberValue == -1))
                            {
                                errorOut = formatError;
                                return;
                            }
                            Months = numberValue;
                            numberValue = -1;
                        }
                        else if ((Char.ToLower(s[i]) == 'w'))
                        {
                            if ((Weeks != 0)
                                || (Days > 0)
                                || (Hours > 0)
                                || (Minutes > 0)
                                || (Seconds > 0)
                                || (!inDatePart)
                                || (numberValue == -1))
                            {
                                errorOut = formatError;
                                return;
                            }
                            Weeks = numberValue;
                            numberValue = -1;
                        }
                        else if ((Char.ToLower(s[i]) == 'd'))
                        {
                            if ((Days != 0)
                                || (Hours > 0)
                                || (Minutes > 0)
                                || (Seconds > 0)
                                || (!inDatePart)
                                || (numberValue == -1))
                            {
                                errorOut = formatError;
                                return;
                            }
                            Days = numberValue;
                            numberValue = -1;
                        }
                        else if ((Char.ToLower(s[i]) == 't'))
                        {
                            // T may appear once, and only between designators rather than right
                            // after digits, so "P1T2H" fails.
                            if ((!inDatePart) || (numberValue != -1))
                            {
                                errorOut = formatError;
                                return;
                            }
                            inDatePart = false;
                        }
                        else if ((Char.ToLower(s[i]) == 'h'))
                        {
                            // Time designators require inDatePart to be false, so "P2H" without a
                            // T fails.
                            if ((Hours != 0)
                                || (Minutes > 0)
                                || (Seconds > 0)
                                || (inDatePart)
                                || (numberValue == -1))
                            {
                                errorOut = formatError;
                                return;
                            }
                            Hours = numberValue;
                            numberValue = -1;
                        }
                        else if ((Char.ToLower(s[i]) == 'm') && (!inDatePart))
                        {
                            if ((Minutes != 0)
                                || (Seconds > 0)
                                || (inDatePart)
                                || (numberValue == -1))
                            {
                                errorOut = formatError;
                                return;
                            }
                            Minutes = numberValue;
                            numberValue = -1;
                        }
                        else if ((Char.ToLower(s[i]) == 's') && (!inDatePart))
                        {
                            // S before T never reaches this branch and fails in the final else.
                            // Here only a repeated value or missing digits make it fail.
                            if ((Seconds != 0)
                                || (numberValue == -1))
                            {
                                errorOut = formatError;
                                return;
                            }
                            Seconds = numberValue;
                            numberValue = -1;
                        }
                        else
                        {
                            // Any other character fails, including a decimal point or a sign, so
                            // fractional text such as "PT1.5S" is rejected.
                            errorOut = formatError;
                            return;
                        }
                    }
                }
                // Digits with no designator after them are a format error.
                if (numberValue != -1)
                {
                    errorOut = formatError;
                    return;
                }
                // Normalization runs only after the whole string has been accepted.
                ConvertValues();
                errorOut = null;
                IsSet = true;
            }

            /// <summary>
            /// Each carry step calls the steps for the larger units again after carrying, so one
            /// call can ripple seconds all the way up. Example: "PT86400S" becomes 1440 minutes,
            /// then 24 hours, then 1 day, giving "P1D".
            /// </summary>
            private void ConvertValues()
            {
                ConvertValuesMonths();
                ConvertValuesWeeks();
                ConvertValuesDays();
                ConvertValuesHours();
                ConvertValuesMinutes();
                ConvertValuesSeconds();
            }
            /// <summary>
            /// Example: 26 months become 2 years and 2 months.
            /// </summary>
            private void ConvertValuesMonths()
            {
                if (Months >= 12)
                {
                    Years += (Months / 12);
                    Months = (Months % 12);
                }
            }

            /// <summary>
            /// Weeks are converted through days at 30 days per month. Example: 5 weeks are 35 days,
            /// giving 1 month, 0 weeks and 5 extra days.
            /// </summary>
            private void ConvertValuesWeeks()
            {
                if (Weeks > 4)
                {
                    int combineDays = (Weeks * 7);
                    Months += (combineDays / 30);
                    int remainingDays = (combineDays % 30);
                    Weeks = (remainingDays / 7);
                    Days += (remainingDays % 7);
                    ConvertValuesMonths();
                    ConvertValuesDays();
                }
                // Four weeks plus two days make the 30 days of a month, so "P4W3D" becomes
                // "P1M1D". Four weeks with fewer than 2 days stay as they are.
                if ((Weeks == 4) && (Days >= 2))
                {
                    Months += 1;
                    Weeks = 0;
                    Days -= 2;
                    ConvertValuesMonths();
                }
            }
            /// <summary>
            /// Seven or more days become weeks, which may then cascade into months and years.
            /// </summary>
            private void ConvertValuesDays()
            {
                if (Days >= 7)
                {
                    Weeks += (Days / 7);
                    Days = (Days % 7);
                    ConvertValuesWeeks();
                }
            }
            private void ConvertValuesHours()
            {
                if (Hours >= 24)
                {
                    Days += (Hours / 24);
                    Hours = (Hours % 24);
                    ConvertValuesDays();
                }
            }
            private void ConvertValuesMinutes()
            {
                if (Minutes >= 60)
                {
                    Hours += (Minutes / 60);
                    Minutes = (Minutes % 60);
                    ConvertValuesHours();
                }
            }
            private void ConvertValuesSeconds()
            {
                if (Seconds >= 60)
                {
                    Minutes += (Seconds / 60);
                    Seconds = (Seconds % 60);
                    ConvertValuesMinutes();
                }
            }
            /// <summary>
            /// Writes only non-zero units, in designator order, and adds T only when a time unit is
            /// present. An all-zero duration prints as "P", which the parser reads back as zero
            /// with IsSet true.
            /// </summary>
            public override String ToString()
            {
                String durString = "P";
                if (Years != 0)
                    durString += Years.ToString() + "Y";
                if (Months != 0)
                    durString += Months.ToString() + "M";
                if (Weeks != 0)
                    durString += Weeks.ToString() + "W";
                if (Days != 0)
                    durString += Days.ToString() + "D";
                if ((Hours != 0) || (Minutes != 0) || (Seconds != 0))
                    durString += "T";
                if (Hours != 0)
                    durString += Hours.ToString() + "H";
                if (Minutes != 0)
                    durString += Minutes.ToString() + "M";
                if (Seconds != 0)
                    durString += Seconds.ToString() + "S";
                return durString;
            }

            /// <summary>
            /// Stores the values as given, with IsSet true and no normalization. So new Duration(0,
            /// 14) keeps 14 months, while parsing "P14M" gives 1 year and 2 months. Compare ranks
            /// the first of these as smaller.
            /// </summary>
            public Duration(int years = 0, int months = 0, int weeks = 0, int days = 0, int hours = 0, int minutes = 0, int seconds = 0)
            {
                Years = years;
                Months = months;
                Weeks = weeks;
                Days = days;
                Hours = hours;
                Minutes = minutes;
                Seconds = seconds;
            }
            /// <summary>
            /// Compares unit by unit from years down and returns -1 or 1 at the first difference,
            /// or 0 if all units match. It returns 9 when either side is null or all zero; the
            /// Before/After helpers avoid that case by checking IsEmpty first. Example: P1Y against
            /// P13M (parsed as 1 year 1 month) gives -1.
            /// </summary>
            public static int Compare(Duration t1, Duration t2)
            {
                if ((t1 == null) || (t2 == null) || (t1.IsEmpty()) || (t2.IsEmpty()))
                    return 9;
                if (t1.Years < t2.Years)
                    return -1;
                else if (t1.Years > t2.Years)
                    return 1;
                if (t1.Months < t2.Months)
                    return -1;
                else if (t1.Months > t2.Months)
                    return 1;
                if (t1.Weeks < t2.Weeks)
                    return -1;
                else if (t1.Weeks > t2.Weeks)
                    return 1;
                if (t1.Days < t2.Days)
                    return -1;
                else if (t1.Days > t2.Days)
                    return 1;
                if (t1.Hours < t2.Hours)
                    return -1;
                else if (t1.Hours > t2.Hours)
                    return 1;
                if (t1.Minutes < t2.Minutes)
                    return -1;
                else if (t1.Minutes > t2.Minutes)
                    return 1;
                if (t1.Seconds < t2.Seconds)
                    return -1;
                else if (t1.Seconds > t2.Seconds)
                    return 1;
                return 0;
            }

            /// <summary>
            /// Looks only at the units, so a parsed zero such as "P0D" and an unset duration both
            /// count as empty.
            /// </summary>
            public bool IsEmpty()
            {
                if
                (
                    (Years == 0) &&
                    (Months == 0) &&
                    (Weeks == 0) &&
                    (Days == 0) &&
                    (Hours == 0) &&
                    (Minutes == 0) &&
                    (Seconds == 0)
                )
                {
                    return true;
                }
                return false;
            }

            public bool OnlyDaysSet()
            {
                if
                (
                    (Years == 0) &&
                    (Months == 0) &&
                    (Weeks == 0) &&
                    (Days != 0) &&
                    (Hours == 0) &&
                    (Minutes == 0) &&
                    (Seconds == 0)
                )
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// If either side is empty, these helpers return false. When both sides hold only days,
            /// the day counts are compared directly; otherwise the lexicographic Compare decides.
            /// </summary>
            public bool BeforeOrEqualDuration(Duration t)
            {
                if ((IsEmpty()) || (t.IsEmpty()))
                    return false;
                if (OnlyDaysSet() && t.OnlyDaysSet())
                    return Days <= t.Days;
                return Duration.Compare(this, t) <= 0;
            }
            public bool BeforeDuration(Duration t)
            {
                if ((IsEmpty()) || (t.IsEmpty()))
                    return false;
                if (OnlyDaysSet() && t.OnlyDaysSet())
                    return Days < t.Days;
                return Duration.Compare(this, t) < 0;
            }
            public bool AfterDuration(Duration t)
            {
                if ((IsEmpty()) || (t.IsEmpty()))
                    return false;
                if (OnlyDaysSet() && t.OnlyDaysSet())
                    return Days > t.Days;
                return Duration.Compare(this, t) > 0;
            }
            public bool AfterOrEqualDuration(Duration t)
            {
                if ((IsEmpty()) || (t.IsEmpty()))
                    return false;
                if (OnlyDaysSet() && t.OnlyDaysSet())
                    return Days >= t.Days;
                return Duration.Compare(this, t) >= 0;
            }
            /// <summary>
            /// DateTime.Parse uses the current culture and throws on text it cannot read. Equal
            /// dates count as a valid interval.
            /// </summary>
            public static bool IsValidInterval(string DateBirth, string DateDeath)
            {
                DateTime dBirth = DateTime.Parse(DateBirth);
                DateTime dDeath = DateTime.Parse(DateDeath);
                return dBirth <= dDeath;
            }

            /// <summary>
            /// Approximates the elapsed time with average year and month lengths. Example: 400 days
            /// give 1 year with 365 days removed, leaving 35; then 1 month with 30 removed; then 5
            /// days, so "P1Y1M5D". Date units are written only for a positive day count. Hours,
            /// minutes and seconds come straight from the TimeSpan components.
            /// </summary>
            public static string GetInterval(string DateBirth, string DateDeath)
            {
                string returnPeriod = "P";
                DateTime dBirth = DateTime.Parse(DateBirth);
                DateTime dDeath = DateTime.Parse(DateDeath);
                TimeSpan ts = dDeath - dBirth;
                if (ts.Days > 0)
                {
                    int days = ts.Days;
                    int years = (int)(days / 365.25);
                    if (years > 0)
                        returnPeriod += years.ToString() + "Y";
                    days -= (int)(years * 365.25);
                    int months = (int)(days / 30.4375);
                    if (months > 0)
                        returnPeriod += months.ToString() + "M";
                    days -= (int)(months * 30.4375);
                    int weeks = (int)(days / 7.0);
                    if (weeks > 0)
                        returnPeriod += weeks.ToString() + "W";
                    days -= (int)(weeks * 7);
                    if (days > 0)
                        returnPeriod += days.ToString() + "D";
                }
                if ((ts.Hours != 0) || (ts.Minutes != 0) || (ts.Seconds != 0))
                {
                    returnPeriod += "T";
                    if (ts.Hours != 0)
                        returnPeriod += ts.Hours.ToString() + "H";
                    if (ts.Minutes != 0)
                        returnPeriod += ts.Minutes.ToString() + "M";
                    if (ts.Seconds != 0)
                        returnPeriod += ts.Seconds.ToString() + "S";
                }
                return returnPeriod;
            }

            /// <summary>
            /// Exact calendar difference in years, months and days. The time of day is ignored and
            /// the dates are put in order first. Borrowed days are counted from the birth date moved
            /// forward by the whole months.
            /// </summary>
            public static string GetPreciseInterval(string dateBirth, string dateDeath)
            {
                DateTime dBirth = DateTime.Parse(dateBirth);
                DateTime dDeath = DateTime.Parse(dateDeath);
                if (dBirth > dDeath) {
                    DateTime temp = dBirth;
                    dBirth = dDeath;
                    dDeath = temp; 
                }

                // Example: 2020-01-15 to 2020-03-10 gives months 2 and days -5, then months 1 and
                // days from 2020-02-15 to 2020-03-10 = 24.
                int years = dDeath.Year - dBirth.Year;
                int months = dDeath.Month - dBirth.Month;
                int days = dDeath.Day - dBirth.Day;

                if (days < 0)
                {
                    months--;
                    days = (dDeath.Date - dBirth.Date.AddMonths(years * 12 + months)).Days;
                }
                // If months is still negative, for example -10 after a day borrow, one year is
                // taken off and months becomes 2.
                if (months < 0)
                {
                    years--;
                    months += 12;
                }

                // Weeks are never written, and equal dates give just "P". Days can reach 30 here;
                // the parser later folds them into weeks.
                string returnPeriod = "P";
                if (years > 0) returnPeriod += $"{years}Y";
                if (months > 0) returnPeriod += $"{months}M";
                if (days > 0) returnPeriod += $"{days}D";
                return returnPeriod;
            }

            /// <summary>
            /// Uses 365.25-day years and 30.4375-day months, the same averages as GetInterval. So
            /// "P1D" gives 86400 and "P1M" gives 2629800.
            /// </summary>
            public double ToTotalSeconds()
            {
                return 0.0 + (Years * 365.25 * 24 * 60 * 60) + (Months * 30.4375 * 24 * 60 * 60) + (Weeks * 7 * 24 * 60 * 60) + (Days * 24 * 60 * 60) + (Hours * 60 * 60) + (Minutes * 60) + (Seconds);
            }

            /// <summary>
            /// Subtracts one when the birthday has not yet come round in the final year. Birth on
            /// the 15th of June and death on the 14th of June twenty years later gives 19.
            /// </summary>
            public static int GetAge(string DateBirth, string DateDeath)
            {
                DateTime dBirth = DateTime.Parse(DateBirth);
                DateTime dDeath = DateTime.Parse(DateDeath);
                int age = dDeath.Year - dBirth.Year;
                if (dBirth.Date > dDeath.AddYears(-age))
                    age--;
                return age;
            }

            /// <summary>
            /// The lazy pattern matches the shortest text between a "(" and the next ")", so any
            /// parenthesized part counts, even an empty one.
            /// </summary>
            public static bool HasConditionDuration(string combined)
            {
                if (combined == null)
                {
                    return false;
                }
                Regex cDuration = new Regex(@"(?<=\()(.*?)(?=\))", RegexOptions.IgnoreCase);
                Match match = cDuration.Match(combined);
                return match.Success;
            }

            /// <summary>
            /// Only the first parenthesized part is returned, trimmed. Example: "Fever (P2D)"
            /// yields "P2D".
            /// </summary>
            public static string GetDurationFromPart2Condition(string combined)
            {
                if (combined == null)
                {
                    return "";
                }
                Regex cleanDuration = new Regex(@"(?<=\()(.*?)(?=\))", RegexOptions.IgnoreCase);
                Match durationMatch = cleanDuration.Match(combined);
                if (!durationMatch.Success)
                    return "";
                return durationMatch.Value.Trim();
            }

            /// <summary>
            /// Takes the text before the first "(" that is followed later by a ")", so "Fever
            /// (P2D)" gives "Fever". Without a parenthesized part, the whole text is returned
            /// trimmed.
            /// </summary>
            public static string GetCleanConditionFromPart2ConditionDuration(string combined)
            {
                if (combined == null)
                {
                    return "";
                }
                Regex cleanDuration = new Regex(@"(?<=\()(.*?)(?=\))", RegexOptions.IgnoreCase);
                Regex cleanCondition = new Regex(@".+?(?=\(.*\)|$)", RegexOptions.IgnoreCase);
                Match durationDataMatch = cleanDuration.Match(combined);
                Match cleanConditionMatch = cleanCondition.Match(combined);
                if (!durationDataMatch.Success)
                    return combined.Trim();
                return cleanConditionMatch.Value.Trim();
            }

            /// <summary>
            /// Reverses the two splitters above: "Fever" and "P2D" give "Fever (P2D)". A null or
            /// empty duration returns the condition trimmed, or null when the condition is null.
            /// </summary>
            public static string GetConditionWithDuration(string condition, string duration)
            {
                if ((duration != null) && (duration.Length > 0))
                {
                    return (condition + " (" + duration + ")").Trim();
                }
                return condition?.Trim();
            }
        }
    }
}
