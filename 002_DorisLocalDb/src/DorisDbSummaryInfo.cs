/*
 * Holds one row of summary data: counts of text-to-code attempts split by match result, whether
 * preprocessing and free postcoordination were used, and the language and ICD version of each
 * stage.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DorisLocalDb;

public class DorisDbSummaryInfo
{
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Id { get; set; }
    public int NoOfTextToCodePerformed { get; set; }
    public int NoOfTextToCodePerformedWithGoodMatch { get; set; }
    public int NoOfTextToCodePerformedWithNoMatch { get; set; }
    public int NoOfTextToCodePerformedWithOtherMatch { get; set; }

    public bool PreprocessingPerformed { get; set; }
    public bool FreePostcoordinationUsedInTextProcessing { get; set; }

    /// <summary>
    /// The strings start as "", so a row created in code has no null text.
    /// </summary>
    public string LanguageUsedInPreprocessing { get; set; } = "";
    public string LanguageUsedInProcessing { get; set; } = "";
    public string ICDVersionUsedUsedInPreprocessing { get; set; } = "";
    public string ICDVersionUsedInProcessing { get; set; } = "";
}
