using Microsoft.AspNetCore.Components;
using DorisRuleEngine.DeathCertificate.Doris.Output;

namespace StructuredView;

public partial class TabularView : ComponentBase
{
    [Parameter] public required DCComponent.IDCComponentDependency DCComponentDependency { get; set; }

    private List<ReportGroup> _reportGroups = new List<ReportGroup>();

    /// <summary>
    /// Each report becomes one row, grouped by its message code: 0 for a step, 1 for an error and
    /// 2 for a warning.
    /// </summary>
    [Parameter] public List<MarkdownReport> MarkdownReports
    {
        get => _reportGroups.Select(g => g.Report).ToList();
        set => _reportGroups = (value ?? new List<MarkdownReport>()).Select(r => new ReportGroup(r.CodeMessage, r)).ToList();
    }

    private void OnRowRender(Radzen.RowRenderEventArgs<ReportGroup> args)
    {
        // Errors and warnings are marked so that they stand out from the steps.
        if (args.Data.GroupId == 1)
        {
            args.Attributes["class"] = "alert-bg";
        }
        else if (args.Data.GroupId == 2)
        {
            args.Attributes["class"] = "warning-bg";
        }
    }

    public string L(string text, string add = "")
    {
        return DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode) + add;
    }
}
