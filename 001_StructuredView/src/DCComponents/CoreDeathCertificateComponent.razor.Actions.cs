/*
 * Moves the death-certificate form state to and from the flat certificate record and runs the
 * save, preprocessing and rule-engine actions on it. UpdateFlat is the central step: it copies the
 * bound fields, condition lists and report output into a DeathCertificateFlat. Save applies
 * UpdateFlat to the live entity, preprocesses it and reloads the form. Process and ProcessCodEdit
 * instead work on a deep clone, so the live entity is not rewritten by those runs. Helpers turn
 * code, URI and text strings into Condition lists, look up missing codes, URIs and titles, and
 * show a save message that clears itself after a delay.
 */
using DorisRuleEngine.DeathCertificate.Standard;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Expressions.DurationNS;
using System.Text.Json;
using System.Timers;

namespace DCComponents;

public partial class CoreDeathCertificateComponent : ComponentBase
{
        /// <summary>
        /// Writes the component's current form state into dcf, overwriting the matching fields.
        /// Save calls it on the live entity, while Process and ProcessCodEdit call it on a clone.
        /// Computed causes, the report, warnings and errors come from
        /// TheDeathCertificateEntityForReport. The free-text cause fields come from
        /// TheDeathCertificateEntity, not from the condition lists.
        /// </summary>
        private void UpdateFlat(DeathCertificateFlat dcf)
        {
            dcf.UnderlyingCauseOfDeathComputed = UnderlyingCauseOfDeathComputed;
            dcf.ClusterUnderlyingCauseOfDeathComputed = ClusterUnderlyingCauseOfDeathComputed;
            dcf.Report = TheDeathCertificateEntityForReport.Report;
            dcf.Warnings = TheDeathCertificateEntityForReport.Warnings;
            dcf.Errors = TheDeathCertificateEntityForReport.Errors;
            if(TheDeathCertificateEntityForReport != null)
            {
                // Both ExtraFields dictionaries are created when null, so the ContainsKey lookups
                // below can run. Only the listed report and check keys are copied. Other keys
                // already in dcf.ExtraFields are kept.
                if(dcf.ExtraFields == null)
                    dcf.ExtraFields = new Dictionary<string, string>();
                if(TheDeathCertificateEntityForReport.ExtraFields == null)
                    TheDeathCertificateEntityForReport.ExtraFields = new Dictionary<string, string>();
                if(TheDeathCertificateEntityForReport.ExtraFields.ContainsKey("ReportTabular"))
                    dcf.ExtraFields["ReportTabular"] = TheDeathCertificateEntityForReport.ExtraFields["ReportTabular"];
                if(TheDeathCertificateEntityForReport.ExtraFields.ContainsKey("ReportRuleFlow"))
                    dcf.ExtraFields["ReportRuleFlow"] = TheDeathCertificateEntityForReport.ExtraFields["ReportRuleFlow"];
                if(TheDeathCertificateEntityForReport.ExtraFields.ContainsKey("ReportRuleProgression"))
                    dcf.ExtraFields["ReportRuleProgression"] = TheDeathCertificateEntityForReport.ExtraFields["ReportRuleProgression"];
                if(TheDeathCertificateEntityForReport.ExtraFields.ContainsKey("CE-Checks"))
                    dcf.ExtraFields["CE-Checks"] = TheDeathCertificateEntityForReport.ExtraFields["CE-Checks"];
                if(TheDeathCertificateEntityForReport.ExtraFields.ContainsKey("CE-ImportantChecks"))
                    dcf.ExtraFields["CE-ImportantChecks"] = TheDeathCertificateEntityForReport.ExtraFields["CE-ImportantChecks"];
                if(TheDeathCertificateEntityForReport.ExtraFields.ContainsKey("CE-HighPriorityChecks"))
                    dcf.ExtraFields["CE-HighPriorityChecks"] = TheDeathCertificateEntityForReport.ExtraFields["CE-HighPriorityChecks"];
                if(TheDeathCertificateEntityForReport.ExtraFields.ContainsKey("CE-TabularReport"))
                    dcf.ExtraFields["CE-TabularReport"] = TheDeathCertificateEntityForReport.ExtraFields["CE-TabularReport"];
            }
            // Each line's conditions become three parallel comma-joined strings: codes, URIs and
            // intervals, in list order. For example, two conditions with codes "X" and "Y" give
            // "X,Y". A null list gives "", and an empty list also gives "".
            dcf.CauseOfDeathCodeA = ConditionsA != null ? string.Join(",", ConditionsA.Select(c => c.Code)) : "";
            dcf.CauseOfDeathURIA = ConditionsA != null ? string.Join(",", ConditionsA.Select(c => c.LinearizationURI)) : "";
            dcf.IntervalA = ConditionsA != null ? string.Join(",", ConditionsA.Select(c => c.Interval)) : "";
            dcf.CauseOfDeathTextA = TheDeathCertificateEntity.CauseOfDeathTextA;

            dcf.CauseOfDeathCodeB = ConditionsB != null ? string.Join(",", ConditionsB.Select(c => c.Code)) : "";
            dcf.CauseOfDeathURIB = ConditionsB != null ? string.Join(",", ConditionsB.Select(c => c.LinearizationURI)) : "";
            dcf.IntervalB = ConditionsB != null ? string.Join(",", ConditionsB.Select(c => c.Interval)) : "";
            dcf.CauseOfDeathTextB = TheDeathCertificateEntity.CauseOfDeathTextB;

            dcf.CauseOfDeathCodeC = ConditionsC != null ? string.Join(",", ConditionsC.Select(c => c.Code)) : "";
            dcf.CauseOfDeathURIC = ConditionsC != null ? string.Join(",", ConditionsC.Select(c => c.LinearizationURI)) : "";
            dcf.IntervalC = ConditionsC != null ? string.Join(",", ConditionsC.Select(c => c.Interval)) : "";
            dcf.CauseOfDeathTextC = TheDeathCertificateEntity.CauseOfDeathTextC;

            dcf.CauseOfDeathCodeD = ConditionsD != null ? string.Join(",", ConditionsD.Select(c => c.Code)) : "";
            dcf.CauseOfDeathURID = ConditionsD != null ? string.Join(",", ConditionsD.Select(c => c.LinearizationURI)) : "";
            dcf.IntervalD = ConditionsD != null ? string.Join(",", ConditionsD.Select(c => c.Interval)) : "";
            dcf.CauseOfDeathTextD = TheDeathCertificateEntity.CauseOfDeathTextD;

            dcf.CauseOfDeathCodeE = ConditionsE != null ? string.Join(",", ConditionsE.Select(c => c.Code)) : "";
            dcf.CauseOfDeathURIE = ConditionsE != null ? string.Join(",", ConditionsE.Select(c => c.LinearizationURI)) : "";
            dcf.IntervalE = ConditionsE != null ? string.Join(",", ConditionsE.Select(c => c.Interval)) : "";
            dcf.CauseOfDeathTextE = TheDeathCertificateEntity.CauseOfDeathTextE;

            // Part 2 has no separate interval field. Each condition's interval is merged into its
            // code and into its URI through Duration.GetConditionWithDuration before the items are
            // joined with commas.
            dcf.CauseOfDeathCodePart2 = ConditionsP2 != null ? string.Join(",", ConditionsP2.Select(p2 => Duration.GetConditionWithDuration(p2.Code, p2.Interval))) : "";
            dcf.CauseOfDeathURIPart2 = ConditionsP2 != null ? string.Join(",", ConditionsP2.Select(p2 => Duration.GetConditionWithDuration(p2.LinearizationURI, p2.Interval))) : "";
            dcf.CauseOfDeathTextPart2 = TheDeathCertificateEntity.CauseOfDeathTextPart2;

            // Sex
            if (sexValue != AdministrativeData.ParseSex(dcf.Sex) || AdministrativeData.ParseSex(dcf.Sex) != null || sexValue != -1)
                dcf.Sex = sexValue.ToString();
            // An unset sex selection is stored as "-1" by the line above and becomes an empty
            // string here.
            if (dcf.Sex == "-1")
                dcf.Sex = "";

            // Age
            
            if (DateBirth != null)
                dcf.DateBirth = ((DateTime)DateBirth).ToString("yyyy-MM-dd");
            else
                dcf.DateBirth = null;

            // Dates are stored as ISO "yyyy-MM-dd" strings, and an empty picker becomes null. The
            // same format is used for the other date fields below.
            if (DateDeath != null)
                dcf.DateDeath = ((DateTime)DateDeath).ToString("yyyy-MM-dd");
            else
                dcf.DateDeath = null;

            // An estimated age is kept only when it has a non-negative value and a non-empty unit
            // type. Otherwise it is cleared. When both parts match what dcf already holds, the
            // stored standard string is left untouched rather than rebuilt.
            if (EstimatedAgeValue != null && EstimatedAgeValue >=0 && EstimatedAgeType != null && EstimatedAgeType != "")
            {
                // If the value of the estimated age changed we compute it from value and type
                if (EstimatedAgeValue != Utils.DurationFromStandardGetValue(dcf.EstimatedAge) || EstimatedAgeType != Utils.DurationFromStandardGetType(dcf.EstimatedAge))
                    dcf.EstimatedAge = Utils.DurationToStandard(EstimatedAgeValue.Value, EstimatedAgeType);
            }
            else
                dcf.EstimatedAge = null;
            
            // Manner of death
            if (MannerOfDeath == -1)
                dcf.MannerOfDeath = "";
            else
                dcf.MannerOfDeath = MannerOfDeath.ToString();

            // External cause and poisoning
            if (MannerOfDeathDateOfExternalCauseOrPoisoning != null)
                dcf.MannerOfDeathDateOfExternalCauseOrPoisoning = ((DateTime)MannerOfDeathDateOfExternalCauseOrPoisoning).ToString("yyyy-MM-dd");
            else
                dcf.MannerOfDeathDateOfExternalCauseOrPoisoning = null;

            // Coded selections use -1 to mean "not answered". Each such field is written as "" for
            // -1 and as its number in text form otherwise. This applies to place of occurrence and
            // to the surgery, autopsy, pregnancy and maternal fields below.
            dcf.MannerOfDeathDescriptionExternalCause = MannerOfDeathDescriptionExternalCause;
            if (MannerOfDeathPlaceOfOccuranceExternalCause == -1)
                dcf.MannerOfDeathPlaceOfOccuranceExternalCause = "";
            else
                dcf.MannerOfDeathPlaceOfOccuranceExternalCause = MannerOfDeathPlaceOfOccuranceExternalCause.ToString();

            // Surgery
            if (SurgeryWasPerformed == -1)
                dcf.SurgeryWasPerformed = "";
            else
                dcf.SurgeryWasPerformed = SurgeryWasPerformed.ToString();

            if (SurgeryDate != null)
                dcf.SurgeryDate = ((DateTime)SurgeryDate).ToString("yyyy-MM-dd");
            else
                dcf.SurgeryDate = null;

            dcf.SurgeryReason = SurgeryReason;

            // Autopsy
            if (AutopsyWasRequested == -1)
                dcf.AutopsyWasRequested = "";
            else
                dcf.AutopsyWasRequested = AutopsyWasRequested.ToString();

            if (AutopsyFindings == -1)
                dcf.AutopsyFindings = "";
            else
                dcf.AutopsyFindings = AutopsyFindings.ToString();

            // Fetal or infant death
            if (FetalOrInfantDeathMultiplePregnancy == -1)
                dcf.FetalOrInfantDeathMultiplePregnancy = "";
            else
                dcf.FetalOrInfantDeathMultiplePregnancy = FetalOrInfantDeathMultiplePregnancy.ToString();

            if (FetalOrInfantDeathStillborn == -1)
                dcf.FetalOrInfantDeathStillborn = "";
            else
                dcf.FetalOrInfantDeathStillborn = FetalOrInfantDeathStillborn.ToString();

            // These four fields are written with ToString directly, without the -1 to "" mapping
            // used by the neighbouring fields.
            dcf.FetalOrInfantDeathDeathWithin24h = FetalOrInfantDeathDeathWithin24h.ToString();
            dcf.FetalOrInfantDeathBirthWeight = FetalOrInfantDeathBirthWeight.ToString();
            dcf.FetalOrInfantDeathPregnancyWeeks = FetalOrInfantDeathPregnancyWeeks.ToString();
            dcf.FetalOrInfantDeathAgeMother = FetalOrInfantDeathAgeMother.ToString();

            dcf.FetalOrInfantDeathPerinatalDescription = FetalOrInfantDeathPerinatalDescription;

            // For maternal deaths
            if (MaternalDeathWasPregnant == -1)
                dcf.MaternalDeathWasPregnant = "";
            else
                dcf.MaternalDeathWasPregnant = MaternalDeathWasPregnant.ToString();

            if (MaternalDeathTimeFromPregnancy == -1)
                dcf.MaternalDeathTimeFromPregnancy = "";
            else
                dcf.MaternalDeathTimeFromPregnancy = MaternalDeathTimeFromPregnancy.ToString();

            if (MaternalDeathPregnancyContribute == -1)
                dcf.MaternalDeathPregnancyContribute = "";
            else
                dcf.MaternalDeathPregnancyContribute = MaternalDeathPregnancyContribute.ToString();
        }

