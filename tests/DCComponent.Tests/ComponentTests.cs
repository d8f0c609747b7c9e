/*
 * Renders the death-certificate Blazor components with bUnit over a real local database. For each
 * test, the class writes a three-row CSV into a fresh temp folder and imports it in
 * InitializeAsync. It then builds a host dependency over that provider, so every test starts from
 * the same imported rows. Show renders the core component for one certificate and also makes that
 * entity the dependency's current certificate, which the Save path works on. Tests drive the
 * markup by clicking buttons and changing inputs, then check the rendered text, the component
 * instance, or the database reopened from its file.
 */
using Bunit;
using DCComponentHost;
using DCComponents;
using DorisLocalDb;
using DorisRuleEngine.CodEditEngine;
using DorisRuleEngine.DeathCertificate.Standard;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Radzen.Blazor;
using StructuredView;
using Xunit;

namespace DCComponent.Tests
{
    /// <summary>
    /// Renders the real components with the host example's dependency over a database imported
    /// from a CSV file that the test writes.
    /// </summary>
    public class ComponentTests : IAsyncLifetime, IDisposable
    {
        /// <summary>
        /// Each row covers a different input shape. K1 has only codes, with intervals and a Part 2
        /// code that carries its own duration in parentheses. K2 has only cause texts, so import
        /// must code them. K3 has no sex, birth date or manner of death, but it has an estimated
        /// age. CauseOfDeathTextB comes before CauseOfDeathCodeB here, in the opposite order to the
        /// provider tests' CSV.
        /// </summary>
        private const string Csv =
            "CertificateKey,Sex,DateBirth,DateDeath,EstimatedAge,CauseOfDeathTextA,CauseOfDeathCodeA,IntervalA,CauseOfDeathTextB,CauseOfDeathCodeB,IntervalB,CauseOfDeathCodePart2,MannerOfDeath\n" +
            "K1,1,1948-03-02,2023-11-20,,,BA41,P2D,,BA80,P10Y,5A11 (P5Y),0\n" +
            "K2,2,1960-05-30,2024-02-11,,Acute myocardial infarction,,,Coronary atherosclerosis,,,,0\n" +
            "K3,,,2024-03-03,P82Y,,CA40,,,,,,\n";

