/*
 * Loads the bound death certificate into the component each time parameters are set:
 * LoadCertificateAsync runs first, then SetPreprocessedAsync. Loading copies rule-engine and
 * code-edit results into TheDeathCertificateEntityForReport's ExtraFields and sets the
 * IsUCODComputed and IsCodeEditComputed flags. It then builds editable condition lists for lines
 * A–E and Part 2 and turns narrator strings into typed values, using -1 as the unset marker for
 * most coded fields. SetPreprocessedAsync afterwards fills the separate ConditionsAuto lists from
 * the Processed* fields.
 */
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.Utils;
using Microsoft.AspNetCore.Components;
using static DorisRuleEngine.DeathCertificate.Standard.AdministrativeData;
using DCComponent;
using System.Text.RegularExpressions;

namespace DCComponents
{
    /// <summary>
    /// Component for displaying and editing death certificate cause-of-death information.
    /// Contains conditions A–E/Part 2, narrator and Doris computed fields.
    /// </summary>
    public partial class CoreDeathCertificateComponent
    {
        // --- Condition collections ---
        private List<Condition> ConditionsA = [];
        private List<Condition> ConditionsB = [];
        private List<Condition> ConditionsC = [];
        private List<Condition> ConditionsD = [];
        private List<Condition> ConditionsE = [];
        private List<Condition> ConditionsP2 = [];
        /// <summary>
        /// The Auto lists start as null and are filled only by SetPreprocessedAsync, so they stay
        /// null while no entity has been supplied.
        /// </summary>
        private List<Condition> ConditionsAutoA;
        private List<Condition> ConditionsAutoB;
        private List<Condition> ConditionsAutoC;
        private List<Condition> ConditionsAutoD;
        private List<Condition> ConditionsAutoE;
        private List<Condition> ConditionsAutoP2;


        /// <summary>
        /// Combined with DisableEditing in IsSaveOrProcessingDisabled, so setting this alone is
        /// enough to block save and process.
        /// </summary>
        public bool IsProcessing = false;

        // --- Parameters ---
        [Parameter] public DeathCertificateFlat TheDeathCertificateEntity { get; set; } = null;
        [Parameter] public required IDCComponentDependency DCComponentDependency { get; set; } = null;
        [Parameter] public bool DisableLockButton { get; set; } = false;
        [Parameter] public bool DisableProcessButton { get; set; } = false;
        [Parameter] public string ExternalOutputTitle { get; set; } = null;
        [Parameter] public bool UIAutoUpdateCertificate { get; set; } = false;
        /// <summary>
        /// Set by UpdateCodEditComputed from the presence of the CE-* extra-field keys.
        /// </summary>
        public bool IsCodeEditComputed {  get; set; } = false;
        public bool IsUCODComputed { get; set; } = false;
        public bool IsSaveOrProcessingDisabled { get { return DisableEditing || IsProcessing; } } 
        public bool ShowSavedLabel {  get; set; } = false;

        // --- Computed / preprocessed values ---
        public string UnderlyingCauseOfDeathComputed { get; set; } = null;
        public string ClusterUnderlyingCauseOfDeathComputed { get; set; } = null;