        /// <summary>
        /// Runs the dependency's preprocessing on the entity in place, then passes the same entity
        /// to SetPreprocessedAsync. Callers run UpdateFlat first, so preprocessing sees the current
        /// form values.
        /// </summary>
        private async Task UpdatePreprocessingAsync(DeathCertificateFlat entity)
        {
            DCComponentDependency.Preprocess(entity);
            await SetPreprocessedAsync(entity);
        }

        /// <summary>
        /// Each change handler replaces the whole list reference for its line. The new list takes
        /// effect the next time UpdateFlat runs.
        /// </summary>
        private void OnConditionsAChanged(List<Condition> updatedModel)
        {
            ConditionsA = updatedModel;
        }

        private void OnConditionsBChanged(List<Condition> updatedModel)
        {

            ConditionsB = updatedModel;
        }

        private void OnConditionsCChanged(List<Condition> updatedModel)
        {

            ConditionsC = updatedModel;
        }

        private void OnConditionsDChanged(List<Condition> updatedModel)
        {

            ConditionsD = updatedModel;
        }

        private void OnConditionsEChanged(List<Condition> updatedModel)
        {

            ConditionsE = updatedModel;
        }

        private void OnConditionsP2Changed(List<Condition> updatedModel)
        {

            ConditionsP2 = updatedModel;
        }

