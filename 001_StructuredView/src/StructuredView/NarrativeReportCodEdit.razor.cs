/*
 * Supplies the code-behind for a Razor component that lists checks stored in a death certificate's
 * extra fields under three keys, high-priority, important and general, each split into trimmed
 * non-empty lines. Labels are translated through the injected dependency's language code.
 */
using System.Linq.Dynamic.Core;
using DCComponent;
using DorisRuleEngine.DeathCertificate.Standard;
using JiebaNet.Segmenter;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;


namespace StructuredView
{
    public partial class NarrativeReportCodEdit : ComponentBase
    {

        private IJSObjectReference mermaidModule;
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Parameter]
        public required IDCComponentDependency DCComponentDependency { get; set; }
        [Parameter]
        public DeathCertificateFlat? TheDeathCertificateEntity { get; set; }
        public string L(string text, String add = "")
        {
            var t = DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode);
            return t + add;
        }

        private static IEnumerable<string> ToItems(string? value)
        {
            if (string.IsNullOrWhiteSpace(value)) yield break;
            foreach (var raw in value.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                var t = raw.Trim();
                // After Trim, a zero length is the same test as whitespace-only.
                if (t.Length > 0)
                    yield return t; // don’t strip inner spaces/tabs
            }
        }

        private IEnumerable<string> ErrorItems =>
            ToItems(TheDeathCertificateEntity?.ExtraFields?.GetValueOrDefault("CE-HighPriorityChecks"));

        private IEnumerable<string> WarningItems =>
            ToItems(TheDeathCertificateEntity?.ExtraFields?.GetValueOrDefault("CE-ImportantChecks"));

        private IEnumerable<string> ReportItems =>
            ToItems(TheDeathCertificateEntity?.ExtraFields?.GetValueOrDefault("CE-Checks"));
    }

}