        // --- Narrator fields ---
        public int? sexValue { get; set; } = null;
        /// <summary>
        /// Date fields are assigned only when their source string is non-empty; otherwise the value
        /// already held is left in place.
        /// </summary>
        public DateTime? DateBirth { get; set; } = null;
        public DateTime? DateDeath { get; set; } = null;
        public int? EstimatedAgeValue { get; set; } = null;
        public string EstimatedAgeType { get; set; } = null;
        public bool IsDateBirthDeathSet { get; set; } = false;
        public bool isEstimatedAgeSet { get; set; } = false;
        /// <summary>
        /// Refreshed to DateTime.Now on every load.
        /// </summary>
        public DateTime? Today { get; set; } = null;
        /// <summary>
        /// Holds -1 when the entity gives no parsable value, just like the other coded int fields
        /// that have a fallback in LoadCertificateAsync.
        /// </summary>
        public int? MannerOfDeath { get; set; } = null;
        public DateTime? MannerOfDeathDateOfExternalCauseOrPoisoning { get; set; } = null;
        public string MannerOfDeathDescriptionExternalCause { get; set; } = null;
        public int? MannerOfDeathPlaceOfOccuranceExternalCause { get; set; } = null;
        public int? SurgeryWasPerformed { get; set; } = null;
        public DateTime? SurgeryDate { get; set; } = null;
        public string SurgeryReason { get; set; } = null;
        public int? AutopsyWasRequested { get; set; } = null;
        public int? AutopsyFindings { get; set; } = null;
        public int? FetalOrInfantDeathMultiplePregnancy { get; set; } = null;
        public int? FetalOrInfantDeathStillborn { get; set; } = null;
        public int? FetalOrInfantDeathDeathWithin24h { get; set; } = null;
        public int? FetalOrInfantDeathBirthWeight { get; set; } = null;
        public int? FetalOrInfantDeathPregnancyWeeks { get; set; } = null;
        public int? FetalOrInfantDeathAgeMother { get; set; } = null;
        public string FetalOrInfantDeathPerinatalDescription { get; set; } = null;
        public int? MaternalDeathWasPregnant { get; set; } = null;
        public int? MaternalDeathTimeFromPregnancy { get; set; } = null;
        public int? MaternalDeathPregnancyContribute { get; set; } = null;

        public bool Changed { get; private set; } = false;

        // --- Lifecycle ---
        protected override async Task OnParametersSetAsync()
        {
            // Both steps run on every parameter set, so all lists and narrator values are rebuilt
            // from the current entity. Loading must come first, because it also fires the
            // auto-update hook and refreshes the computed-result flags.
            await LoadCertificateAsync(TheDeathCertificateEntity);
            await SetPreprocessedAsync(TheDeathCertificateEntity);
        }

        // --- Private methods ---

        private async Task SetPreprocessedAsync(DeathCertificateFlat dcf)
        {
            // With no entity the Auto lists keep whatever they held before.
            if (dcf == null) return;
            // No title is passed for processed lines, and the match level takes the fourth
            // argument slot where the user-entered lines pass their interval.
            ConditionsAutoA = await GetConditionsAsync(dcf.ProcessedCauseOfDeathCodeA, dcf.ProcessedCauseOfDeathURIA, null, dcf.ProcessedCauseOfDeathMatchLevelA);
            ConditionsAutoB = await GetConditionsAsync(dcf.ProcessedCauseOfDeathCodeB, dcf.ProcessedCauseOfDeathURIB, null, dcf.ProcessedCauseOfDeathMatchLevelB);
            ConditionsAutoC = await GetConditionsAsync(dcf.ProcessedCauseOfDeathCodeC, dcf.ProcessedCauseOfDeathURIC, null, dcf.ProcessedCauseOfDeathMatchLevelC);
            ConditionsAutoD = await GetConditionsAsync(dcf.ProcessedCauseOfDeathCodeD, dcf.ProcessedCauseOfDeathURID, null, dcf.ProcessedCauseOfDeathMatchLevelD);
            ConditionsAutoE = await GetConditionsAsync(dcf.ProcessedCauseOfDeathCodeE, dcf.ProcessedCauseOfDeathURIE, null, dcf.ProcessedCauseOfDeathMatchLevelE);

            // Removes each parenthesised run, stopping at the first closing bracket. For example
            // "X (note) Y" becomes "X  Y", and "(a(b)c)" loses only "(a(b)", leaving "c)".
            string pattern = @"\([^)]*\)";
            // Unlike the user-entered Part 2 line, which uses GetConditionsP2Async, the processed
            // Part 2 goes through the same GetConditionsAsync as lines A–E after parentheses are
            // stripped.
            ConditionsAutoP2 = await GetConditionsAsync(
                dcf.ProcessedCauseOfDeathCodePart2 != null ? Regex.Replace(dcf.ProcessedCauseOfDeathCodePart2, pattern, "") : null,
                dcf.ProcessedCauseOfDeathURIPart2 != null ? Regex.Replace(dcf.ProcessedCauseOfDeathURIPart2, pattern, "") : null,
                null, dcf.ProcessedCauseOfDeathMatchLevelPart2);
        }

