/*
 * Two Blazor components show a death certificate's report data as Radzen tabs. Each one parses the
 * report inside the TheDeathCertificateEntity setter, so the data is ready before BuildRenderTree
 * reads the cached fields. StructuredViews turns the "ReportTabular" extra field into
 * MarkdownReport rows and builds two Mermaid diagram definitions from them, feeding narrative,
 * tabular, flow and sequence tabs. StructuredViewsCodEdit turns "CE-TabularReport" into
 * CodEditReport rows and shows only narrative and tabular tabs. In both, a missing field or any
 * exception during parsing leaves empty lists and strings, so the tabs still render.
 */
using DCComponent;

using DorisRuleEngine.CodEditEngine;
using DorisRuleEngine.DeathCertificate.Doris.Output;
using DorisRuleEngine.DeathCertificate.Doris.Output.Visualization;
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.Utils;

using JiebaNet.Segmenter.Common;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using Radzen;
using Radzen.Blazor;

using System.Linq;
using System.Text.Json;

namespace StructuredView;
public class StructuredViews : ComponentBase
{
    /// <summary>
    /// Emitted as raw markup at the start of every render, so the component's stylesheet is linked
    /// wherever the component appears.
    /// </summary>
    private const string StyleSheetMarkup = "<link rel=\"stylesheet\" href=\"_content/CyroVik.DCComponent/css/style.css\">\n\n";
    /// <summary>
    /// Shared by the narrative, flow and sequence tab containers; the column flex layout with
    /// overflow auto lets the child component scroll inside its tab.
    /// </summary>
    private const string TabContentStyle = "width: 100%; height: 100%; display: flex; flex-direction: column; overflow: auto;";

    [Parameter]
    public required IDCComponentDependency DCComponentDependency { get; set; }

    /// <summary>
    /// Starts empty, so a render before the entity is assigned gives an empty table rather than a
    /// null parameter.
    /// </summary>
    private List<MarkdownReport> _markdownReports = [];
    /// <summary>
    /// The Mermaid definition for the flow tab; it stays empty whenever no report was parsed.
    /// </summary>
    private string _reportRuleFlow = string.Empty;
    private string _reportRuleProgression = string.Empty;
    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    private IJSObjectReference mermaidModule;


    DeathCertificateFlat _theDeathCertificateEntity;
    [Parameter]
    public DeathCertificateFlat TheDeathCertificateEntity
    {
        get { return _theDeathCertificateEntity; }
        // Parsing happens here rather than in a lifecycle method, so every assignment of the
        // parameter rebuilds the rows and both diagrams at once.
        set
        {
            _theDeathCertificateEntity = value;
            try
            {
                if (_theDeathCertificateEntity.ExtraFields.IsNotNull())
                {
                    // Rows and diagrams are built only when "ReportTabular" is present and neither
                    // "RuleFlow" nor "RuleProgression" is among the keys; any other combination
                    // takes the else branch and clears all three fields.
                    if (_theDeathCertificateEntity.ExtraFields.ContainsKey("ReportTabular")
                        && !_theDeathCertificateEntity.ExtraFields.ContainsKey("RuleFlow")
                        && !_theDeathCertificateEntity.ExtraFields.ContainsKey("RuleProgression"))
                    {
                        // Trim removes surrounding whitespace before the split on newlines, so a
                        // trailing newline does not leave an empty last line to deserialize; each
                        // remaining line becomes one MarkdownReport.
                        _markdownReports = _theDeathCertificateEntity.ExtraFields["ReportTabular"].Trim().SplitCsvLine('\n').Select(r => MarkdownReport.Deserialize(r)).ToList();
                        // One handler builds both diagrams from the same parsed rows, so the flow
                        // and sequence tabs always describe the same report.
                        MermaidStructureHandler mermaidStructureHandler = new(new MermaidStructureGeneratorFactory());
                        // L is passed so that labels inside the generated diagram come out in the
                        // current language.
                        _reportRuleFlow = mermaidStructureHandler.GenerateStructure("RuleFlow", _markdownReports, text => L(text), true);
                        _reportRuleProgression = mermaidStructureHandler.GenerateStructure("RuleProgression", _markdownReports, text => L(text), true);
                    }
                    else
                    {
                        _markdownReports = new();
                        _reportRuleFlow = string.Empty;
                        _reportRuleProgression = string.Empty;
                    }

                }
                else
                {
                    _markdownReports = new();
                    _reportRuleFlow = string.Empty;
                    _reportRuleProgression = string.Empty;
                }
            }
            catch (Exception e)
            {
                _markdownReports = new();
                _reportRuleFlow = string.Empty;
                _reportRuleProgression = string.Empty;
            }

        }
    }

