using DCComponent;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace StructuredView;

public partial class RuleProgression : ComponentBase
{
    // Diagram definition string
    [Parameter] public string DiagramDef { get; set; } = string.Empty;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    private IJSObjectReference mermaidModule = default!;
    private bool showLegend = false;

    /// <summary>
    /// Gets or sets the dependency required for DC components operations, including translation and state
    /// management.
    /// </summary>
    /// <remarks>This property must be set to ensure correct behavior of DC components. It provides access
    /// to shared services and state used by various DC component operations. Treat as read-only in most scenarios unless
    /// explicit reassignment is necessary for testing or customization.</remarks>
    [Parameter]
    public required IDCComponentDependency DCComponentDependency { get; set; }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            mermaidModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "/_content/CyroVik.DCComponent/js/mermaidmodule.js");

            // Call your libraries initialize function (Mermaid, other functions.)
            await mermaidModule.InvokeVoidAsync("Initialize");

            // Triggers one more render; that pass has firstRender false and does nothing here.
            await InvokeAsync(StateHasChanged);

            // Waits 100 ms so the re-render requested above can run before the diagram is drawn.
            await Task.Delay(100);

            // Empty or whitespace definitions are never sent to the module.
            if (!string.IsNullOrWhiteSpace(DiagramDef))
            {
                await RenderDiagram();
            }
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // The module stays null until the first render imports it, so parameter sets before that
        // skip drawing and the first-render path draws instead. Every later parameter set redraws,
        // even with an unchanged definition.
        if (mermaidModule is not null && !string.IsNullOrWhiteSpace(DiagramDef))
        {
            await RenderDiagram();
        }
    }

    // Outsource the diagram rendering "logic" to a method that can be called when the diagram definition changes, or when the component is first rendered.
    private async Task RenderDiagram()
    {
        if (mermaidModule is not null)
        {
            await JSRuntime.InvokeVoidAsync("console.log", "Rendering updated diagram...");

            // Pass plain string to JS
            await mermaidModule.InvokeVoidAsync("RenderAll", DiagramDef);
        }
        else {
            await JSRuntime.InvokeVoidAsync("console.log", "Mermaid module is not loaded!");
        }
    }

    /// <summary>
    /// Returns a localized string for the specified text key.
    /// </summary>
    /// <param name="text">The key of the text to localize.</param>
    /// <param name="add"> An optional additional string to append to the localized text. </param>
    /// <returns>The localized text followed by <paramref name="add"/>.</returns>
    public string L(string text, string add = "")
    {
        // The suffix is appended untranslated after the lookup.
        return DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode) + add;
    }

    private void ToggleLegend()
    {
        showLegend = !showLegend;
    }
}
