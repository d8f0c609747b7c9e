// Stand-in for the rule engine's report output of the rule-engine library (not served here): the
// tabular report lines and the Mermaid diagrams drawn from them.
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DorisRuleEngine.DeathCertificate.Doris.Output
{
    public class MessageStructure
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string Id { get; set; }

        [JsonConstructor]
        public MessageStructure(int code, string message, string id)
        {
            Code = code;
            Message = message;
            Id = id;
        }
    }

    /// <summary>
    /// One step or issue of the rule engine's report. CodeMessage is 0 for a step, 1 for an error
    /// and 2 for a warning; SelectedCode is the underlying cause the step leaves selected.
    /// </summary>
    public class MarkdownReport
    {
        public string RuleId { get; set; }
        public string Message { get; set; }
        public int? CodeMessage { get; set; }
        public string SelectedCode { get; set; }
        public List<MessageStructure> OtherMessages { get; set; } = new List<MessageStructure>();

        /// <summary>
        /// One report as one line of JSON.
        /// </summary>
        public string Serialize() => JsonSerializer.Serialize(this);

        public static MarkdownReport Deserialize(string line) => JsonSerializer.Deserialize<MarkdownReport>(line);

        /// <summary>
        /// One report per non-blank line; null or blank text gives an empty list.
        /// </summary>
        public static List<MarkdownReport> DeserializeList(string text)
        {
            return (text ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(Deserialize).ToList();
        }
    }
}

namespace DorisRuleEngine.DeathCertificate.Doris.Output.Visualization
{
    public interface IMermaidStructureGenerator
    {
        string Generate(List<MarkdownReport> reports, Func<string, string> translate, bool includeIssues);
    }

    public class MermaidStructureGeneratorFactory
    {
        public IMermaidStructureGenerator Create(string structureType) => structureType switch
        {
            "RuleFlow" => new RuleFlowGenerator(),
            "RuleProgression" => new RuleProgressionGenerator(),
            _ => throw new ArgumentException("Unknown structure type " + structureType)
        };
    }

    public class MermaidStructureHandler
    {
        private readonly MermaidStructureGeneratorFactory factory;

        public MermaidStructureHandler(MermaidStructureGeneratorFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// Mermaid text for "RuleFlow" (a flowchart of the steps, issues beside the step they
        /// follow when includeIssues) or "RuleProgression" (a sequence of the steps, each arrow
        /// labelled with the code selected at that step). Labels pass through translate.
        /// </summary>
        public string GenerateStructure(string structureType, List<MarkdownReport> reports, Func<string, string> translate, bool includeIssues)
        {
            return factory.Create(structureType).Generate(reports ?? new List<MarkdownReport>(), translate ?? (s => s), includeIssues);
        }
    }

    internal static class Label
    {
        public static string Escape(string text) => (text ?? "").Replace("\"", "#quot;").Replace(";", "#59;").Replace("\n", " ");
    }

    internal class RuleFlowGenerator : IMermaidStructureGenerator
    {
        public string Generate(List<MarkdownReport> reports, Func<string, string> translate, bool includeIssues)
        {
            var mermaid = new StringBuilder("flowchart TD\n");
            string previous = null;
            int issue = 0;
            for (int i = 0; i < reports.Count; i++)
            {
                var report = reports[i];
                string label = Label.Escape(report.RuleId + ": " + translate(report.Message));
                if (report.CodeMessage == 1 || report.CodeMessage == 2)
                {
                    if (includeIssues)
                    {
                        string node = "I" + ++issue;
                        mermaid.Append($"    {node}{{{{\"{label}\"}}}}\n");
                        if (previous != null)
                        {
                            mermaid.Append($"    {previous} -.-> {node}\n");
                        }
                    }
                    continue;
                }
                string step = "S" + i;
                mermaid.Append(previous == null ? $"    {step}([\"{label}\"])\n" : $"    {step}[\"{label}\"]\n");
                if (previous != null)
                {
                    mermaid.Append($"    {previous} --> {step}\n");
                }
                previous = step;
            }
            return mermaid.ToString();
        }
    }

    internal class RuleProgressionGenerator : IMermaidStructureGenerator
    {
        public string Generate(List<MarkdownReport> reports, Func<string, string> translate, bool includeIssues)
        {
            var steps = reports.Where(r => includeIssues || (r.CodeMessage != 1 && r.CodeMessage != 2)).ToList();
            var mermaid = new StringBuilder("sequenceDiagram\n");
            for (int i = 0; i < steps.Count; i++)
            {
                mermaid.Append($"    participant P{i} as {Label.Escape(steps[i].RuleId)}\n");
            }
            for (int i = 1; i < steps.Count; i++)
            {
                string code = steps[i].SelectedCode ?? steps[i - 1].SelectedCode ?? "-";
                mermaid.Append($"    P{i - 1}->>P{i}: {Label.Escape(code)}\n");
            }
            for (int i = 0; i < steps.Count; i++)
            {
                mermaid.Append($"    Note over P{i}: {Label.Escape(translate(steps[i].Message))}\n");
            }
            return mermaid.ToString();
        }
    }
}
