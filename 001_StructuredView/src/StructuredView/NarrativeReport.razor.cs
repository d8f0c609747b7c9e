/*
 * Supplies the code-behind for a Razor component that shows a death certificate's errors, warnings
 * and report as lists of lines, with labels translated through the injected dependency. ToItems
 * turns each text field into trimmed, non-blank lines, and the report is further divided at a
 * "Full report:" marker line into a short part and a detailed part. The list properties recompute
 * on every access, so nothing is cached between renders.
 */
using System.Linq.Dynamic.Core;
using DCComponent;
using DorisRuleEngine.DeathCertificate.Standard;
using JiebaNet.Segmenter;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;


namespace StructuredView
{
    public partial class NarrativeReport : ComponentBase
    {

        private IJSObjectReference mermaidModule;
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Parameter]
        public required IDCComponentDependency DCComponentDependency { get; set; }
        [Parameter]
        public DeathCertificateFlat? TheDeathCertificateEntity { get; set; }
        /// <summary>
        /// Translates text into the dependency's current language and appends add untranslated, so
        /// L("Cause", ":") gives the translated word followed by a colon.
        /// </summary>
        public string L(string text, String add = "")
        {
            var t = DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode);
            return t + add;
        }

        private static IEnumerable<string> ToItems(string? value)
        {
            if (string.IsNullOrWhiteSpace(value)) yield break;
            // Splitting on both CRLF and LF makes Windows and Unix line endings yield the same
            // items.
            foreach (var raw in value.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                var t = raw.Trim();
                if (!string.IsNullOrWhiteSpace(t))
                    yield return t; // don’t strip inner spaces/tabs
            }
        }

        private IEnumerable<string> ErrorItems =>
            ToItems(TheDeathCertificateEntity?.Errors);

        private IEnumerable<string> WarningItems =>
            ToItems(TheDeathCertificateEntity?.Warnings);

        private List<string> ShortReportItems =>
            SplitReportItems(TheDeathCertificateEntity?.Report).Short;

        /// <summary>
        /// Each access re-runs the whole split, and ShortReportItems does the same.
        /// </summary>
        private List<string> DetailedReportItems =>
            SplitReportItems(TheDeathCertificateEntity?.Report).Full;

        private static (List<string> Short, List<string> Full) SplitReportItems(string? value)
        {
            var shortItems = new List<string>();
            var fullItems = new List<string>();
            var inFullSection = false;

            foreach (var item in ToItems(value))
            {
                // The marker line itself is dropped and matched case-insensitively; lines before
                // it go to Short and lines after it to Full, so with no marker every line lands in
                // Short and Full stays empty.
                if (string.Equals(item, "Full report:", StringComparison.OrdinalIgnoreCase))
                {
                    inFullSection = true;
                    continue;
                }

                if (inFullSection)
                    fullItems.Add(item);
                else
                    shortItems.Add(item);
            }

            return (shortItems, fullItems);
        }

    }

}
