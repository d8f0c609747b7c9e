/*
 * Loads a JavaScript module when the component first renders, calls its Initialize function, and
 * then passes the DiagramDef text to its RenderAll function. Any later parameter change re-renders
 * the diagram through that module. Text is translated in the dependency's current language, and a
 * legend flag is toggled on demand.
 */
using System.Threading.Tasks;
using DCComponent;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace StructuredView
{
	public partial class RuleFlow : ComponentBase
	{
		[Inject] private IJSRuntime JSRuntime { get; set; }
		[Parameter] public required IDCComponentDependency DCComponentDependency { get; set; }
		/// <summary>
		/// Stays null until the first render imports the module, so diagram renders requested
		/// before then are skipped.
		/// </summary>
		private IJSObjectReference? mermaidModule;
		[Parameter] public string DiagramDef { get; set; } = string.Empty;

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{



			if (firstRender)
			{
				mermaidModule = await JSRuntime.InvokeAsync<IJSObjectReference>(
				"import", "/_content/CyroVik.DCComponent/js/mermaidmodule.js"
				);
				await mermaidModule.InvokeVoidAsync("Initialize");
				await InvokeAsync(StateHasChanged);
				await Task.Delay(100);
				if (!string.IsNullOrWhiteSpace(DiagramDef))
				{

					await RenderDiagram();
				}
			}
		}

		protected override async Task OnParametersSetAsync()
		{
			// Parameters set before the first render are not drawn here; OnAfterRenderAsync draws
			// them once the module is loaded.
			if (mermaidModule != null && !string.IsNullOrWhiteSpace(DiagramDef))
			{
				await RenderDiagram();
			}
		}

		private async Task RenderDiagram()
		{
			if (mermaidModule != null)
			{
				await JSRuntime.InvokeVoidAsync("console.log", "Rendering updated diagram...");

				await mermaidModule.InvokeVoidAsync("RenderAll", DiagramDef);
			}
			else
			{
				await JSRuntime.InvokeVoidAsync("console.log", "Mermaid module is not loaded!");
			}
		}
		public string L(string text, string add = "")
		{
			// The suffix is appended untranslated, so L("Name", ":") gives the translated "Name"
			// followed by ":".
			return DCComponentDependency!.GetTranslation(text, DCComponentDependency.LanguageCode) + add;
		}
		private bool showLegend = false;

		private void ToggleLegend()
		{
			showLegend = !showLegend;
		}
	}
}
