/*
 * Declares named option sets for operations on causes, relations between conditions, duration
 * checks, duration units, instruction kinds and rule kinds. Members take implicit consecutive
 * values from 0, so inserting or reordering a member shifts the numbers of all members after it
 * wherever the values are stored as integers.
 */
namespace Expressions
{
    /// <summary>
    /// NotSet comes first, so it has value 0 and is the default of an uninitialized field of this
    /// type. The same holds for the other enums here that start with NotSet.
    /// </summary>
    public enum CauseUnaryOperation
    {
        NotSet,
        AllOfP1,
        AllOfP2,
        AllOfP1P2,
        IsFirstField,
        IsLastField,
        IsFirstConditionInTheField,
        IsLastConditionInTheField,
        OneOfP1,
        IsPotentialUCOD,
        IsNotPotentialUCOD,
        IsUCOD,
        IsNotUCOD,
        OneOfP2,
        OneOfP1P2,
        FirstColumn,
        NotFirstColumn,
        SameUCInOneOfTheSteps,
        NotSameUCInOneOfTheSteps,
        IsResidual,
        IsOtherSpecified,
        IsUnspecified,
        HasDurationSet,
        WithinDuration,
        AfterDuration,
        AgeInRange,
        AgeOutOfRange,
        HasSubCode
    }

    public enum AdditionalConditionTypeEnum
    {
        NotSet,
        DueTo,
        CausedBy,
        WithMentionOf,
        NotDueTo,
        NotCausedBy,
        WithoutMentionOf,
        OnTheSameLine,
        NotOnTheSameLine,
        OnTheSameLineNearEachOther,
        NotOnTheSameLineNearEachOther,
        DueToAsSequence,
        CausedByAsSequence,
        NotDueToAsSequence,
        NotCausedByAsSequence,
    }

    /// <summary>
    /// Most comparisons come in a plain form and an OrMissing form, with IsMissing standing on its
    /// own.
    /// </summary>
    public enum DurationCheckEnum
    {
        NotSet,
        LessThan,
        GreaterThan,
        EqualTo,
        InBetween,
        NotInBetween,
        LessThanOrMissing,
        GreaterThanOrMissing,
        EqualToOrMissing,
        InBetweenOrMissing,
        NotInBetweenOrMissing,
        LessThanOrEqualTo,
        GreaterThanOrEqualTo,
        LessThanOrEqualToOrMissing,
        GreaterThanOrEqualToOrMissing,
        IsMissing
    }
    /// <summary>
    /// Ordered from largest to smallest, matching Duration's unit properties and the designator
    /// order its parser requires.
    /// </summary>
    public enum DurationDesignatorEnum
    {
        Years,
        Months,
        Weeks,
        Days,
        Hours,
        Minutes,
        Seconds,
    }

    public enum AdditionalInstructionTypeEnum
    {
        NotSet,
        Flag,
        Report,
        Reject,
    }

    /// <summary>
    /// Has no NotSet member, so its default value is RejectedSequences.
    /// </summary>
    public enum RuleTypeEnum
    {
        RejectedSequences,
        ObviousCause,
        ObviousCauseMaybe,
        LinkagesWithMentionOf,
        LinkagesWhenReportedAsTheCauseOf,
        IllDefinedConditions,
        ConditionsUnlikelyToCauseDeath,
        ReactionToTreatmentCausedByTreatment,
        NotToBeUsedForTheUnderlyingCauseOfDeath,
        NotToBeUsedForTheUnderlyingCauseOfDeathIfSpecificConditionsApply,
        Sequelae,
        LinkagesWithMentionOfM2,
        LinkagesWhenReportedAsTheCauseOfM2,
        InjuryOrPoisoningAreReportedWithoutAnExternalCause,
        MaternalConditionsAffectingTheFetusOrNewborn,
        NotToBeUsedForTheUnderlyingCauseOfDeathInjury,
        MultipleCauseCoding,
        BackendRule,
        M4Instructions,
        M4TUCInstructions,
        CodEdit,
        Specificity,
        LinkagesWhenReportedAsTheOriginatedAntecedentCauseOf,
        InitialCheck,
    }
}
