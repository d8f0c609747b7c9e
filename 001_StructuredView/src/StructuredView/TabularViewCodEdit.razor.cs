/*
 * Displays cod-edit reports in a Radzen grid with single-row selection: OnRowSelect toggles the
 * selected report, and OnRowRender tags that row with a CSS class. Text labels are translated
 * through the injected dependency in its current language.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen.Blazor;
using DorisRuleEngine.CodEditEngine;

namespace StructuredView;

public partial class TabularViewCodEdit : ComponentBase
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Parameter] public required DCComponent.IDCComponentDependency DCComponentDependency { get; set; }

    private IJSObjectReference? mermaidModule = null;
    private CodEditReport? selectedReport = null;
    
    private List<CodEditReport> _codEditReports = new List<CodEditReport>();
    [Parameter] public List<CodEditReport> CodEditReports
    {
        get => _codEditReports;
        set => _codEditReports = value;
    }

    private void OnRowSelect(CodEditReport rowReport)
    {
        // Selecting a different row, or any row when none is selected, replaces the selection;
        // selecting the already selected row clears it to null.
        if (selectedReport == null || (selectedReport != null && selectedReport != rowReport))
        {
            selectedReport = rowReport;
        }
        else
        {
            selectedReport = null;
        }
    }

    protected override void OnInitialized() { }

    private void OnRowRender(Radzen.RowRenderEventArgs<CodEditReport> args)
    {
        if (selectedReport != null && args.Data == selectedReport)
        {
            args.Attributes["class"] = "selected-row";
        }
    }

    public string L(string text, string add = "")
    {
        // The suffix is appended untranslated: L("Age", ":") returns the translation of "Age"
        // followed by ":".
        return DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode) + add;
    }

    /// <summary>
    /// Legend starts hidden.
    /// </summary>
    bool showLegend = false;
    void ToggleLegend() => showLegend = !showLegend;
}
