/*
 * Builds this component's whole UI in code with RenderTreeBuilder. The layout is a row of two
 * Size-6 columns: the left holds the certificate input cards and the right holds the computed
 * results. An optional footer of action buttons sits beneath the row. Card builders hand their
 * work to small helpers, and each helper wraps its output in OpenRegion so it can number its own
 * frames from 0 without clashing with the caller's sequence numbers. Inputs are bound by hand with
 * the Value, ValueChanged and ValueExpression trio, and each input also gets a section-level
 * Change callback. Shared flags such as DisableEditing, DisableLockButton, DisableProcessButton,
 * IsSaveOrProcessingDisabled and IsProcessing decide which controls are enabled or rendered at
 * all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DorisRuleEngine.DeathCertificate.Standard;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using StructuredView;

namespace DCComponents
{
    public partial class CoreDeathCertificateComponent : ComponentBase
    {
        /// <summary>
        /// Inline style applied to every RadzenLabel produced by AddLabel, including the
        /// saved-message label in the footer.
        /// </summary>
        private const string FormLabelStyle = "margin-right: 1rem; vertical-align: central;";
        /// <summary>
        /// Shared CSS class for dropdowns, numerics and date pickers; text areas use their own
        /// w-100 class instead.
        /// </summary>
        private const string FieldInputClass = "rz-ml-2 w-100";
        /// <summary>
        /// Display format passed to every RadzenDatePicker through AddDatePicker.
        /// </summary>
        private const string DatePickerFormat = "yyyy/MM/dd";
        /// <summary>
        /// Upper bound for the hours-after-birth numeric; with the fixed Min of 0 in AddNumeric the
        /// accepted range is 0 to 24.
        /// </summary>
        private const int MaxHoursAfterBirth = 24;
        /// <summary>
        /// Upper bound for the birth weight numeric, giving a range of 0 to 100000.
        /// </summary>
        private const int MaxBirthWeight = 100000;
        /// <summary>
        /// Shared upper bound for both the completed-weeks and the mother's-age numerics, so each
        /// accepts 0 to 1000.
        /// </summary>
        private const int MaxFetalValue = 1000;

        /// <summary>
        /// Sequence numbers here belong to this method's own frames; the ChildContent lambda builds
        /// a separate fragment, so AddColumn can reuse 0 and 1 inside it without conflict.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddAttribute(1, "class", "rz-text-align-left rz-mb-12");
            builder.AddAttribute(2, "Gap", "0.5rem");
            builder.AddAttribute(3, "RowGap", "0.5rem");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(row =>
            {
                AddColumn(row, 0, "rz-py-0 rz-px-2", BuildCertificateForm);
                AddColumn(row, 1, "rz-py-0 rz-px-2", BuildComputedResults);
            }));
            builder.CloseComponent();

            // The footer is emitted when at least one of locking, processing or editing is
            // enabled; with all three Disable flags set, no footer frame is produced at all.
            if (!DisableLockButton || !DisableProcessButton || !DisableEditing)
            {
                builder.OpenComponent<RadzenFooter>(5);
                // MessageColor is inserted verbatim into the inline style, so it must be a valid
                // CSS color; a null value gives an empty background-color declaration.
                builder.AddAttribute(6, "Style", string.Format("text-align: right; background-color: {0};", MessageColor));
                builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildFooter);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Stacks the seven input cards in a fixed order, then adds an italic line beginning with
        /// '*', the same marker appended by AddSectionTitle when required, by AddSubheading and by
        /// the surgery field labels.
        /// </summary>
        private void BuildCertificateForm(RenderTreeBuilder column)
        {
            AddCard(column, 0, "mt-2 mb-4 rz-text-align-left", BuildAdministrativeDataCard);
            AddCard(column, 1, " rz-text-align-left", BuildCausesOfDeathCard);
            AddCard(column, 2, "rz-text-align-left", BuildMannerOfDeathCard);
            AddCard(column, 3, "mt-2 mb-4 rz-text-align-left", BuildSurgeryCard);
            AddCard(column, 4, "mt-2 mb-4 rz-text-align-left", BuildAutopsyCard);
            AddCard(column, 5, "mt-2 mb-4 rz-text-align-left", BuildFetalOrInfantDeathCard);
            AddCard(column, 6, "mt-2 mb-4 rz-text-align-left", BuildMaternalDeathCard);
            column.OpenElement(7, "i");
            column.AddContent(8, "*");
            column.AddContent(9, L("DORIS_Web_WS_FieldsNotUsed"));
            column.CloseElement();
        }

        /// <summary>
        /// The two date pickers constrain each other: birth may not be later than the death date,
        /// or Today when no death date is set, and death may not be earlier than birth nor later
        /// than Today. Both dates raise AgeChanged.
        /// </summary>
        private void BuildAdministrativeDataCard(RenderTreeBuilder card)
        {
            AddSectionTitle(card, 0, L("DORIS_DC_AdministrativeData"));
            card.OpenElement(1, "div");
            card.AddAttribute(2, "class", "card-body");
            // Sex stands alone via AddField; the following rows use AddRow with AddColumnField to
            // place two fields side by side.
            AddField(card, 3, L("DORIS_DC_AdministrativeDataSex"), "DropDownSex", field =>
                AddDropDown(field, 0, "DropDownSex", sexList, sexValue, value => sexValue = value, () => sexValue,
                    EventCallback.Factory.Create<object>(this, sexChanged)));
            AddRow(card, 4, row =>
            {
                AddColumnField(row, 0, "rz-pr-2", L("DORIS_DC_AdministrativeDataDateOfBirth"), "DatePickerDateOnlyTypeDateBirth", field =>
                    AddDatePicker(field, 0, "DatePickerDateOnlyTypeDateBirth", DateBirth, value => DateBirth = value, () => DateBirth,
                        EventCallback.Factory.Create<DateTime?>(this, AgeChanged), null, DateDeath.HasValue ? DateDeath : Today));
                AddColumnField(row, 1, null, L("DORIS_DC_AdministrativeDataDateOfDeath"), "DatePickerDateOnlyTypeDateDeath", field =>
                    AddDatePicker(field, 0, "DatePickerDateOnlyTypeDateDeath", DateDeath, value => DateDeath = value, () => DateDeath,
                        EventCallback.Factory.Create<DateTime?>(this, AgeChanged), DateBirth, Today));
            });
            AddRow(card, 5, row =>
            {
                // Estimated age has no upper bound because max is null, shows a placeholder and no
                // up/down buttons, and still keeps the helper's Min of 0.
                AddColumnField(row, 0, "rz-pr-2", L("DORIS_DC_AdministrativeDataEstimatedAge"), "NumericEstimatedAgeValue", field =>
                    AddNumeric(field, 0, "NumericEstimatedAgeValue", EstimatedAgeValue, value => EstimatedAgeValue = value, () => EstimatedAgeValue,
                        EventCallback.Factory.Create<int?>(this, EstimatedAgeChanged), null, L("DORIS_DC_AdministrativeDataEstimatedAgeValue"), false));
                // The unit dropdown shares EstimatedAgeChanged with the numeric, so changing
                // either value reaches the same handler.
                AddColumnField(row, 1, null, L("DORIS_DC_AdministrativeDataIntervalType"), "DropDownEstimatedAgeType", field =>
                    AddDropDown(field, 0, "DropDownEstimatedAgeType", durationList, EstimatedAgeType, value => EstimatedAgeType = value, () => EstimatedAgeType,
                        EventCallback.Factory.Create<object>(this, EstimatedAgeChanged)));
            });
            card.CloseElement();
        }

        /// <summary>
        /// Renders lines A to E plus Part 2. Each line is paired with its own condition list, auto
        /// list, change handler and stored cause text from TheDeathCertificateEntity. A line whose
        /// lists are still null shows only its caption.
        /// </summary>
        private void BuildCausesOfDeathCard(RenderTreeBuilder card)
        {
            AddSectionTitle(card, 0, L("DORIS_DC_FrameA"));
            card.OpenElement(1, "div");
            card.AddAttribute(2, "class", "card-body");
            // Line A uses its own placeholder key, lines B to E share one, and Part 2 has another.
            AddCauseLine(card, 3, L("DORIS_DC_Part1LineA"), "A", L("DORIS_DC_Part1LineAImmediate"),
                ConditionsA, ConditionsAutoA, OnConditionsAChanged, TheDeathCertificateEntity.CauseOfDeathTextA);
            AddCauseLine(card, 4, L("DORIS_DC_Part1LineB"), "B", L("DORIS_DC_Part1LineDueto"),
                ConditionsB, ConditionsAutoB, OnConditionsBChanged, TheDeathCertificateEntity.CauseOfDeathTextB);
            AddCauseLine(card, 5, L("DORIS_DC_Part1LineC"), "C", L("DORIS_DC_Part1LineDueto"),
                ConditionsC, ConditionsAutoC, OnConditionsCChanged, TheDeathCertificateEntity.CauseOfDeathTextC);
            AddCauseLine(card, 6, L("DORIS_DC_Part1LineD"), "D", L("DORIS_DC_Part1LineDueto"),
                ConditionsD, ConditionsAutoD, OnConditionsDChanged, TheDeathCertificateEntity.CauseOfDeathTextD);
            AddCauseLine(card, 7, L("DORIS_DC_Part1LineE"), "E", L("DORIS_DC_Part1LineDueto"),
                ConditionsE, ConditionsAutoE, OnConditionsEChanged, TheDeathCertificateEntity.CauseOfDeathTextE);
            AddCauseLine(card, 8, L("DORIS_DC_Part2"), "P2", L("DORIS_DC_Part2AdditionalCauses"),
                ConditionsP2, ConditionsAutoP2, OnConditionsP2Changed, TheDeathCertificateEntity.CauseOfDeathTextPart2);
            card.CloseElement();
        }

        /// <summary>
        /// Manner-of-death dropdown followed by two asterisked subsections: the external cause or
        /// poisoning (date and description) and the place of occurrence. Every control raises
        /// MannerOfDeathChanged.
        /// </summary>
        private void BuildMannerOfDeathCard(RenderTreeBuilder card)
        {
            AddSectionTitle(card, 0, L("DORIS_DC_MannerOfDeath"));
            card.OpenElement(1, "div");
            card.AddAttribute(2, "class", "card-body");
            AddField(card, 3, L("DORIS_DC_MannerOfDeath"), "DropDownMannerOfDeath", field =>
                AddDropDown(field, 0, "DropDownMannerOfDeath", mannerOfDeathList, MannerOfDeath, value => MannerOfDeath = value, () => MannerOfDeath,
                    EventCallback.Factory.Create<object>(this, MannerOfDeathChanged)));
            AddSubheading(card, 4, L("DORIS_DC_MannerOfDeathExternalCauseOrPoisoning"));
            // The external-cause date has no lower bound but cannot be later than Today.
            AddField(card, 5, L("DORIS_DC_MannerOfDeathDate"), "DatePickerDateOnlyTypeMannerOfDeathDateOfExternalCauseOrPoisoning", field =>
                AddDatePicker(field, 0, "DatePickerDateOnlyTypeMannerOfDeathDateOfExternalCauseOrPoisoning", MannerOfDeathDateOfExternalCauseOrPoisoning,
                    value => MannerOfDeathDateOfExternalCauseOrPoisoning = value, () => MannerOfDeathDateOfExternalCauseOrPoisoning,
                    EventCallback.Factory.Create<DateTime?>(this, MannerOfDeathChanged), null, Today));
            AddField(card, 6, L("DORIS_DC_MannerOfDeathDescribeHow"), "TextAreaMannerOfDeathDescriptionExternalCause", field =>
                AddTextArea(field, 0, "TextAreaMannerOfDeathDescriptionExternalCause", MannerOfDeathDescriptionExternalCause,
                    value => MannerOfDeathDescriptionExternalCause = value, () => MannerOfDeathDescriptionExternalCause,
                    EventCallback.Factory.Create<string>(this, MannerOfDeathChanged)));
            AddSubheading(card, 7, L("DORIS_DC_MannerOfDeathPlace"));
            AddField(card, 8, L("DORIS_DC_MannerOfDeathPlaceLabel"), "DropDownMannerOfDeathPlaceOfOccuranceExternalCause", field =>
                AddDropDown(field, 0, "DropDownMannerOfDeathPlaceOfOccuranceExternalCause", externalOccurenceList, MannerOfDeathPlaceOfOccuranceExternalCause,
                    value => MannerOfDeathPlaceOfOccuranceExternalCause = value, () => MannerOfDeathPlaceOfOccuranceExternalCause,
                    EventCallback.Factory.Create<object>(this, MannerOfDeathChanged)));
            card.CloseElement();
        }

        /// <summary>
        /// Unlike the other fields, the surgery-performed question is not built with AddField. Its
        /// caption is a plain div holding ConvertBoldMarkdownToHtml's result, and no RadzenLabel is
        /// tied to its dropdown. The date and reason labels pass '*' as a second argument to L. All
        /// three controls raise SurgeryChanged.
        /// </summary>
        private void BuildSurgeryCard(RenderTreeBuilder card)
        {
            AddSectionTitle(card, 0, L("DORIS_DC_Surgery"));
            card.OpenElement(1, "div");
            card.AddAttribute(2, "class", "card-body");
            // This wrapper div closes after the dropdown, so the caption and the dropdown share
            // the rz-py-2 spacing that AddField gives other fields.
            card.OpenElement(3, "div");
            card.AddAttribute(4, "class", "rz-py-2");
            card.OpenElement(5, "div");
            card.AddAttribute(6, "style", "margin-right: 1rem; vertical-align: middle;");
            card.AddContent(7, ConvertBoldMarkdownToHtml(L("DORIS_DC_SurgeryWasPerformed")));
            card.CloseElement();
            AddDropDown(card, 8, "DropDownSurgeryWasPerformed", booleanList, SurgeryWasPerformed, value => SurgeryWasPerformed = value, () => SurgeryWasPerformed,
                EventCallback.Factory.Create<object>(this, SurgeryChanged));
            card.CloseElement();
            // Surgery date is bounded only above, by Today.
            AddField(card, 9, L("DORIS_DC_SurgeryDate", "*"), "DatePickerDateOnlyTypeSurgeryDate", field =>
                AddDatePicker(field, 0, "DatePickerDateOnlyTypeSurgeryDate", SurgeryDate, value => SurgeryDate = value, () => SurgeryDate,
                    EventCallback.Factory.Create<DateTime?>(this, SurgeryChanged), null, Today));
            AddField(card, 10, L("DORIS_DC_SurgeryReason", "*"), "TextAreaSurgeryReason", field =>
                AddTextArea(field, 0, "TextAreaSurgeryReason", SurgeryReason, value => SurgeryReason = value, () => SurgeryReason,
                    EventCallback.Factory.Create<string>(this, SurgeryChanged)));
            card.CloseElement();
        }

        /// <summary>
        /// Title is marked required, so AddSectionTitle appends an asterisk. Both yes/no dropdowns
        /// draw from booleanList and raise AutopsyChanged.
        /// </summary>
        private void BuildAutopsyCard(RenderTreeBuilder card)
        {
            AddSectionTitle(card, 0, L("DORIS_DC_Autopsy"), true);
            card.OpenElement(1, "div");
            card.AddAttribute(2, "class", "card-body");
            AddField(card, 3, L("DORIS_DC_SurgeryAutopsy"), "DropDownAutopsyWasRequested", field =>
                AddDropDown(field, 0, "DropDownAutopsyWasRequested", booleanList, AutopsyWasRequested, value => AutopsyWasRequested = value, () => AutopsyWasRequested,
                    EventCallback.Factory.Create<object>(this, AutopsyChanged)));
            AddField(card, 4, L("DORIS_DC_SurgeryFindings"), "DropDownAutopsyFindings", field =>
                AddDropDown(field, 0, "DropDownAutopsyFindings", booleanList, AutopsyFindings, value => AutopsyFindings = value, () => AutopsyFindings,
                    EventCallback.Factory.Create<object>(this, AutopsyChanged)));
            card.CloseElement();
        }

        /// <summary>
        /// Required-title card whose four numerics all get Min 0 from AddNumeric and the maxima
        /// declared in the constants; every control raises FetalOrInfantDeathChanged.
        /// </summary>
        private void BuildFetalOrInfantDeathCard(RenderTreeBuilder card)
        {
            AddSectionTitle(card, 0, L("DORIS_DC_FetalOrInfantDeath"), true);
            card.OpenElement(1, "div");
            card.AddAttribute(2, "class", "card-body");
            AddField(card, 3, L("DORIS_DC_FetalOrInfantDeathMultiplePregnancy"), "DropDownFetalOrInfantDeathMultiplePregnancy", field =>
                AddDropDown(field, 0, "DropDownFetalOrInfantDeathMultiplePregnancy", booleanList, FetalOrInfantDeathMultiplePregnancy,
                    value => FetalOrInfantDeathMultiplePregnancy = value, () => FetalOrInfantDeathMultiplePregnancy,
                    EventCallback.Factory.Create<object>(this, FetalOrInfantDeathChanged)));
            AddField(card, 4, L("DORIS_DC_FetalOrInfantDeathStillborn"), "DropDownFetalOrInfantDeathStillborn", field =>
                AddDropDown(field, 0, "DropDownFetalOrInfantDeathStillborn", booleanList, FetalOrInfantDeathStillborn,
                    value => FetalOrInfantDeathStillborn = value, () => FetalOrInfantDeathStillborn,
                    EventCallback.Factory.Create<object>(this, FetalOrInfantDeathChanged)));
            AddField(card, 5, L("DORIS_DC_FetalOrInfantDeathIfDeathWithin"), "NumericFetalOrInfantDeathDeathWithin24h", field =>
                AddNumeric(field, 0, "NumericFetalOrInfantDeathDeathWithin24h", FetalOrInfantDeathDeathWithin24h,
                    value => FetalOrInfantDeathDeathWithin24h = value, () => FetalOrInfantDeathDeathWithin24h,
                    EventCallback.Factory.Create<int?>(this, FetalOrInfantDeathChanged), MaxHoursAfterBirth));
            AddField(card, 6, L("DORIS_DC_FetalOrInfantDeathBirthWeight"), "NumericFetalOrInfantDeathBirthWeight", field =>
                AddNumeric(field, 0, "NumericFetalOrInfantDeathBirthWeight", FetalOrInfantDeathBirthWeight,
                    value => FetalOrInfantDeathBirthWeight = value, () => FetalOrInfantDeathBirthWeight,
                    EventCallback.Factory.Create<int?>(this, FetalOrInfantDeathChanged), MaxBirthWeight));
            AddField(card, 7, L("DORIS_DC_FetalOrInfantDeathCompletedWeeks"), "NumericFetalOrInfantDeathPregnancyWeeks", field =>
                AddNumeric(field, 0, "NumericFetalOrInfantDeathPregnancyWeeks", FetalOrInfantDeathPregnancyWeeks,
                    value => FetalOrInfantDeathPregnancyWeeks = value, () => FetalOrInfantDeathPregnancyWeeks,
                    EventCallback.Factory.Create<int?>(this, FetalOrInfantDeathChanged), MaxFetalValue));
            AddField(card, 8, L("DORIS_DC_FetalOrInfantDeathAgeOfMother"), "NumericFetalOrInfantDeathAgeMother", field =>
                AddNumeric(field, 0, "NumericFetalOrInfantDeathAgeMother", FetalOrInfantDeathAgeMother,
                    value => FetalOrInfantDeathAgeMother = value, () => FetalOrInfantDeathAgeMother,
                    EventCallback.Factory.Create<int?>(this, FetalOrInfantDeathChanged), MaxFetalValue));
            AddField(card, 9, L("DORIS_DC_FetalOrInfantDeathPerinatal"), "TextAreaFetalOrInfantDeathPerinatalDescription", field =>
                AddTextArea(field, 0, "TextAreaFetalOrInfantDeathPerinatalDescription", FetalOrInfantDeathPerinatalDescription,
                    value => FetalOrInfantDeathPerinatalDescription = value, () => FetalOrInfantDeathPerinatalDescription,
                    EventCallback.Factory.Create<string>(this, FetalOrInfantDeathChanged)));
            card.CloseElement();
        }

        /// <summary>
        /// Three dropdowns, two yes/no from booleanList and the time-from-pregnancy choice from
        /// timePregnancyList, all raising MaternalDeathChanged.
        /// </summary>
        private void BuildMaternalDeathCard(RenderTreeBuilder card)
        {
            AddSectionTitle(card, 0, L("DORIS_DC_MaternalDeath"));
            card.OpenElement(1, "div");
            card.AddAttribute(2, "class", "card-body");
            AddField(card, 3, L("DORIS_DC_MaternalDeathPregnant"), "DropDownMaternalDeathWasPregnant", field =>
                AddDropDown(field, 0, "DropDownMaternalDeathWasPregnant", booleanList, MaternalDeathWasPregnant,
                    value => MaternalDeathWasPregnant = value, () => MaternalDeathWasPregnant,
                    EventCallback.Factory.Create<object>(this, MaternalDeathChanged)));
            AddField(card, 4, L("DORIS_DC_MaternalDeathTimeFromPregnancy"), "DropDownMaternalDeathTimeFromPregnancy", field =>
                AddDropDown(field, 0, "DropDownMaternalDeathTimeFromPregnancy", timePregnancyList, MaternalDeathTimeFromPregnancy,
                    value => MaternalDeathTimeFromPregnancy = value, () => MaternalDeathTimeFromPregnancy,
                    EventCallback.Factory.Create<object>(this, MaternalDeathChanged)));
            AddField(card, 5, L("DORIS_DC_MaternalDeathPregnancyContribute"), "DropDownMaternalDeathPregnancyContribute", field =>
                AddDropDown(field, 0, "DropDownMaternalDeathPregnancyContribute", booleanList, MaternalDeathPregnancyContribute,
                    value => MaternalDeathPregnancyContribute = value, () => MaternalDeathPregnancyContribute,
                    EventCallback.Factory.Create<object>(this, MaternalDeathChanged)));
            card.CloseElement();
        }

        /// <summary>
        /// The CodEdit report appears when IsCodeEditComputed is set, and the underlying-cause and
        /// DORIS report cards appear together when IsUCODComputed is set. With neither flag the
        /// column renders empty. Each card keeps a fixed sequence number, so the diff matches cards
        /// correctly whichever ones are present.
        /// </summary>
        private void BuildComputedResults(RenderTreeBuilder column)
        {
            if (IsCodeEditComputed)
            {
                AddCard(column, 0, "my-4 rz-text-align-left", BuildCodEditReportCard);
            }
            if (IsUCODComputed)
            {
                AddCard(column, 1, "rz-mt-2 rz-mb-4 rz-text-align-left", BuildUnderlyingCauseCard);
                AddCard(column, 2, "my-4 rz-text-align-left", BuildDorisReportCard);
            }
        }

        /// <summary>
        /// Embeds StructuredViewsCodEdit with the shared dependency and
        /// TheDeathCertificateEntityForReport rather than the entity used by the input cards.
        /// </summary>
        private void BuildCodEditReportCard(RenderTreeBuilder card)
        {
            card.OpenElement(0, "div");
            card.AddAttribute(1, "class", "rz-text-align-left");
            AddHeading(card, 2, ReportTitle(L("DORIS_Web_WS_ReportCodEdit")));
            card.CloseElement();
            card.OpenElement(3, "div");
            card.AddAttribute(4, "class", "card-body");
            card.OpenComponent<StructuredViewsCodEdit>(5);
            card.AddAttribute(6, "DCComponentDependency", DCComponentDependency);
            card.AddAttribute(7, "TheDeathCertificateEntity", TheDeathCertificateEntityForReport);
            card.CloseComponent();
            card.CloseElement();
        }

        /// <summary>
        /// Heading uses ExternalOutputTitle when non-null, otherwise the text from L. The body
        /// lists up to two computed causes, each shown only when its computed string is present.
        /// </summary>
        private void BuildUnderlyingCauseCard(RenderTreeBuilder card)
        {
            card.OpenElement(0, "div");
            AddHeading(card, 1, ExternalOutputTitle ?? L("DORIS_Web_WS_Output"));
            card.CloseElement();
            card.OpenElement(2, "div");
            card.AddAttribute(3, "class", "card-body");
            // A null, empty or whitespace-only underlying cause hides this entry, together with
            // its detail.
            if (!string.IsNullOrWhiteSpace(UnderlyingCauseOfDeathComputed))
            {
                AddComputedCause(card, 4, "list-item", L("DORIS_Web_WS_UnderlyingCauseOfDeath"),
                    UnderlyingCauseOfDeathComputed, UnderlyingCause);
            }
            // The cluster cause appears only when it is non-blank and contains '/' or '&'. For
            // example, 'A/B' or 'A&B' is shown, while a single non-blank 'A' is hidden.
            if (!string.IsNullOrWhiteSpace(ClusterUnderlyingCauseOfDeathComputed)
                && (ClusterUnderlyingCauseOfDeathComputed.Contains("/") || ClusterUnderlyingCauseOfDeathComputed.Contains("&")))
            {
                AddComputedCause(card, 5, "list-item rz-mt-4", L("DORIS_Web_WS_IntegralUnderlyingCauseOfDeath"),
                    ClusterUnderlyingCauseOfDeathComputed, UnderlyingCauseComplete);
            }
            card.CloseElement();
        }

        /// <summary>
        /// Same layout as the CodEdit report card, but embeds StructuredViews.
        /// </summary>
        private void BuildDorisReportCard(RenderTreeBuilder card)
        {
            card.OpenElement(0, "div");
            card.AddAttribute(1, "class", "rz-text-align-left");
            AddHeading(card, 2, ReportTitle(L("DORIS_Web_WS_ReportDoris")));
            card.CloseElement();
            card.OpenElement(3, "div");
            card.AddAttribute(4, "class", "card-body");
            card.OpenComponent<StructuredViews>(5);
            card.AddAttribute(6, "DCComponentDependency", DCComponentDependency);
            card.AddAttribute(7, "TheDeathCertificateEntity", TheDeathCertificateEntityForReport);
            card.CloseComponent();
            card.CloseElement();
        }

        /// <summary>
        /// Each footer control sits behind its own flag. The saved message goes through AddLabel,
        /// so it points at the DropDownSex control name. The lock toggle calls SwitchModify on
        /// click and is disabled only while IsProcessing, independent of
        /// IsSaveOrProcessingDisabled.
        /// </summary>
        private void BuildFooter(RenderTreeBuilder footer)
        {
            if (ShowSavedLabel)
            {
                AddLabel(footer, 0, MessageSaved, "DropDownSex");
            }
            if (!DisableLockButton)
            {
                footer.OpenComponent<RadzenToggleButton>(1);
                footer.AddAttribute(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => SwitchModify()));
                footer.AddAttribute(3, "Icon", "lock");
                footer.AddAttribute(4, "ToggleIcon", "lock_open");
                footer.AddAttribute(5, "ButtonStyle", ButtonStyle.Primary);
                footer.AddAttribute(6, "Shade", Shade.Lighter);
                footer.AddAttribute(7, "ToggleShade", Shade.Dark);
                // Icon-only toggle, so an aria-label supplies its accessible name.
                footer.AddAttribute(8, "InputAttributes", new Dictionary<string, object> { { "aria-label", "Primary icon button" } });
                footer.AddAttribute(9, "Disabled", IsProcessing);
                footer.CloseComponent();
            }
            if (!DisableProcessButton)
            {
                // Both compute buttons appear or vanish together under DisableProcessButton and
                // share AddButton's disabled rule.
                AddButton(footer, 10, L("DORIS_Web_WS_ComputeCodEdit"), ProcessCodEdit);
                AddButton(footer, 11, L("DORIS_Web_WS_ComputeDORIS"), Process);
            }
            // Save is shown when the lock button is available or saving is not disabled. With the
            // lock button enabled and IsSaveOrProcessingDisabled true, Save still renders, but
            // AddButton disables it.
            if (!DisableLockButton || !IsSaveOrProcessingDisabled)
            {
                AddButton(footer, 12, L("DORIS_UI_Save"), Save);
            }
        }

        /// <summary>
        /// Prefixes the report name with ExternalOutputTitle and ' - ': title 'T' with report 'R'
        /// gives 'T - R', and a null title gives just 'R'. An empty title is not null, so it yields
        /// ' - R'.
        /// </summary>
        private string ReportTitle(string report)
        {
            return ExternalOutputTitle != null ? ExternalOutputTitle + " - " + report : report;
        }

        /// <summary>
        /// Wraps content in a RadzenColumn of Size 6 inside its own region. The class attribute is
        /// left out when cssClass is null, as AddColumnField does for the second column of a row.
        /// </summary>
        private static void AddColumn(RenderTreeBuilder builder, int sequence, string? cssClass, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddAttribute(1, "Size", 6);
            if (cssClass != null)
            {
                builder.AddAttribute(2, "class", cssClass);
            }
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// RadzenRow with fixed vertical padding; the administrative card uses it to set two column
        /// fields side by side.
        /// </summary>
        private static void AddRow(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenRow>(0);
            builder.AddAttribute(1, "class", "rz-py-2");
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// RadzenCard with the caller's class string; every card in both columns is created here.
        /// </summary>
        private static void AddCard(RenderTreeBuilder builder, int sequence, string cssClass, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenCard>(0);
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// RadzenText in H6 style; a null text adds an empty content frame.
        /// </summary>
        private static void AddHeading(RenderTreeBuilder builder, int sequence, string? text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenText>(0);
            builder.AddAttribute(1, "TextStyle", TextStyle.H6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Heading inside a div; when required is true an asterisk is appended, so 'X' becomes
        /// 'X*'.
        /// </summary>
        private static void AddSectionTitle(RenderTreeBuilder builder, int sequence, string title, bool required = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            AddHeading(builder, 1, required ? title + "*" : title);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Bold paragraph that always ends with an asterisk, whatever text is passed in.
        /// </summary>
        private static void AddSubheading(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "p");
            builder.OpenElement(1, "strong");
            builder.AddContent(2, text);
            builder.AddContent(3, "*");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// RadzenLabel whose Component parameter carries a control name. Callers pass the same
        /// string as the Name of the input they build, and that shared string is how a label and
        /// its control are linked.
        /// </summary>
        private static void AddLabel(RenderTreeBuilder builder, int sequence, string? text, string component)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenLabel>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Component", component);
            builder.AddAttribute(3, "Style", FormLabelStyle);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Padded div holding the label followed by the control fragment; the fragment is added as
        /// content, so it renders inside this div.
        /// </summary>
        private static void AddField(RenderTreeBuilder builder, int sequence, string label, string component, RenderFragment control)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rz-py-2");
            AddLabel(builder, 2, label, component);
            builder.AddContent(3, control);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Column variant of AddField used inside AddRow; label and control sit directly in the
        /// column without the padded div.
        /// </summary>
        private static void AddColumnField(RenderTreeBuilder builder, int sequence, string? cssClass, string label, string component, RenderFragment control)
        {
            AddColumn(builder, sequence, cssClass, column =>
            {
                AddLabel(column, 0, label, component);
                column.AddContent(1, control);
            });
        }

        /// <summary>
        /// Dropdown for any value type. Items become anonymous objects whose Value and Text names
        /// must match ValueProperty and TextProperty, and each display text goes through L.
        /// setValue updates the backing member through ValueChanged, while change separately
        /// reaches the section handler. Disabled follows DisableEditing.
        /// </summary>
        private void AddDropDown<TValue>(RenderTreeBuilder builder, int sequence, string name, IEnumerable<KeyValuePair<TValue, string>> items,
            TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression, EventCallback<object> change)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDropDown<TValue>>(0);
            builder.AddAttribute(1, "class", FieldInputClass);
            // The projection is rebuilt on every render, so changes to the source list appear on
            // the next render.
            builder.AddAttribute(2, "Data", items.Select(kv => new { Value = kv.Key, Text = L(kv.Value) }));
            builder.AddAttribute(3, "TextProperty", "Text");
            builder.AddAttribute(4, "ValueProperty", "Value");
            builder.AddAttribute(5, "Change", change);
            builder.AddAttribute(6, "Disabled", DisableEditing);
            builder.AddAttribute(7, "Name", name);
            builder.AddAttribute(8, "Value", value);
            // ValueChanged with Value and ValueExpression replicates what @bind-Value would
            // generate; ValueExpression identifies the bound member to the component.
            builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.AddAttribute(10, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Integer input bounded below by 0 and above by max, which leaves it unbounded when null.
        /// Only the estimated-age field changes placeholder and showUpDown from their defaults.
        /// </summary>
        private void AddNumeric(RenderTreeBuilder builder, int sequence, string name, int? value, Action<int?> setValue,
            Expression<Func<int?>> valueExpression, EventCallback<int?> change, decimal? max, string? placeholder = null, bool showUpDown = true)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenNumeric<int?>>(0);
            builder.AddAttribute(1, "InputAttributes", new Dictionary<string, object> { { "aria-label", "enter value" } });
            builder.AddAttribute(2, "TextAlign", TextAlign.Right);
            builder.AddAttribute(3, "class", FieldInputClass);
            builder.AddAttribute(4, "Min", 0m);
            builder.AddAttribute(5, "Max", max);
            builder.AddAttribute(6, "Disabled", DisableEditing);
            builder.AddAttribute(7, "ShowUpDown", showUpDown);
            builder.AddAttribute(8, "Change", change);
            builder.AddAttribute(9, "Placeholder", placeholder);
            builder.AddAttribute(10, "Name", name);
            builder.AddAttribute(11, "Value", value);
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.AddAttribute(13, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Date picker bound like the dropdown; a null min or max leaves that side open, and dates
        /// display in DatePickerFormat.
        /// </summary>
        private void AddDatePicker(RenderTreeBuilder builder, int sequence, string name, DateTime? value, Action<DateTime?> setValue,
            Expression<Func<DateTime?>> valueExpression, EventCallback<DateTime?> change, DateTime? min, DateTime? max)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDatePicker<DateTime?>>(0);
            builder.AddAttribute(1, "class", FieldInputClass);
            builder.AddAttribute(2, "Min", min);
            builder.AddAttribute(3, "Max", max);
            builder.AddAttribute(4, "Disabled", DisableEditing);
            builder.AddAttribute(5, "Change", change);
            builder.AddAttribute(6, "DateFormat", DatePickerFormat);
            builder.AddAttribute(7, "Name", name);
            builder.AddAttribute(8, "Value", value);
            builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.AddAttribute(10, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Full-width text area bound like the other inputs and disabled with DisableEditing.
        /// </summary>
        private void AddTextArea(RenderTreeBuilder builder, int sequence, string name, string? value, Action<string> setValue,
            Expression<Func<string>> valueExpression, EventCallback<string> change)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenTextArea>(0);
            builder.AddAttribute(1, "Change", change);
            builder.AddAttribute(2, "class", "w-100");
            builder.AddAttribute(3, "aria-label", "TextArea");
            builder.AddAttribute(4, "Disabled", DisableEditing);
            builder.AddAttribute(5, "Name", name);
            builder.AddAttribute(6, "Value", value);
            builder.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.AddAttribute(8, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Always renders the caption div, then adds a DeathCertificate.Line only when both
        /// condition lists are non-null. The Line gets the stored text, the auto list and
        /// ShowTextualData() evaluated at render time. Edits return through onConditionsChanged,
        /// wrapped in an EventCallback on this component.
        /// </summary>
        private void AddCauseLine(RenderTreeBuilder builder, int sequence, string caption, string lineName, string placeholder,
            List<Condition>? conditions, List<Condition>? conditionsAuto, Action<List<Condition>> onConditionsChanged, string? text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddContent(1, caption);
            builder.CloseElement();
            if (conditions != null && conditionsAuto != null)
            {
                builder.OpenComponent<DeathCertificate.Line>(2);
                builder.AddAttribute(3, "DCComponentDependency", DCComponentDependency);
                // The Line's IsSaveDisabled follows DisableEditing, not
                // IsSaveOrProcessingDisabled.
                builder.AddAttribute(4, "IsSaveDisabled", DisableEditing);
                builder.AddAttribute(5, "LineName", lineName);
                builder.AddAttribute(6, "Placeholder", placeholder);
                builder.AddAttribute(7, "Conditions", conditions);
                builder.AddAttribute(8, "ConditionsChanged", EventCallback.Factory.Create(this, onConditionsChanged));
                builder.AddAttribute(9, "ConditionsAuto", conditionsAuto);
                builder.AddAttribute(10, "Text", text);
                builder.AddAttribute(11, "ShowProcessedData", ShowTextualData());
                builder.CloseComponent();
            }
            builder.CloseRegion();
        }

        /// <summary>
        /// Caption heading followed by the value and an optional bracketed detail: value 'X' with
        /// detail 'Y' renders as 'X (Y)', and without a detail only 'X'.
        /// </summary>
        private static void AddComputedCause(RenderTreeBuilder builder, int sequence, string cssClass, string caption, string? value, string? detail)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            AddHeading(builder, 2, caption);
            builder.OpenComponent<RadzenText>(3);
            builder.AddAttribute(4, "TextStyle", TextStyle.Body1);
            builder.AddAttribute(5, "class", "rz-ml-2");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(0, value);
                // A null or empty detail suppresses the span.
                if (!string.IsNullOrEmpty(detail))
                {
                    text.OpenElement(1, "span");
                    text.AddContent(2, " (");
                    text.AddContent(3, detail);
                    text.AddContent(4, ")");
                    text.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The async click handler is wrapped into an EventCallback on this component, so the
        /// component re-renders after the returned task completes. Every button built here is
        /// disabled while IsSaveOrProcessingDisabled holds.
        /// </summary>
        private void AddButton(RenderTreeBuilder builder, int sequence, string text, Func<Task> click)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenButton>(0);
            builder.AddAttribute(1, "ButtonStyle", ButtonStyle.Primary);
            builder.AddAttribute(2, "Text", text);
            builder.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, click));
            builder.AddAttribute(4, "Disabled", IsSaveOrProcessingDisabled);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