        /// <summary>
        /// Copies rule-engine output (codes, errors, warnings, report and three report extra
        /// fields) from the loaded entity into the component and the report entity, then decides
        /// whether results count as computed.
        /// </summary>
        private void UpdateDorisComputed(DeathCertificateFlat dcf)
        {
            if (dcf == null) return;

            UnderlyingCauseOfDeathComputed = dcf.UnderlyingCauseOfDeathComputed;
            ClusterUnderlyingCauseOfDeathComputed = dcf.ClusterUnderlyingCauseOfDeathComputed;

            // These three are overwritten even when the source is null, so stale report text from
            // an earlier certificate is cleared.
            TheDeathCertificateEntityForReport.Errors = dcf.Errors;
            TheDeathCertificateEntityForReport.Warnings = dcf.Warnings;
            TheDeathCertificateEntityForReport.Report = dcf.Report;

            // The dictionary must exist before the indexed assignments below, which would
            // otherwise fail on a null dictionary.
            if (TheDeathCertificateEntityForReport.ExtraFields == null)
                TheDeathCertificateEntityForReport.ExtraFields = [];

            if (dcf.ExtraFields != null)
            {
                // Only keys present in the source are copied. A key missing from dcf leaves the
                // report entity's earlier value for that key untouched.
                if (dcf.ExtraFields.ContainsKey("ReportTabular"))
                    TheDeathCertificateEntityForReport.ExtraFields["ReportTabular"] = dcf.ExtraFields["ReportTabular"];
                if (dcf.ExtraFields.ContainsKey("ReportRuleFlow"))
                    TheDeathCertificateEntityForReport.ExtraFields["ReportRuleFlow"] = dcf.ExtraFields["ReportRuleFlow"];
                if (dcf.ExtraFields.ContainsKey("ReportRuleProgression"))
                    TheDeathCertificateEntityForReport.ExtraFields["ReportRuleProgression"] = dcf.ExtraFields["ReportRuleProgression"];
            }

            // Any non-empty report, warnings or errors string, or a non-empty ReportTabular value,
            // marks the result as computed. A ReportTabular key holding "" with all three strings
            // empty gives false.
            if (!string.IsNullOrEmpty(dcf.Report) || !string.IsNullOrEmpty(dcf.Warnings) || !string.IsNullOrEmpty(dcf.Errors) ||
                (dcf.ExtraFields != null && dcf.ExtraFields.ContainsKey("ReportTabular") && !string.IsNullOrEmpty(dcf.ExtraFields["ReportTabular"])))
                IsUCODComputed = true;
            else
                IsUCODComputed = false;
        }

        /// <summary>
        /// Copies the four CE-* check fields into the report entity and sets IsCodeEditComputed.
        /// The ExtraFields handling is the same as in UpdateDorisComputed.
        /// </summary>
        private void UpdateCodEditComputed(DeathCertificateFlat dcf)
        {
            if (dcf == null) return;

            if (TheDeathCertificateEntityForReport.ExtraFields == null)
                TheDeathCertificateEntityForReport.ExtraFields = [];

            if (dcf.ExtraFields != null)
            {
                if (dcf.ExtraFields.ContainsKey("CE-Checks"))
                    TheDeathCertificateEntityForReport.ExtraFields["CE-Checks"] = dcf.ExtraFields["CE-Checks"];
                if (dcf.ExtraFields.ContainsKey("CE-ImportantChecks"))
                    TheDeathCertificateEntityForReport.ExtraFields["CE-ImportantChecks"] = dcf.ExtraFields["CE-ImportantChecks"];
                if (dcf.ExtraFields.ContainsKey("CE-HighPriorityChecks"))
                    TheDeathCertificateEntityForReport.ExtraFields["CE-HighPriorityChecks"] = dcf.ExtraFields["CE-HighPriorityChecks"];
                if (dcf.ExtraFields.ContainsKey("CE-TabularReport"))
                    TheDeathCertificateEntityForReport.ExtraFields["CE-TabularReport"] = dcf.ExtraFields["CE-TabularReport"];
            }
            // Unlike the UCOD flag, this one depends only on a key being present: a CE-Checks
            // entry with an empty value still sets it to true.
            if (dcf.ExtraFields != null &&
                (dcf.ExtraFields.ContainsKey("CE-Checks") || dcf.ExtraFields.ContainsKey("CE-ImportantChecks") || dcf.ExtraFields.ContainsKey("CE-HighPriorityChecks") || dcf.ExtraFields.ContainsKey("CE-TabularReport")))
                IsCodeEditComputed = true;
            else
                IsCodeEditComputed = false;
        }