    /// <summary>
    /// Translates text into the dependency's current LanguageCode, then appends add untranslated.
    /// For example, L("key", ":") returns the translation followed by ":".
    /// </summary>
    public string L(string text, string add = "")
    {
        return DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode) + add;
    }
    
        //Transforms markdown to HTML
        private static MarkupString ConvertBoldMarkdownToHtml(string markdown)
        {
            // Convert bold markdown (**text**) to HTML (<strong>text</strong>)
            string pattern = @"\*\*(.*?)\*\*"; // Matches **text**
            // The lazy (.*?) pairs the nearest markers, so "**a** and **b**" becomes
            // "<strong>a</strong> and <strong>b</strong>". Because "." does not match newlines, a
            // bold span never crosses a line. The MarkupString result is rendered as raw HTML.
            string replacement = "<strong>$1</strong>"; // Replaces with <strong>text</strong>

            return new MarkupString(Regex.Replace(markdown, pattern, replacement));
        }

    private void sexChanged(object value)
    {
        // The value is unboxed as int?. -1 clears Sex on the live entity, and any other value is
        // stored as its number in text form.
        if((int?)value == -1)
            TheDeathCertificateEntity.Sex = "";
        else
            TheDeathCertificateEntity.Sex = ((int?)value).ToString();
    }

    private void AgeChanged(DateTime? value)
    {

    }

    private void EstimatedAgeChanged()
    {
    }

    private void MannerOfDeathChanged()
    {
    }

    private void SurgeryChanged()
    {
    }

    private void AutopsyChanged()
    {
    }

    private void FetalOrInfantDeathChanged()
    {
        
    }

    private void MaternalDeathChanged()
    {
    }
        /// <summary>
    /// Transforms a code, URI, text and interval into a list of Condition,
    /// keeping only conditions with a code or a URI.
    /// </summary>
    /// <param name="Code"></param>
    /// <param name="LinearizationURI"></param>
    /// <param name="Text"></param>
    /// <param name="Interval"></param>
    /// <returns></returns>
    public async Task<List<Condition>> GetConditionsAsync(string Code, string LinearizationURI, string Text, string Interval)
    {
        // Builds a Line from the four strings and takes its parsed Conditions. Conditions with
        // neither a code nor a URI are dropped. Each remaining condition then has at least one of
        // the two, and the other is filled by lookup.
        var conds = (new Line(Code, LinearizationURI, Text, Interval)).Conditions;

        conds = conds.Where(c => !string.IsNullOrEmpty(c.Code) || !string.IsNullOrEmpty(c.LinearizationURI)).ToList();
        
        // Add code from URI if code is empty and URI is not empty
        foreach (var c in conds)
        {
            // Code is resolved first. When the code was empty, the URI was non-empty (guaranteed
            // by the filter), so the URI check below is skipped. The Condition objects are changed
            // in place, and the lookups are awaited one at a time.
            if (string.IsNullOrEmpty(c.Code))
                c.Code = await DCComponentDependency.GetCodeFromURI(c.LinearizationURI);

            if (string.IsNullOrEmpty(c.LinearizationURI))
                c.LinearizationURI = await DCComponentDependency.GetLinearizationURIFromCode(c.Code);

        }
        return conds;
    }

    /// <summary>
    /// Transforms Code and Text into Part 2 Conditions
    /// 
    /// </summary>
    /// <param name="Code"></param>
    /// <param name="LinearizationURI"></param>
    /// <param name="Text"></param>
    /// <returns></returns>
    public async Task<List<Condition>> GetConditionsP2Async(string Code, string LinearizationURI, string Text)
    {
        // Part 2 uses AddConditions without an interval. Otherwise the filtering and the code and
        // URI completion follow GetConditionsAsync.
        var line = new Line();
        line.AddConditions(Code, LinearizationURI, Text);
        line.Conditions = line.Conditions.Where(c => !string.IsNullOrEmpty(c.Code) || !string.IsNullOrEmpty(c.LinearizationURI)).ToList();
        
        // Add code from URI if code is empty and URI is not empty
        foreach (var c in line.Conditions)
        {
            if (string.IsNullOrEmpty(c.Code))
                c.Code = await DCComponentDependency.GetCodeFromURI(c.LinearizationURI);

            if (string.IsNullOrEmpty(c.LinearizationURI))
                c.LinearizationURI = await DCComponentDependency.GetLinearizationURIFromCode(c.Code);

        }
        return line.Conditions;
    }

    public void SwitchModify()
        {
            // Toggles read-only mode. Each call flips the current state.
            DisableEditing = !DisableEditing;
        }


        public virtual async Task Save()
        {
            // Update
            UpdateFlat(TheDeathCertificateEntity);            
            // The order matters. UpdateFlat writes the form into the entity, preprocessing runs on
            // that result, and LoadCertificateAsync then reloads the form state from the processed
            // entity. Exceptions from these three steps are not caught below. Only OnSaving
            // failures produce the error message.
            await UpdatePreprocessingAsync(TheDeathCertificateEntity);
            // Reloading from the processed entity replaces the form state, so values that
            // preprocessing changed become visible in the form.
            await LoadCertificateAsync(TheDeathCertificateEntity);
            try
            {
                // On success the message is green. On failure it has a light red background and
                // shows the exception text after the translated error. Saved is called on both
                // paths so the label always appears.
                await DCComponentDependency.OnSaving();

                MessageSaved = L("DORIS_UI_CertificateUpdated");
                MessageColor = "#4fc172";
                await Saved();

            }
            catch (Exception ex)
            {
                MessageSaved = L("DORIS_RE_E_ComputationalError") + " (" + ex.Message + ")";
                MessageColor = "#fdd";
                await Saved();
            }
        }

        /// <summary>
        /// Shows the save label right away and schedules its removal. The method does not wait for
        /// the timer and returns at once.
        /// </summary>
        public async Task Saved()
        {
            ShowSavedLabel = true;
            StateHasChanged();

            // Each call creates a new 2500 ms timer. Several quick saves each schedule their own
            // hide, and the first timer to fire hides the label.
            System.Timers.Timer timer = new System.Timers.Timer(2500);
            // Define the event handler
            timer.Elapsed += (sender, args) =>
            {
                // This will be triggered after 2.5 seconds (2500 ms)
                ShowSavedLabel = false;
                MessageColor = "";  // Reset the background color

                timer.Stop(); // Stop the timer so it doesn't trigger again

                // Elapsed runs on a thread-pool thread, not the renderer's context. The re-render
                // is therefore dispatched through InvokeAsync.
                InvokeAsync(StateHasChanged); // Trigger UI update

            };
            timer.Start();
        }

        // Can be modified by child component which inherits from this component.
        public virtual async Task ProcessCodEdit()
        {

            IsProcessing = true;

            // Works on a deep clone, so UpdateFlat, preprocessing and the fill-in step below never
            // write into TheDeathCertificateEntity. Only UpdateCodEditComputed carries the outcome
            // back to the component.
            var dcf = Utils.DeepClone<DeathCertificateFlat>(TheDeathCertificateEntity);
            UpdateFlat(dcf);
            await SetPreprocessedAsync(dcf);
            // The order is required. Preprocessing must run before the Processed* fields are read,
            // and the gaps must be filled before the dependency processes dcf.
            AddFromProcessedIfEmpty(dcf);
            DCComponentDependency.ProcessCodEdit(dcf);
            UpdateCodEditComputed(dcf);

            IsProcessing = false;
        }

        // Can be modified by child component which inherits from this component.
        public virtual async Task Process()
        {
            IsProcessing = true;
            // Follows the same clone, flatten, preprocess and fill-in sequence as ProcessCodEdit.
            // It then runs the main Process, stores the results through UpdateDorisComputed and
            // refreshes the underlying-cause title.
            var dcf = Utils.DeepClone<DeathCertificateFlat>(TheDeathCertificateEntity);
            UpdateFlat(dcf);
            await SetPreprocessedAsync(dcf);
            AddFromProcessedIfEmpty(dcf);
            // If the fields are incomplete (Code but no URI), we try to fill the others fields with preprocessed values:
            DCComponentDependency.Process(dcf);
            UpdateDorisComputed(dcf);
            await UpdateUCTitle();
            IsProcessing = false;
        }

        /// <summary>
        /// Fills only the codes and URIs that are null or empty, so values the user entered always
        /// win. For example, an empty CauseOfDeathCodeA with ProcessedCauseOfDeathCodeA "X" becomes
        /// "X", while a non-empty one is kept.
        /// </summary>
        private void AddFromProcessedIfEmpty(DeathCertificateFlat dcf)
        {
            if (string.IsNullOrEmpty(dcf.CauseOfDeathCodeA))
                dcf.CauseOfDeathCodeA = dcf.ProcessedCauseOfDeathCodeA;
            if (string.IsNullOrEmpty(dcf.CauseOfDeathCodeB))
                dcf.CauseOfDeathCodeB = dcf.ProcessedCauseOfDeathCodeB;
            if (string.IsNullOrEmpty(dcf.CauseOfDeathCodeC))
                dcf.CauseOfDeathCodeC = dcf.ProcessedCauseOfDeathCodeC;
            if (string.IsNullOrEmpty(dcf.CauseOfDeathCodeD))
                dcf.CauseOfDeathCodeD = dcf.ProcessedCauseOfDeathCodeD;
            if (string.IsNullOrEmpty(dcf.CauseOfDeathCodeE))
                dcf.CauseOfDeathCodeE = dcf.ProcessedCauseOfDeathCodeE;
            if (string.IsNullOrEmpty(dcf.CauseOfDeathCodePart2))
                dcf.CauseOfDeathCodePart2 = dcf.ProcessedCauseOfDeathCodePart2;
            if (string.IsNullOrEmpty(dcf.CauseOfDeathURIA))
                dcf.CauseOfDeathURIA = dcf.ProcessedCauseOfDeathURIA;
            if (string.IsNullOrEmpty(dcf.CauseOfDeathURIB))
                dcf.CauseOfDeathURIB = dcf.ProcessedCauseOfDeathURIB;
            if (string.IsNullOrEmpty(dcf.CauseOfDeathURIC))
                dcf.CauseOfDeathURIC = dcf.ProcessedCauseOfDeathURIC;
            if (string.IsNullOrEmpty(dcf.CauseOfDeathURID))
                dcf.CauseOfDeathURID = dcf.ProcessedCauseOfDeathURID;
            if (string.IsNullOrEmpty(dcf.CauseOfDeathURIE))
                dcf.CauseOfDeathURIE = dcf.ProcessedCauseOfDeathURIE;
            if (string.IsNullOrEmpty(dcf.CauseOfDeathURIPart2))
                dcf.CauseOfDeathURIPart2 = dcf.ProcessedCauseOfDeathURIPart2;
        }

        // Update titles for conditions taken from the Code (from table UIC 11 to lang of interface)
        public async Task<List<Condition>> UpdateTitleAsync(List<Condition> conditions)
        {
            // Overwrites each condition's Text with the title looked up from its code, one awaited
            // call per condition. The same list instance is returned, so the caller's list is
            // updated as well.
            foreach(var cond in conditions)
            {
                cond.Text = await DCComponentDependency.GetTitleFromCode(cond.Code);
            }
            return conditions;
        }

        public bool ShowTextualData()
        {
            // True when at least one of the six free-text cause fields on the live entity is
            // non-empty, and false when all are null or "".
            return !string.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathTextA)
                || !string.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathTextB)
                || !string.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathTextC)
                || !string.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathTextD)
                || !string.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathTextE)
                || !string.IsNullOrEmpty(TheDeathCertificateEntity.CauseOfDeathTextPart2);
        }
    
}
