// Stand-in for the structured certificate model of the rule-engine library (not served here): the
// certificate that the engines work on, with its lines, conditions and results.
using DorisRuleEngine.CodEditEngine;
using DorisRuleEngine.DeathCertificate.Doris.Output;
using Expressions.DurationNS;

namespace DorisRuleEngine.DeathCertificate.Standard
{
    public class DeathCertificateStandard
    {
        public string CertificateKey { get; set; }
        public string ICDVersion { get; set; }
        public string ICDMinorVersion { get; set; }
        public string Timestamp { get; set; }
        public string Validate { get; set; }
        public AdministrativeData AdministrativeData { get; set; } = new AdministrativeData();
        public Line LineA { get; set; } = new Line();
        public Line LineB { get; set; } = new Line();
        public Line LineC { get; set; } = new Line();
        public Line LineD { get; set; } = new Line();
        public Line LineE { get; set; } = new Line();
        public Line Part2 { get; set; } = new Line();
        public string UnderlyingCauseOfDeath { get; set; }
        public string UnderlyingCauseOfDeathURI { get; set; }

        /// <summary>
        /// Manner of death, surgery, autopsy, fetal or infant and maternal death fields by name.
        /// </summary>
        public Dictionary<string, string> Circumstances { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> ExtraFields { get; set; }

        // Rule-engine results: null until the engine compiles the certificate.
        public ComputedUnderlyingCause UCComputed { get; set; }
        public string Report { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public List<string> Warnings { get; set; } = new List<string>();
        public List<MarkdownReport> ReportTabular { get; set; } = new List<MarkdownReport>();

        // Cod-edit results
        public List<CodEditReport> CodEditReports { get; set; } = new List<CodEditReport>();

        /// <summary>
        /// A line by its suffix: "A" to "E" or "Part2".
        /// </summary>
        public Line GetLine(string name) => name switch
        {
            "A" => LineA, "B" => LineB, "C" => LineC, "D" => LineD, "E" => LineE, _ => Part2
        };

        public void SetLine(string name, Line line)
        {
            switch (name)
            {
                case "A": LineA = line; break;
                case "B": LineB = line; break;
                case "C": LineC = line; break;
                case "D": LineD = line; break;
                case "E": LineE = line; break;
                default: Part2 = line; break;
            }
        }
    }

    public class ComputedUnderlyingCause
    {
        public Condition UC { get; set; }
        public Condition ClusterUC { get; set; }
        public bool? Reject { get; set; }
    }

    public class AdministrativeData
    {
        /// <summary>
        /// 1 male, 2 female, 9 unknown, null not stated.
        /// </summary>
        public int? Sex { get; set; }
        public string DateBirth { get; set; }
        public string DateDeath { get; set; }
        public string EstimatedAge { get; set; }

        /// <summary>
        /// The age at death from the dates of birth and death when both can be read and are in
        /// order, else the estimated age; an empty duration when neither is known.
        /// </summary>
        public Duration GetComputedAge()
        {
            if (DateTime.TryParse(DateBirth, out DateTime birth) && DateTime.TryParse(DateDeath, out DateTime death) && birth <= death)
            {
                return new Duration(Duration.GetPreciseInterval(DateBirth, DateDeath));
            }
            return new Duration(EstimatedAge, out FormatException _);
        }

        /// <summary>
        /// "1"/"M"/"male" give 1, "2"/"F"/"female" 2, "9"/"U"/"unknown" 9, empty text null;
        /// other text throws FormatException.
        /// </summary>
        public static int? GetSexCode(string sex)
        {
            switch (sex?.Trim().ToLowerInvariant())
            {
                case null: case "": return null;
                case "1": case "m": case "male": return 1;
                case "2": case "f": case "female": return 2;
                case "9": case "u": case "unknown": return 9;
                default: throw new FormatException("Sex '" + sex + "' can not be read");
            }
        }

        /// <summary>
        /// GetSexCode that gives null instead of throwing.
        /// </summary>
        public static int? ParseSex(string sex)
        {
            try
            {
                return GetSexCode(sex);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }

    public class Condition
    {
        public string Code { get; set; }
        public string LinearizationURI { get; set; }
        public string Text { get; set; }
        public string Interval { get; set; }

        public Condition()
        {
        }

        public Condition(string code, string linearizationURI, string text, string interval)
        {
            Code = code;
            LinearizationURI = linearizationURI;
            Text = text;
            Interval = interval;
        }
    }

    /// <summary>
    /// One line of the certificate: its coded conditions, its text, and the conditions that
    /// text-to-code found in that text (Text is the title, Interval the match level).
    /// </summary>
    public class Line
    {
        public List<Condition> Conditions { get; set; } = new List<Condition>();
        public string Text { get; set; }
        public string ProcessedText { get; set; }
        public string ProcessedMessage { get; set; }
        public List<Condition> ProcessedConditions { get; set; } = new List<Condition>();

        public Line()
        {
        }

        /// <summary>
        /// Comma-joined codes, URIs, texts and intervals: the Nth item of each makes the Nth
        /// condition.
        /// </summary>
        public Line(string code, string linearizationURI, string text, string interval)
        {
            string[] codes = Split(code), uris = Split(linearizationURI), texts = Split(text), intervals = Split(interval);
            int count = Math.Max(codes.Length, uris.Length);
            for (int i = 0; i < count; i++)
            {
                Conditions.Add(new Condition(Item(codes, i), Item(uris, i), Item(texts, i), Item(intervals, i)));
            }
        }

        /// <summary>
        /// Adds Part 2 conditions: comma-joined "code (duration)" and "URI (duration)" items; the
        /// duration becomes the condition's interval.
        /// </summary>
        public void AddConditions(string code, string linearizationURI, string text)
        {
            string[] codes = Split(code), uris = Split(linearizationURI), texts = Split(text);
            int count = Math.Max(codes.Length, uris.Length);
            for (int i = 0; i < count; i++)
            {
                string codeItem = Item(codes, i), uriItem = Item(uris, i);
                string interval = Duration.GetDurationFromPart2Condition(codeItem);
                if (interval == "")
                {
                    interval = Duration.GetDurationFromPart2Condition(uriItem);
                }
                Conditions.Add(new Condition(Clean(codeItem), Clean(uriItem), Item(texts, i), interval == "" ? null : interval));
            }
        }

        /// <summary>
        /// The item without its "(duration)"; an item that is only a duration has no value.
        /// </summary>
        private static string Clean(string item) => item == null || item.StartsWith("(") ? null : Duration.GetCleanConditionFromPart2ConditionDuration(item);

        private static string[] Split(string joined) => string.IsNullOrEmpty(joined) ? Array.Empty<string>() : joined.Split(',');

        private static string Item(string[] items, int i) => i < items.Length && items[i].Trim() != "" ? items[i].Trim() : null;
    }
}
