// Stand-in for the underlying-cause rule engine of the rule-engine library (not served here). It
// does not apply the ICD mortality rules: the underlying cause is the first condition of the lowest
// used line of Part 1, and every step and issue is reported.
using DorisRuleEngine.DeathCertificate.Doris.Output;
using DorisRuleEngine.DeathCertificate.Standard;
using OCT.Base;
using System.Text;

namespace DorisRuleEngine.DeathCertificate.Doris
{
    /// <summary>
    /// Unlike the rule engine it imitates, this stub picks no cause by the mortality rules. Unknown
    /// codes are looked up by their stem before any "&amp;" or "/". They add DRS-2 warnings, or
    /// errors when strict, and any error then rejects. ClusterUC joins the chosen line's codes with
    /// "/". An empty Part 1 rejects without setting UC. Errors, Warnings and ReportTabular are
    /// replaced rather than appended to.
    /// </summary>
    public class DorisEngine
    {
        private static readonly string[] Part1 = { "A", "B", "C", "D", "E" };

        public EngineSupport EngineSupport { get; set; }

        /// <summary>
        /// Sets UCComputed, Report, Errors, Warnings and ReportTabular. withReport writes the
        /// narrative report, strict rejects a certificate with any code the ontology does not
        /// know (otherwise only an unknown underlying cause rejects it), and withTabularReport
        /// writes one MarkdownReport per step and issue.
        /// </summary>
        public void Compile(DeathCertificateStandard dc, bool withReport, bool strict, bool withTabularReport)
        {
            var ontology = EngineSupport.Classification.Ontology;
            var steps = new List<MarkdownReport>();
            var errors = new List<string>();
            var warnings = new List<string>();
            void Issue(int code, string id, string message)
            {
                (code == 1 ? errors : warnings).Add(message);
                steps.Add(new MarkdownReport { RuleId = id, Message = message, CodeMessage = code, SelectedCode = steps.LastOrDefault()?.SelectedCode });
            }

            var used = Part1.Where(name => dc.GetLine(name)?.Conditions?.Any(c => !string.IsNullOrEmpty(c.Code)) == true).ToList();
            steps.Add(new MarkdownReport { RuleId = "SP1", CodeMessage = 0, Message = used.Count == 0 ? "No coded condition in Part 1" : "Part 1 lines used: " + string.Join(", ", used) });
            foreach (var condition in Part1.Concat(new[] { "Part2" }).SelectMany(name => dc.GetLine(name)?.Conditions ?? new List<Condition>()))
            {
                if (!string.IsNullOrEmpty(condition.Code) && ontology.GetConcept(condition.Code.Split('&', '/')[0]) == null)
                {
                    Issue(strict ? 1 : 2, "DRS-2", "Code " + condition.Code + " is not known to the classification");
                }
            }

            Condition uc = null;
            bool reject = false;
            if (used.Count == 0)
            {
                Issue(1, "DRS-1", "Part 1 is empty: no underlying cause can be selected");
                reject = true;
            }
            else
            {
                string lowest = used.Last();
                var line = dc.GetLine(lowest).Conditions.Where(c => !string.IsNullOrEmpty(c.Code)).ToList();
                uc = line[0];
                steps.Add(new MarkdownReport { RuleId = "SP2", CodeMessage = 0, SelectedCode = uc.Code, Message = "Starting point: first condition " + uc.Code + " of the lowest used line " + lowest });
                Concept concept = ontology.GetConcept(uc.Code.Split('&', '/')[0]);
                if (concept == null)
                {
                    Issue(1, "DRS-3", "The underlying cause " + uc.Code + " is not a code of the classification");
                    reject = true;
                }
                reject |= strict && errors.Count > 0;
                var cluster = string.Join("/", line.Select(c => c.Code));
                dc.UCComputed = new ComputedUnderlyingCause
                {
                    UC = new Condition(uc.Code, uc.LinearizationURI ?? concept?.LinearizationURI, concept?.Title, null),
                    ClusterUC = new Condition(cluster, line.Count == 1 ? uc.LinearizationURI ?? concept?.LinearizationURI : null, null, null),
                };
                steps.Add(new MarkdownReport { RuleId = "SP3", CodeMessage = 0, SelectedCode = uc.Code, Message = (reject ? "Rejected: " : "Underlying cause selected: ") + uc.Code + " " + concept?.Title });
            }
            dc.UCComputed ??= new ComputedUnderlyingCause();
            dc.UCComputed.Reject = reject;
            dc.Errors = errors;
            dc.Warnings = warnings;
            dc.ReportTabular = withTabularReport ? steps : new List<MarkdownReport>();
            if (withReport)
            {
                var report = new StringBuilder();
                report.AppendLine(uc == null ? "No underlying cause" : "Underlying cause: " + uc.Code + (dc.UCComputed.UC?.Text == null ? "" : " " + dc.UCComputed.UC.Text));
                report.AppendLine(reject ? "Certificate rejected" : "Certificate accepted");
                report.AppendLine("Full report:");
                foreach (var step in steps)
                {
                    report.AppendLine(step.RuleId + ": " + step.Message);
                }
                dc.Report = report.ToString();
            }
        }
    }
}