    /// <summary>
    /// Never assigned here, so the tabs use the enum's default position.
    /// </summary>
    TabPosition tabPosition;
    /// <summary>
    /// Only logs the selected index to the browser console; the call is not awaited, so any interop
    /// error is not observed here.
    /// </summary>
    void OnChange(int index)
    {
        // Event handler for the Change event
        JSRuntime.InvokeVoidAsync("console.log", $"Tab with index {index} was selected.");
    }
    private async Task ChangeDiagram()
    {
        await JSRuntime.InvokeVoidAsync("console.log", "working");
    }

    /// <summary>
    /// Looks up the key in the dependency's current LanguageCode and appends add unchanged; for
    /// example, L("Key", ": ") gives the translated text followed by ": ".
    /// </summary>
    public string L(string text, string add = "")
    {
        return DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode) + add;
    }

    /// <summary>
    /// Sequence numbers are fixed literals tied to source position, which Blazor's diffing uses to
    /// match frames between renders; they must stay unique and unchanged when this tree is edited.
    /// The tab lambdas read the fields when they run, so they always render the latest parsed
    /// state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, StyleSheetMarkup);
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "width: 100%; height: 100%;");
        builder.OpenComponent<RadzenTabs>(3);
        // Passing this as the receiver makes Blazor re-render this component after the tab change
        // callback runs.
        builder.AddComponentParameter(4, "Change", EventCallback.Factory.Create<int>(this, OnChange));
        builder.AddComponentParameter(5, "TabPosition", tabPosition);
        builder.AddComponentParameter(6, "Tabs", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<RadzenTabsItem>(7);
            tabs.AddComponentParameter(8, "Text", L("DORIS_UI_TabNarative"));
            tabs.AddComponentParameter(9, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(10, "div");
                content.AddAttribute(11, "style", TabContentStyle);
                // The narrative tab receives the whole entity rather than the parsed rows.
                content.OpenComponent<NarrativeReport>(12);
                content.AddComponentParameter(13, "DCComponentDependency", DCComponentDependency);
                content.AddComponentParameter(14, "TheDeathCertificateEntity", TheDeathCertificateEntity);
                content.CloseComponent();
                content.CloseElement();
            }));
            tabs.CloseComponent();
            tabs.AddMarkupContent(15, "\n                ");

            tabs.OpenComponent<RadzenTabsItem>(16);
            tabs.AddComponentParameter(17, "Text", L("DORIS_UI_TabTabular"));
            tabs.AddComponentParameter(18, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(19, "div");
                content.AddAttribute(20, "style", "min-width: 600px; width: 100%; height: 100%; overflow: hidden; flex-grow: 1; display: flex; flex-direction: column; position: relative;");
                content.OpenElement(21, "div");
                content.AddAttribute(22, "style", "flex-grow: 1; width: 100%; overflow-y: auto; overflow-x: hidden; position: relative;");
                content.OpenComponent<TabularView>(23);
                content.AddComponentParameter(24, "DCComponentDependency", DCComponentDependency);
                // Passes the list parsed in the setter, which is empty when no report was found or
                // parsing failed.
                content.AddComponentParameter(25, "MarkdownReports", _markdownReports);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(26, "\n                        \n                        ");
                content.AddMarkupContent(27, "<div style=\"width: 100%; overflow-x: auto; overflow-y: hidden; white-space: nowrap;\"><div style=\"width: 100%; height: 1px;\"></div></div>");
                content.CloseElement();
            }));
            tabs.CloseComponent();
            tabs.AddMarkupContent(28, "\n                ");

            tabs.OpenComponent<RadzenTabsItem>(29);
            tabs.AddComponentParameter(30, "Text", L("DORIS_UI_TabFlow"));
            tabs.AddComponentParameter(31, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(32, "div");
                content.AddAttribute(33, "style", TabContentStyle);
                content.OpenComponent<RuleFlow>(34);
                content.AddComponentParameter(35, "DCComponentDependency", DCComponentDependency);
                // Empty when the setter found no report or parsing failed.
                content.AddComponentParameter(36, "DiagramDef", _reportRuleFlow);
                content.CloseComponent();
                content.CloseElement();
            }));
            tabs.CloseComponent();
            tabs.AddMarkupContent(37, "\n                ");

            tabs.OpenComponent<RadzenTabsItem>(38);
            tabs.AddComponentParameter(39, "Text", L("DORIS_UI_TabSequence"));
            tabs.AddComponentParameter(40, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(41, "div");
                content.AddAttribute(42, "style", TabContentStyle);
                content.OpenComponent<RuleProgression>(43);
                content.AddComponentParameter(44, "DCComponentDependency", DCComponentDependency);
                // Comes from the same generator call as the flow diagram, but uses the
                // "RuleProgression" structure.
                content.AddComponentParameter(45, "DiagramDef", _reportRuleProgression);
                content.CloseComponent();
                content.CloseElement();
            }));
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }


}

