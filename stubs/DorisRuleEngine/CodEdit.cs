// Stand-in for the cod-edit engine of the rule-engine library (not served here): plain checks of a
// certificate's own data, each with an issue id, a message and a priority.
using DorisRuleEngine.DeathCertificate.Standard;
using Expressions.DurationNS;
using System.Text.Json;

namespace DorisRuleEngine.CodEditEngine
{
    public class ReportMessage
    {
        public string Id { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// One finding: Priority 0 is a plain check, 1 important, 2 high priority.
    /// </summary>
    public class CodEditReport
    {
        public ReportMessage ReportMessage { get; set; }
        public string Conditions { get; set; }
        public string ConditionRecommendation { get; set; }
        public int Priority { get; set; }

        public string Serialize() => JsonSerializer.Serialize(this);

        /// <summary>
        /// One report from one line of JSON; null for a line it can't read.
        /// </summary>
        public static CodEditReport Deserialize(string line)
        {
            try
            {
                return JsonSerializer.Deserialize<CodEditReport>(line);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    public class CodEditProcessor
    {
        private static readonly string[] Part1 = { "A", "B", "C", "D", "E" };

        /// <summary>
        /// Replaces the certificate's cod-edit results with the findings of the checks. The
        /// messages are in English whatever the language code.
        /// </summary>
        public void Compile(DeathCertificateStandard dc, string languageCode)
        {
            var reports = new List<CodEditReport>();
            void Add(string id, int priority, string message, string conditions, string recommendation) =>
                reports.Add(new CodEditReport { ReportMessage = new ReportMessage { Id = id, Message = message }, Priority = priority, Conditions = conditions, ConditionRecommendation = recommendation });

            var admin = dc.AdministrativeData ?? new AdministrativeData();
            if (admin.Sex == null)
            {
                Add("SI-CE-1", 1, "Sex is not stated", null, "State the sex of the deceased");
            }
            if (DateTime.TryParse(admin.DateBirth, out DateTime birth) && DateTime.TryParse(admin.DateDeath, out DateTime death) && death < birth)
            {
                Add("SI-CE-2", 2, "The date of death is before the date of birth", admin.DateBirth + " / " + admin.DateDeath, "Correct the dates of birth and death");
            }
            if (admin.GetComputedAge().IsEmpty())
            {
                Add("SI-CE-3", 1, "The age at death is not known", null, "Give the dates of birth and death or an estimated age");
            }
            var part1 = Part1.SelectMany(name => dc.GetLine(name)?.Conditions ?? new List<Condition>()).ToList();
            if (part1.Count == 0 && Part1.All(name => string.IsNullOrWhiteSpace(dc.GetLine(name)?.Text)))
            {
                Add("SI-CE-4", 2, "Part 1 has no cause of death", null, "Report the sequence of causes in Part 1");
            }
            foreach (var condition in part1.Concat(dc.Part2?.Conditions ?? new List<Condition>()))
            {
                if (!string.IsNullOrEmpty(condition.Interval))
                {
                    new Duration(condition.Interval, out FormatException error);
                    if (error != null)
                    {
                        Add("SI-CE-5", 0, "The interval '" + condition.Interval + "' is not an ISO 8601 duration", condition.Code, "Write the interval as an ISO 8601 duration such as P2D");
                    }
                }
            }
            dc.CodEditReports = reports;
        }
    }
}
