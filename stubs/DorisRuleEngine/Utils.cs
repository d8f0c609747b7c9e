// Stand-in for DorisRuleEngine.Utils of the rule-engine library (not served here): string helpers
// and the ANACoD export.
using Expressions.DurationNS;
using System.Text;

namespace DorisRuleEngine.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// The whole number in the text, else null.
        /// </summary>
        public static int? ParseInt(this string text)
        {
            return int.TryParse(text?.Trim(), out int value) ? value : null;
        }

        /// <summary>
        /// Splits at each separator that is not inside double quotes; the quotes are kept.
        /// </summary>
        public static List<string> SplitCsvLine(this string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                if (c == separator && !quoted)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            parts.Add(current.ToString());
            return parts;
        }
    }

    /// <summary>
    /// Collects one record per certificate (underlying cause, sex, age) and writes them as the CSV
    /// that ANACoD reads: a header "ID,ICD,Sex,Age", the age in completed years (empty when not
    /// known) and the sex as 1, 2 or 9.
    /// </summary>
    public static class Anacod3
    {
        private static readonly List<(string Code, int? Sex, Duration Age)> Records = new List<(string, int?, Duration)>();

        public static void Init()
        {
            Records.Clear();
        }

        public static void AddRecord(string code, int? sex, Duration age)
        {
            Records.Add((code, sex, age));
        }

        public static void ToCsv(string fileName)
        {
            var csv = new StringBuilder("ID,ICD,Sex,Age\n");
            for (int i = 0; i < Records.Count; i++)
            {
                var (code, sex, age) = Records[i];
                string years = age == null || age.IsEmpty() ? "" : age.Years.ToString();
                csv.Append($"{i + 1},{code},{sex ?? 9},{years}\n");
            }
            File.WriteAllText(fileName, csv.ToString());
        }
    }
}
