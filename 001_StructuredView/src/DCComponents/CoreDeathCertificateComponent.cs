/*
 * Holds the state behind a death certificate view: the flat certificate record, an editing switch,
 * save-message text and colour, underlying-cause strings, and lookup tables that pair stored codes
 * with text keys. The tables are public instance fields. The durationList keys are the same unit
 * names that Utils.DurationFromStandardGetType returns and Utils.DurationToStandard accepts.
 */
using Microsoft.AspNetCore.Components;
using DorisRuleEngine;
using DorisRuleEngine.DeathCertificate;
using DorisRuleEngine.DeathCertificate.Standard;
using Microsoft.AspNetCore.Components.Web;

namespace DCComponents;

public partial class CoreDeathCertificateComponent : ComponentBase
{
    
    /// <summary>
    /// Starts as an empty DeathCertificateFlat, so the property is not null before anything assigns
    /// it.
    /// </summary>
    public DorisRuleEngine.DeathCertificate.Standard.DeathCertificateFlat TheDeathCertificateEntityForReport { get; set; } = new DeathCertificateFlat();

    /// <summary>
    /// Set by the parent component; it defaults to true, so editing stays off unless the parent
    /// passes false.
    /// </summary>
    [Parameter]
    public bool DisableEditing { get; set; } = true;

    private bool UIAutoUpdateFirstLoad = true;


    /// <summary>
    /// Plain public fields rather than properties, both empty until something sets them.
    /// </summary>
    public string MessageSaved = "";
    public string MessageColor = "";

    public string UnderlyingCause { get; set; } = "";

    public string UnderlyingCauseComplete { get; set; } = "";


    /// <summary>
    /// Each code table maps a nullable int code to a text key, with -1 mapped to an empty string as
    /// a blank entry; here 1 is male, 2 female and 9 unknown.
    /// </summary>
    public Dictionary<int?, string> sexList = new Dictionary<int?, string>{
                {-1, "" },
                {1, "DORIS_DC_Sex_Male" },
                {2, "DORIS_DC_Sex_Female" },
                {9, "DORIS_DC_General_Unknown" },
                };

    /// <summary>
    /// 1 is yes, 0 is no and 9 is unknown, so 0 is a real answer and only -1 is blank.
    /// </summary>
    public Dictionary<int?, string> booleanList = new Dictionary<int?, string>{
                { -1, "" },
                {1, "DORIS_DC_General_Yes" },
                {0, "DORIS_DC_General_No" },
                {9, "DORIS_DC_General_Unknown" },
                };

    /// <summary>
    /// Codes 0 to 7 are manners of death and 9 is unknown; 8 has no entry.
    /// </summary>
    public Dictionary<int?, string> mannerOfDeathList = new Dictionary<int?, string>{
                {-1, "" },
                {0, "DORIS_DC_MOD_Disease" },
                {1, "DORIS_DC_MOD_Accident" },
                {2, "DORIS_DC_MOD_IntentionalSelfHarm" },
                {3, "DORIS_DC_MOD_Assault" },
                {4, "DORIS_DC_MOD_LegalIntervention" },
                {5, "DORIS_DC_MOD_War" },
                {6, "DORIS_DC_MOD_CouldNotBeDetermined" },
                {7, "DORIS_DC_MOD_PendingInvestigation" },
                {9, "DORIS_DC_General_Unknown" },
                };
    /// <summary>
    /// Place codes run from 0 to 8, with 9 for unknown, so every digit has an entry.
    /// </summary>
    public Dictionary<int?, string> externalOccurenceList = new Dictionary<int?, string>{
                {-1, "" },
                {0, "DORIS_DC_POEC_AtHome" },
                {1, "DORIS_DC_POEC_ResidentialInstitution" },
                {2, "DORIS_DC_POEC_School" },
                {3, "DORIS_DC_POEC_SportsAndAthleticsArea" },
                {4, "DORIS_DC_POEC_StreetAndHighway" },
                {5, "DORIS_DC_POEC_TradeAndServiceArea" },
                {6, "DORIS_DC_POEC_IndustrialAndConstructionArea" },
                {7, "DORIS_DC_POEC_Farm" },
                {8, "DORIS_DC_POEC_OtherPlace" },
                {9, "DORIS_DC_General_Unknown" },
                };

    /// <summary>
    /// Codes 0 to 3 run from at the time of death to a year or more before it; 4 to 8 have no
    /// entry.
    /// </summary>
    public Dictionary<int?, string> timePregnancyList = new Dictionary<int?, string>{
                {-1, "" },
                {0, "DORIS_DC_TFP_AtTimeOfDeath" },
                {1, "DORIS_DC_TFP_Within42DaysBeforeTheDeath" },
                {2, "DORIS_DC_TFP_Between43DaysUpTo1YearBeforeDeath" },
                {3, "DORIS_DC_TFP_OneYearOrMoreBeforeDeath" },
                {9, "DORIS_DC_General_Unknown" },
                };


    /// <summary>
    /// Keyed by unit name rather than by number; "null" is the string Utils returns for empty or
    /// unreadable durations, and both "null" and "Unknown" become an empty duration in
    /// Utils.DurationToStandard.
    /// </summary>
    public Dictionary<string, string> durationList = new Dictionary<string, string>{
                {"null", "" },
                {"Years", "DORIS_DC_IntervalTypeYears" },
                {"Months", "DORIS_DC_IntervalTypeMonths" },
                {"Weeks", "DORIS_DC_IntervalTypeWeeks" },
                {"Days", "DORIS_DC_IntervalTypeDays" },
                {"Hours", "DORIS_DC_IntervalTypeHours" },
                {"Minutes", "DORIS_DC_IntervalTypeMinutes" },
                {"Seconds", "DORIS_DC_IntervalTypeSeconds" },
                {"Unknown", "DORIS_DC_General_Unknown" },
                };
}
