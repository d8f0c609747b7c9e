/*
 * Edits the list of conditions on one certificate line. Adding and removing build a new list and
 * send it through ConditionsChanged, so Conditions itself is left as it is. A code or interval
 * change alters the given condition in place and then sends a copy of the list. L looks up each
 * label in the host's current language.
 */
using DCComponent;
using DorisRuleEngine.DeathCertificate.Standard;
using Microsoft.AspNetCore.Components;

namespace DCComponents.DeathCertificate
{
    public partial class Line : ComponentBase
    {
        [Parameter] public required IDCComponentDependency DCComponentDependency { get; set; }
        [Parameter] public bool IsSaveDisabled { get; set; }
        [Parameter] public string LineName { get; set; }
        [Parameter] public string Placeholder { get; set; }
        [Parameter] public List<Condition> Conditions { get; set; } = new List<Condition>();
        [Parameter] public EventCallback<List<Condition>> ConditionsChanged { get; set; }

        /// <summary>
        /// The text-to-code conditions of the line; Interval holds the match level.
        /// </summary>
        [Parameter] public List<Condition> ConditionsAuto { get; set; } = new List<Condition>();
        [Parameter] public string Text { get; set; }
        [Parameter] public bool ShowProcessedData { get; set; }

        private Task AddAsync()
        {
            // Append yields a new list ending in one empty condition. The parent gets that list
            // through the callback, and Conditions itself is not changed.
            return ConditionsChanged.InvokeAsync(Conditions.Append(new Condition()).ToList());
        }

        private Task RemoveAsync(Condition condition)
        {
            return ConditionsChanged.InvokeAsync(Conditions.Where(c => c != condition).ToList());
        }

        /// <summary>
        /// A new code takes its title and URI from the host.
        /// </summary>
        private async Task CodeChangedAsync(Condition condition, string code)
        {
            // The code is trimmed before the two lookups, so they get the same value that is
            // stored. A null code stays null and is passed to both.
            condition.Code = code?.Trim();
            condition.Text = await DCComponentDependency.GetTitleFromCode(condition.Code);
            condition.LinearizationURI = await DCComponentDependency.GetLinearizationURIFromCode(condition.Code);
            // The condition was changed in place above, so a fresh copy of the list is what
            // reports the change.
            await ConditionsChanged.InvokeAsync(Conditions.ToList());
        }

        private Task IntervalChangedAsync(Condition condition, string interval)
        {
            condition.Interval = interval?.Trim();
            return ConditionsChanged.InvokeAsync(Conditions.ToList());
        }

        public string L(string text, string add = "")
        {
            // The suffix is added after translation, so it is never translated itself. For
            // example, L("Code", ":") gives the translation of "Code" followed by a colon.
            return DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode) + add;
        }
    }
}