/// <summary>
/// A CodEdit counterpart with the same parse-on-assign pattern, showing only narrative and tabular
/// tabs and no diagrams.
/// </summary>
public class StructuredViewsCodEdit : ComponentBase
{
    private const string StyleSheetMarkup = "<link rel=\"stylesheet\" href=\"_content/CyroVik.DCComponent/css/style.css\">\n\n";

    [Parameter]
    public required IDCComponentDependency DCComponentDependency { get; set; }

    /// <summary>
    /// Starts empty, so the tabular tab has a list to show even before an entity is assigned.
    /// </summary>
    private List<CodEditReport> _codEditReports = [];
    [Inject] private IJSRuntime JSRuntime { get; set; }

    DeathCertificateFlat _theDeathCertificateEntity;
    [Parameter]
    public DeathCertificateFlat TheDeathCertificateEntity
    {
        get { return _theDeathCertificateEntity; }
        set
        {
            // As in StructuredViews, the report is parsed here each time the parameter is
            // assigned.
            _theDeathCertificateEntity = value;
            try
            {
                if (_theDeathCertificateEntity.ExtraFields.IsNotNull())
                {
                    // Only the presence of "CE-TabularReport" matters here; other keys do not
                    // affect parsing.
                    if (_theDeathCertificateEntity.ExtraFields.ContainsKey("CE-TabularReport"))
                    {
                        // Same line-based parsing as the markdown report, with each trimmed line
                        // deserialized into one CodEditReport.
                        _codEditReports = _theDeathCertificateEntity.ExtraFields["CE-TabularReport"].Trim().SplitCsvLine('\n').Select(r => CodEditReport.Deserialize(r)).ToList();
                    }
                    else
                    {
                        _codEditReports = new();
                    }

                }
                else
                {
                    _codEditReports = new();
                }
            }
            catch (Exception e)
            {
                _codEditReports = new();
            }

        }
    }

    TabPosition tabPosition;
    /// <summary>
    /// Same console-only logging as StructuredViews; the interop call is not awaited.
    /// </summary>
    void OnChange(int index)
    {
        // Event handler for the Change event
        JSRuntime.InvokeVoidAsync("console.log", $"Tab with index {index} was selected.");
    }

    /// <summary>
    /// Same translation lookup as in StructuredViews, with add appended after the translated text.
    /// </summary>
    public string L(string text, string add = "")
    {
        return DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode) + add;
    }

    /// <summary>
    /// Same layout and fixed sequence numbering as StructuredViews, but only the first two tabs.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, StyleSheetMarkup);
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "width: 100%; height: 100%;");
        builder.OpenComponent<RadzenTabs>(3);
        builder.AddComponentParameter(4, "Change", EventCallback.Factory.Create<int>(this, OnChange));
        builder.AddComponentParameter(5, "TabPosition", tabPosition);
        builder.AddComponentParameter(6, "Tabs", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<RadzenTabsItem>(7);
            tabs.AddComponentParameter(8, "Text", L("DORIS_UI_TabNarative"));
            tabs.AddComponentParameter(9, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(10, "div");
                content.AddAttribute(11, "style", "width: 100%; height: 100%; display: flex; flex-direction: column; overflow: auto;");
                // The CodEdit narrative component receives the whole entity, not the parsed rows.
                content.OpenComponent<NarrativeReportCodEdit>(12);
                content.AddComponentParameter(13, "DCComponentDependency", DCComponentDependency);
                content.AddComponentParameter(14, "TheDeathCertificateEntity", TheDeathCertificateEntity);
                content.CloseComponent();
                content.CloseElement();
            }));
            tabs.CloseComponent();
            tabs.AddMarkupContent(15, "\n                ");

            tabs.OpenComponent<RadzenTabsItem>(16);
            tabs.AddComponentParameter(17, "Text", L("DORIS_UI_TabTabular"));
            tabs.AddComponentParameter(18, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(19, "div");
                content.AddAttribute(20, "style", "min-width: 600px; width: 100%; height: 100%; overflow: hidden; flex-grow: 1; display: flex; flex-direction: column; position: relative;");
                content.OpenElement(21, "div");
                content.AddAttribute(22, "style", "flex-grow: 1; width: 100%; overflow-y: auto; overflow-x: hidden; position: relative;");
                content.OpenComponent<TabularViewCodEdit>(23);
                content.AddComponentParameter(24, "DCComponentDependency", DCComponentDependency);
                // Passes the rows parsed in the setter, which are empty on a missing field or a
                // parsing failure.
                content.AddComponentParameter(25, "CodEditReports", _codEditReports);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(26, "\n                        \n                        ");
                content.AddMarkupContent(27, "<div style=\"width: 100%; overflow-x: auto; overflow-y: hidden; white-space: nowrap;\"><div style=\"width: 100%; height: 1px;\"></div></div>");
                content.CloseElement();
            }));
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }


}