        /// <summary>
        /// Both titles are fetched only when the underlying cause code is non-empty. The cluster
        /// title is requested even if its own code is empty, and when the guard fails the earlier
        /// titles are kept.
        /// </summary>
        private async Task UpdateUCTitle()
        {
            if (!String.IsNullOrEmpty(UnderlyingCauseOfDeathComputed))
            {
                UnderlyingCause = await DCComponentDependency.GetTitleFromCode(UnderlyingCauseOfDeathComputed);
                UnderlyingCauseComplete = await DCComponentDependency.GetTitleFromCode(ClusterUnderlyingCauseOfDeathComputed);
            }
        }

        /// <summary>
        /// When auto-update is on, the first call only clears UIAutoUpdateFirstLoad and returns.
        /// Each later call passes the current parameter entity to UpdateFlat, with no null check
        /// here.
        /// </summary>
        public void UIAutoUpdateOccurred()
        {
            if (UIAutoUpdateCertificate)
            {
                if (UIAutoUpdateFirstLoad)
                {
                    UIAutoUpdateFirstLoad = false;
                    return;
                }
                UpdateFlat(TheDeathCertificateEntity);
            }
        }

        private async Task LoadCertificateAsync(DeathCertificateFlat dcf)
        {
            // Runs before the null guard and before any field is refreshed from dcf, so at this
            // point the component's fields still hold the values from the previous load.
            UIAutoUpdateOccurred();

            if (dcf == null) return;

            // Must run before UpdateUCTitle at the end, which reads the
            // UnderlyingCauseOfDeathComputed value set here.
            UpdateDorisComputed(dcf);
            UpdateCodEditComputed(dcf);

            // The processed title string is reused only when it has exactly the same length as the
            // code string, for example 12 and 12; any mismatch or null passes null. The list is
            // then passed through UpdateTitleAsync.
            ConditionsA = await GetConditionsAsync(dcf.CauseOfDeathCodeA, dcf.CauseOfDeathURIA,
                dcf.CauseOfDeathCodeA != null && dcf.ProcessedCauseOfDeathEntityTitleA != null && dcf.CauseOfDeathCodeA.Length == dcf.ProcessedCauseOfDeathEntityTitleA.Length ? dcf.ProcessedCauseOfDeathEntityTitleA : null,
                dcf.IntervalA);
            ConditionsA = await UpdateTitleAsync(ConditionsA);

            ConditionsB = await GetConditionsAsync(dcf.CauseOfDeathCodeB, dcf.CauseOfDeathURIB,
                dcf.CauseOfDeathCodeB != null && dcf.ProcessedCauseOfDeathEntityTitleB != null && dcf.CauseOfDeathCodeB.Length == dcf.ProcessedCauseOfDeathEntityTitleB.Length ? dcf.ProcessedCauseOfDeathEntityTitleB : null,
                dcf.IntervalB);
            ConditionsB = await UpdateTitleAsync(ConditionsB);

            ConditionsC = await GetConditionsAsync(dcf.CauseOfDeathCodeC, dcf.CauseOfDeathURIC,
                dcf.CauseOfDeathCodeC != null && dcf.ProcessedCauseOfDeathEntityTitleC != null && dcf.CauseOfDeathCodeC.Length == dcf.ProcessedCauseOfDeathEntityTitleC.Length ? dcf.ProcessedCauseOfDeathEntityTitleC : null,
                dcf.IntervalC);
            ConditionsC = await UpdateTitleAsync(ConditionsC);

            ConditionsD = await GetConditionsAsync(dcf.CauseOfDeathCodeD, dcf.CauseOfDeathURID,
                dcf.CauseOfDeathCodeD != null && dcf.ProcessedCauseOfDeathEntityTitleD != null && dcf.CauseOfDeathCodeD.Length == dcf.ProcessedCauseOfDeathEntityTitleD.Length ? dcf.ProcessedCauseOfDeathEntityTitleD : null,
                dcf.IntervalD);
            ConditionsD = await UpdateTitleAsync(ConditionsD);

            ConditionsE = await GetConditionsAsync(dcf.CauseOfDeathCodeE, dcf.CauseOfDeathURIE,
                dcf.CauseOfDeathCodeE != null && dcf.ProcessedCauseOfDeathEntityTitleE != null && dcf.CauseOfDeathCodeE.Length == dcf.ProcessedCauseOfDeathEntityTitleE.Length ? dcf.ProcessedCauseOfDeathEntityTitleE : null,
                dcf.IntervalE);
            ConditionsE = await UpdateTitleAsync(ConditionsE);

            // Part 2 uses its own loader and takes no interval argument.
            ConditionsP2 = await GetConditionsP2Async(dcf.CauseOfDeathCodePart2, dcf.CauseOfDeathURIPart2,
                dcf.CauseOfDeathCodePart2 != null && dcf.ProcessedCauseOfDeathEntityTitlePart2 != null && dcf.CauseOfDeathCodePart2.Length == dcf.ProcessedCauseOfDeathEntityTitlePart2.Length ? dcf.ProcessedCauseOfDeathEntityTitlePart2 : null);
            ConditionsP2 = await UpdateTitleAsync(ConditionsP2);

            // Narrator initialisation
            Today = DateTime.Now;
            sexValue = ParseSex(dcf.Sex);
            // A sex that ParseSex cannot map is stored as -1, the same unset marker as the fields
            // below.
            if (sexValue == null) sexValue = -1;
            // The standard duration string is split into a numeric value and a unit type; both
            // fields stay unchanged when the string is null or empty.
            if (dcf.EstimatedAge != null && dcf.EstimatedAge != "")
            {
                EstimatedAgeValue = Utils.DurationFromStandardGetValue(dcf.EstimatedAge);
                EstimatedAgeType = Utils.DurationFromStandardGetType(dcf.EstimatedAge);
            }
            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // read, which aborts the rest of the load.
            if (dcf.DateBirth != null && dcf.DateBirth != "") DateBirth = DateTime.Parse(dcf.DateBirth);
            if (dcf.DateDeath != null && dcf.DateDeath != "") DateDeath = DateTime.Parse(dcf.DateDeath);
            // ParseInt returns a nullable int; a null result, or a missing string, is then
            // replaced by -1.
            if (dcf.MannerOfDeath != null && dcf.MannerOfDeath != "") MannerOfDeath = dcf.MannerOfDeath.ParseInt();
            if (MannerOfDeath == null) MannerOfDeath = -1;
            if (dcf.MannerOfDeathDateOfExternalCauseOrPoisoning != null && dcf.MannerOfDeathDateOfExternalCauseOrPoisoning != "")
                MannerOfDeathDateOfExternalCauseOrPoisoning = DateTime.Parse(dcf.MannerOfDeathDateOfExternalCauseOrPoisoning);
            MannerOfDeathDescriptionExternalCause = dcf.MannerOfDeathDescriptionExternalCause;
            if (dcf.MannerOfDeathPlaceOfOccuranceExternalCause != null && dcf.MannerOfDeathPlaceOfOccuranceExternalCause != "")
                MannerOfDeathPlaceOfOccuranceExternalCause = dcf.MannerOfDeathPlaceOfOccuranceExternalCause.ParseInt();
            if (MannerOfDeathPlaceOfOccuranceExternalCause == null) MannerOfDeathPlaceOfOccuranceExternalCause = -1;
            if (dcf.SurgeryWasPerformed != null && dcf.SurgeryWasPerformed != "")
                SurgeryWasPerformed = dcf.SurgeryWasPerformed.ParseInt();
            if (SurgeryWasPerformed == null) SurgeryWasPerformed = -1;
            if (dcf.SurgeryDate != null && dcf.SurgeryDate != "") SurgeryDate = DateTime.Parse(dcf.SurgeryDate);
            SurgeryReason = dcf.SurgeryReason;
            if (dcf.AutopsyWasRequested != null && dcf.AutopsyWasRequested != "")
                AutopsyWasRequested = dcf.AutopsyWasRequested.ParseInt();
            if (AutopsyWasRequested == null) AutopsyWasRequested = -1;
            if (dcf.AutopsyFindings != null && dcf.AutopsyFindings != "")
                AutopsyFindings = dcf.AutopsyFindings.ParseInt();
            if (AutopsyFindings == null) AutopsyFindings = -1;
            if (dcf.FetalOrInfantDeathMultiplePregnancy != null && dcf.FetalOrInfantDeathMultiplePregnancy != "")
                FetalOrInfantDeathMultiplePregnancy = dcf.FetalOrInfantDeathMultiplePregnancy.ParseInt();
            if (FetalOrInfantDeathMultiplePregnancy == null) FetalOrInfantDeathMultiplePregnancy = -1;
            if (dcf.FetalOrInfantDeathStillborn != null && dcf.FetalOrInfantDeathStillborn != "")
                FetalOrInfantDeathStillborn = dcf.FetalOrInfantDeathStillborn.ParseInt();
            if (FetalOrInfantDeathStillborn == null) FetalOrInfantDeathStillborn = -1;
            // These four perinatal numbers get no -1 fallback. They stay null, or keep an earlier
            // value, when the source is empty.
            if (dcf.FetalOrInfantDeathDeathWithin24h != null && dcf.FetalOrInfantDeathDeathWithin24h != "")
                FetalOrInfantDeathDeathWithin24h = dcf.FetalOrInfantDeathDeathWithin24h.ParseInt();
            if (dcf.FetalOrInfantDeathBirthWeight != null && dcf.FetalOrInfantDeathBirthWeight != "")
                FetalOrInfantDeathBirthWeight = dcf.FetalOrInfantDeathBirthWeight.ParseInt();
            if (dcf.FetalOrInfantDeathPregnancyWeeks != null && dcf.FetalOrInfantDeathPregnancyWeeks != "")
                FetalOrInfantDeathPregnancyWeeks = dcf.FetalOrInfantDeathPregnancyWeeks.ParseInt();
            if (dcf.FetalOrInfantDeathAgeMother != null && dcf.FetalOrInfantDeathAgeMother != "")
                FetalOrInfantDeathAgeMother = dcf.FetalOrInfantDeathAgeMother.ParseInt();
            // Free-text fields are copied as is, including null.
            FetalOrInfantDeathPerinatalDescription = dcf.FetalOrInfantDeathPerinatalDescription;
            if (dcf.MaternalDeathWasPregnant != null && dcf.MaternalDeathWasPregnant != "")
                MaternalDeathWasPregnant = dcf.MaternalDeathWasPregnant.ParseInt();
            if (MaternalDeathWasPregnant == null) MaternalDeathWasPregnant = -1;
            if (dcf.MaternalDeathTimeFromPregnancy != null && dcf.MaternalDeathTimeFromPregnancy != "")
                MaternalDeathTimeFromPregnancy = dcf.MaternalDeathTimeFromPregnancy.ParseInt();
            if (MaternalDeathTimeFromPregnancy == null) MaternalDeathTimeFromPregnancy = -1;
            if (dcf.MaternalDeathPregnancyContribute != null && dcf.MaternalDeathPregnancyContribute != "")
                MaternalDeathPregnancyContribute = dcf.MaternalDeathPregnancyContribute.ParseInt();
            if (MaternalDeathPregnancyContribute == null) MaternalDeathPregnancyContribute = -1;

            // Runs last so the title lookup sees the computed codes set by UpdateDorisComputed
            // during this load.
            await UpdateUCTitle();
        }
    }
}