        private readonly BunitContext ctx = new BunitContext();
        /// <summary>
        /// The Guid suffix gives each test instance its own folder, and so its own database file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dccomponent-" + Guid.NewGuid().ToString("N"));
        private DorisConfig.DorisConfig config;
        private DbDeathCertificateProvider provider;
        private HostDependency dependency;
        private BunitJSModuleInterop mermaid;

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "certificates.csv"), Csv);
            // The second folder is the configuration directory copied beside the test binaries.
            config = new DorisConfig.DorisConfig(folder, Path.Combine(AppContext.BaseDirectory, "conf"));
            provider = new DbDeathCertificateProvider(config);
            // The database file is created next to the CSV, and import also preprocesses the rows,
            // which is how K2 gets codes from its texts.
            await provider.ImportFromCSVAsync(Path.Combine(folder, "certificates.csv"), ",", false);
            dependency = new HostDependency(config, provider, Labels.Load(Path.Combine(AppContext.BaseDirectory, "labels.en.txt")));
            // In loose mode, JavaScript calls with no setup return default values instead of
            // throwing, so component interop does not fail the render.
            ctx.JSInterop.Mode = JSRuntimeMode.Loose;
            // The diagram module is set up separately so its RenderAll calls are recorded in
            // Invocations. Its own mode is loose too, so those calls also need no per-call setup.
            mermaid = ctx.JSInterop.SetupModule("/_content/CyroVik.DCComponent/js/mermaidmodule.js");
            mermaid.Mode = JSRuntimeMode.Loose;
            ctx.Services.AddRadzenComponents();
        }

        /// <summary>
        /// There is nothing asynchronous to release; the bUnit context is disposed in Dispose.
        /// </summary>
        public Task DisposeAsync() => Task.CompletedTask;

        public void Dispose() => ctx.Dispose();

        /// <summary>
        /// Reads the live entity from the provider, so changes made here before Show are what the
        /// component renders. Single throws if the key is missing or duplicated.
        /// </summary>
        private DeathCertificateEntity Certificate(string key) => provider.GetDeathCertificateEntities().Single(c => c.CertificateKey == key);

        /// <summary>
        /// The dependency's Certificate is set before rendering so that the component and the
        /// dependency hold the same entity. Editing, locking and processing are all enabled, and
        /// autoUpdate only sets UIAutoUpdateCertificate.
        /// </summary>
        private IRenderedComponent<CoreDeathCertificateComponent> Show(string key, bool autoUpdate = false)
        {
            dependency.Certificate = Certificate(key);
            return ctx.Render<CoreDeathCertificateComponent>(p => p
                .Add(c => c.TheDeathCertificateEntity, dependency.Certificate)
                .Add(c => c.DCComponentDependency, dependency)
                .Add(c => c.DisableEditing, false)
                .Add(c => c.DisableLockButton, false)
                .Add(c => c.DisableProcessButton, false)
                .Add(c => c.UIAutoUpdateCertificate, autoUpdate));
        }

        /// <summary>
        /// Joins the text of the top-level nodes with no separator, so a test can match text that
        /// spans several elements.
        /// </summary>
        private static string Text(IRenderedComponent<CoreDeathCertificateComponent> cut) => string.Concat(cut.Nodes.Select(n => n.TextContent));

        /// <summary>
        /// Takes the first button whose text contains the given substring. "Compute underlying
        /// cause" and "Compute cod-edit" differ enough to be told apart.
        /// </summary>
        private static void ClickButton(IRenderedComponent<CoreDeathCertificateComponent> cut, string text) =>
            cut.FindAll("button").First(b => b.TextContent.Contains(text)).Click();

        /// <summary>
        /// Find returns the first matching input, which is the line A code, and Change raises its
        /// change event with the new value.
        /// </summary>
        private static void ChangeFirstCode(IRenderedComponent<CoreDeathCertificateComponent> cut, string code) =>
            cut.Find("input.condition-code").Change(code);

        [Fact]
        public void ShowsEverySectionAndLocks()
        {
            var cut = Show("K1");
            foreach (string label in new[] { "Administrative data", "Frame A: Medical data Part 1 and 2", "Manner of death", "Surgery", "Autopsy", "Fetal or infant death", "Maternal death" })
            {
                Assert.Contains(label, cut.Markup);
            }
            // The codes come in line A, line B, then Part 2 order. The Part 2 input shows "5A11"
            // without its stored "(P5Y)" suffix, so the duration is held apart from the code in
            // the form.
            Assert.Equal(new[] { "BA41", "BA80", "5A11" }, cut.FindAll("input.condition-code").Select(i => i.GetAttribute("value")));
            // K1 has no text for line A, so this title comes from the code and not from the row.
            Assert.Contains("Acute myocardial infarction", cut.Find(".condition-title").TextContent);
            Assert.False(cut.Find("input.condition-code").HasAttribute("disabled"));
            // The lock toggle is the only button found by its aria-pressed attribute, and pressing
            // it disables the code inputs.
            cut.Find("button[aria-pressed]").Click();
            Assert.True(cut.Find("input.condition-code").HasAttribute("disabled"));
        }

        [Fact]
        public async Task EditAndSave()
        {
            var cut = Show("K1");
            ChangeFirstCode(cut, "CA40");
            ClickButton(cut, "Save");
            // The save message is set asynchronously, so WaitForAssertion retries until a render
            // shows it.
            cut.WaitForAssertion(() => Assert.Equal("Certificate updated", cut.Instance.MessageSaved));
            // A second provider reading the file proves that the change reached disk and not only
            // the in-memory entity.
            var reopened = new DbDeathCertificateProvider(config);
            await reopened.OpenDorisDb(provider.DorisDbFullFileName);
            var saved = reopened.GetDeathCertificateEntities().Single(c => c.CertificateKey == "K1");
            // Only line A changed. Line B keeps its code and both intervals are kept, while each
            // URI is rebuilt as a fixed prefix followed by its code.
            Assert.Equal(("CA40,BA80", "https://example.org/icd11/mms/CA40,https://example.org/icd11/mms/BA80", "P2D,P10Y"), (saved.CauseOfDeathCodeA + "," + saved.CauseOfDeathCodeB, saved.CauseOfDeathURIA + "," + saved.CauseOfDeathURIB, saved.IntervalA + "," + saved.IntervalB));
            // On save the Part 2 duration is joined back onto the code, and the URI is built from
            // that whole string.
            Assert.Equal(("5A11 (P5Y)", "https://example.org/icd11/mms/5A11 (P5Y)"), (saved.CauseOfDeathCodePart2, saved.CauseOfDeathURIPart2));
            Assert.True(saved.Edited);
        }

        [Fact]
        public void ComputeShowsTheUnderlyingCauseAndItsReports()
        {
            var cut = Show("K1");
            ClickButton(cut, "Compute underlying cause");
            // Computing runs asynchronously; the result appears in the tab view once it finishes.
            cut.WaitForAssertion(() => Assert.Contains("BA80", cut.Find(".rz-tabview").TextContent));
            Assert.Contains("Coronary atherosclerosis", cut.Markup);
            Assert.Contains("Underlying cause: BA80 Coronary atherosclerosis", cut.Markup);
            // Each diagram tab makes the module's RenderAll receive diagram source whose first
            // word names the diagram type.
            foreach (var (tab, start) in new[] { ("Flow", "flowchart TD"), ("Sequence", "sequenceDiagram") })
            {
                cut.FindAll(".rz-tabview-nav button").First(a => a.TextContent.Contains(tab)).Click();
                // The module draws after a short delay that no render follows, so this polls.
                for (int wait = 0; wait < 50 && !mermaid.Invocations["RenderAll"].Any(i => ((string)i.Arguments[0]).StartsWith(start)); wait++)
                {
                    Thread.Sleep(100);
                }
                // If 50 polls of 100 ms (about five seconds) pass without a match, this assertion
                // reports the failure.
                Assert.Contains(mermaid.Invocations["RenderAll"], i => ((string)i.Arguments[0]).StartsWith(start));
            }
            cut.FindAll(".rz-tabview-nav button").First(a => a.TextContent.Contains("Tabular")).Click();
            // The tabular view of K1's computation lists three report rows.
            cut.WaitForAssertion(() => Assert.Equal(3, cut.FindComponent<TabularView>().FindAll(".rz-data-row").Count));
            // Computing in the component does not write the result back to the provider's entity.
            Assert.Null(Certificate("K1").UnderlyingCauseOfDeathComputed);
        }

        [Fact]
        public void ComputeCodEditShowsItsReport()
        {
            var cut = Show("K3");
            ClickButton(cut, "Compute cod-edit");
            // K3 has no sex, so the cod-edit report contains this message, and it is the only row
            // in the tabular view.
            cut.WaitForAssertion(() => Assert.Contains("Sex is not stated", cut.Markup));
            cut.FindAll(".rz-tabview-nav button").First(a => a.TextContent.Contains("Tabular")).Click();
            cut.WaitForAssertion(() => Assert.Single(cut.FindComponent<TabularViewCodEdit>().FindAll(".rz-data-row")));
        }

        [Fact]
        public void AutoUpdateWritesTheFormBackAfterTheFirstParameterSet()
        {
            // With auto update, the first parameter set does not write the form into the entity:
            // birth weight stays null and line A keeps CA40.
            var cut = Show("K3", autoUpdate: true);
            var entity = dependency.Certificate;
            Assert.Null(entity.FetalOrInfantDeathBirthWeight);
            Assert.Equal("CA40", entity.CauseOfDeathCodeA);
            ChangeFirstCode(cut, "BA41");
            // Changing an input alone does not copy it into the entity.
            Assert.Equal("CA40", entity.CauseOfDeathCodeA);
            cut.Render(p => p.Add(c => c.UIAutoUpdateCertificate, true));
            // Setting parameters again copies the form into the entity, so the changed code
            // arrives only now.
            Assert.Equal("BA41", entity.CauseOfDeathCodeA);
        }

        [Fact]
        public void SaveMapsUnsetChoicesToEmptyAndKeepsTheEstimatedAge()
        {
            var cut = Show("K3");
            ClickButton(cut, "Save");
            var entity = dependency.Certificate;
            // Unset choice fields are saved as empty strings, while the missing birth date stays
            // null. The estimated age is kept even though no birth date exists to compute it from.
            Assert.Equal(("", "", "", "P82Y", null), (entity.Sex, entity.MannerOfDeath, entity.SurgeryWasPerformed, entity.EstimatedAge, entity.DateBirth));
            // The death date is written back in yyyy-MM-dd form.
            Assert.Equal("2024-03-03", entity.DateDeath);
        }

        [Fact]
        public async Task ClearedDatesAreSaved()
        {
            // These dates are set on the live entity before Show, so both pickers start with a
            // value to clear.
            Certificate("K1").SurgeryDate = "2023-11-01";
            Certificate("K1").MannerOfDeathDateOfExternalCauseOrPoisoning = "2023-11-02";
            var cut = Show("K1");
            foreach (var picker in cut.FindComponents<RadzenDatePicker<DateTime?>>().Where(d => d.Instance.Name.EndsWith("SurgeryDate") || d.Instance.Name.EndsWith("Poisoning")))
            {
                // ValueChanged runs through cut.InvokeAsync so that it executes on the renderer's
                // dispatcher, the way a user clearing the field would.
                await cut.InvokeAsync(() => picker.Instance.ValueChanged.InvokeAsync(null));
            }
            ClickButton(cut, "Save");
            // Cleared dates are saved as null, not as the empty string that unset choices get.
            Assert.Equal((null, null), (dependency.Certificate.SurgeryDate, dependency.Certificate.MannerOfDeathDateOfExternalCauseOrPoisoning));
        }

        [Fact]
        public void ComputeUsesTextToCodeWhenNothingIsCoded()
        {
            var cut = Show("K2");
            // K2 was coded by text-to-code during import, and its match level is shown on first
            // render.
            Assert.Contains("GoodMatch", cut.Markup);
            ClickButton(cut, "Compute underlying cause");
            // With no codes entered, computing uses the codes found from the texts.
            cut.WaitForAssertion(() => Assert.Contains("BA80 (Coronary atherosclerosis)", Text(cut)));
        }

        [Fact]
        public void SavingErrorsAreShownWithTheirMessage()
        {
            var cut = Show("K1");
            // Dropping the dependency's certificate after rendering makes Save fail. The message
            // is a fixed prefix with the error text in parentheses.
            dependency.Certificate = null;
            ClickButton(cut, "Save");
            cut.WaitForAssertion(() => Assert.StartsWith("The certificate could not be saved (", cut.Instance.MessageSaved));
        }

        [Fact]
        public void StructuredViewsParsesTheTabularReportUnlessDiagramKeysArePresent()
        {
            // Each line is one JSON report row, so this text yields two rows.
            string tabular = "{\"RuleId\":\"SP1\",\"Message\":\"a\",\"CodeMessage\":0}\n{\"RuleId\":\"DRS-1\",\"Message\":\"b\",\"CodeMessage\":1}";
            // Renders StructuredViews over a bare flat certificate whose extra fields come from
            // the caller.
            IRenderedComponent<StructuredViews> Views(Dictionary<string, string> extra) => ctx.Render<StructuredViews>(p => p
                .Add(c => c.DCComponentDependency, dependency)
                .Add(c => c.TheDeathCertificateEntity, new DeathCertificateFlat { ExtraFields = extra, Report = "Short\nFull report:\nLong" }));
            int Rows(IRenderedComponent<StructuredViews> views)
            {
                views.FindAll(".rz-tabview-nav button").First(a => a.TextContent.Contains("Tabular")).Click();
                return views.FindComponent<TabularView>().FindAll(".rz-data-row").Count;
            }
            // With only ReportTabular present, both rows are shown.
            Assert.Equal(2, Rows(Views(new() { ["ReportTabular"] = tabular })));
            // A RuleFlow key stops the tabular report from being parsed, even though it is valid.
            Assert.Equal(0, Rows(Views(new() { ["ReportTabular"] = tabular, ["RuleFlow"] = "x" })));
            // Text that is not JSON gives no rows rather than an error.
            Assert.Equal(0, Rows(Views(new() { ["ReportTabular"] = "not a report" })));
        }

        [Fact]
        public void NarrativeReportSplitsAtFullReport()
        {
            // The marker "full REPORT:" is matched regardless of case, removed, and replaced by
            // the two headings.
            var cut = ctx.Render<NarrativeReport>(p => p
                .Add(c => c.DCComponentDependency, dependency)
                .Add(c => c.TheDeathCertificateEntity, new DeathCertificateFlat { Report = "Short one\n\nfull REPORT:\nLong one\nLong two" }));
            string text = cut.Markup;
            // IndexOf is case-sensitive, so "Coding report" with a capital C does not match inside
            // "Full coding report".
            Assert.True(text.IndexOf("Coding report") < text.IndexOf("Short one"));
            Assert.True(text.IndexOf("Short one") < text.IndexOf("Full coding report"));
            Assert.True(text.IndexOf("Full coding report") < text.IndexOf("Long two"));
            Assert.DoesNotContain("REPORT:", text);
        }

        [Fact]
        public void TabularViewCodEditTogglesTheSelectedRow()
        {
            var reports = new List<CodEditReport>
            {
                new CodEditReport { ReportMessage = new ReportMessage { Id = "1", Message = "one" } },
                new CodEditReport { ReportMessage = new ReportMessage { Id = "2", Message = "two" } },
            };
            var cut = ctx.Render<TabularViewCodEdit>(p => p.Add(c => c.DCComponentDependency, dependency).Add(c => c.CodEditReports, reports));
            // Rows are found again after each click because a render may replace the elements.
            cut.FindAll(".rz-data-row")[1].Click();
            Assert.Contains("selected-row", cut.FindAll(".rz-data-row")[1].ClassName);
            // Clicking another row moves the selection away from row 1.
            cut.FindAll(".rz-data-row")[0].Click();
            Assert.DoesNotContain("selected-row", cut.FindAll(".rz-data-row")[1].ClassName);
            // Clicking the selected row again clears the selection.
            cut.FindAll(".rz-data-row")[0].Click();
            Assert.Empty(cut.FindAll(".selected-row"));
        }
    }
}
