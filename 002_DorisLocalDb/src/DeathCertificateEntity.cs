/*
 * Turns a flat death certificate into a database row by copying every public property of
 * DeathCertificateFlat onto the entity through reflection, replacing blank strings with null on
 * the way. After the copy, the constructor derives TextMatchHasIssues from the copied match-level
 * strings. SetTextMatchHasIssuesField can be called again to recompute that flag after edits. The
 * CE properties are read-only views over entries in ExtraFields.
 */
using DorisRuleEngine.DeathCertificate.Standard;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;

namespace DorisLocalDb;

public class DeathCertificateEntity : DeathCertificateFlat
{
    /// <summary>
    /// Internal_Id is the database-generated key, while Id is an ordinary indexed column that
    /// nothing here keeps unique.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    public int Internal_Id { get; set; }

    public int Id { get; set; }
    public bool Preprocessed { get; set; }
    public bool Processed { get; set; }
    public bool ProcessedCodEdit { get; set; }
    public bool Edited { get; set; }
    public bool Modified { get; set; }
    public bool TextMatchHasIssues { get; set; }

    /// <summary>
    /// Returns the "CE-Checks" entry of ExtraFields, or null when the dictionary is null, the key
    /// is missing, or the value is empty or whitespace; the three properties below follow the same
    /// rule with their own keys.
    /// </summary>
    public string? CEChecks {
        get {
            
            if (this.ExtraFields != null && this.ExtraFields.TryGetValue("CE-Checks", out string? value))
            {
                if (!string.IsNullOrWhiteSpace(value)) return value;
                return null;
            }
            return null;
        }
    }

    public string? CEImportantChecks {
        get {

            if (this.ExtraFields != null && this.ExtraFields.TryGetValue("CE-ImportantChecks", out string? value))
            {
                if (!string.IsNullOrWhiteSpace(value)) return value;
                return null;
            }
            return null;
        }
    }

    public string? CEHighPriorityChecks {
        get {

            if (this.ExtraFields != null && this.ExtraFields.TryGetValue("CE-HighPriorityChecks", out string? value))
            {
                if (!string.IsNullOrWhiteSpace(value)) return value;
                return null;
            }
            return null;
        }
    }

    public string? CEIssueIds {
        get {

            if (this.ExtraFields != null && this.ExtraFields.TryGetValue("CE-IssueIds", out string? value))
            {
                if (!string.IsNullOrWhiteSpace(value)) return value;
                return null;
            }
            return null;
        }
    }


    /// <summary>
    /// Static, so it is shared by every instance and keeps growing across all copies made by the
    /// constructor below.
    /// </summary>
    public static int c = 0;

    public DeathCertificateEntity(DeathCertificateFlat dcf)
    {
        foreach (var pi in typeof(DeathCertificateFlat).GetProperties())
        {
            object? v = pi.GetValue(dcf);
            string? s = v as string;

            // Only strings are changed: "" or "  " becomes null and c goes up by one, while "x "
            // is kept as it is.
            if (s != null && string.IsNullOrWhiteSpace(s))
            {
                v = null;
                c++;
            }

            pi.SetValue(this, v);
        }

        // Must come after the copy, since it reads the ProcessedCauseOfDeathMatchLevel values that
        // were just set.
        this.SetTextMatchHasIssuesField();
    }

    public DeathCertificateEntity()
    {
    }

    /// <summary>
    /// Sets TextMatchHasIssues to true when any of the six match levels contains one of the three
    /// markers as a case-sensitive substring; for example "FlexiMatch" gives true, while
    /// "ExactMatch" or all-null levels give false.
    /// </summary>
    public void SetTextMatchHasIssuesField()
    {
        string[] potentialErrors = new string[] { "NoMatch", "FlexiMatch", "MatchHasAdditionalWords" };

        string?[] matches = new string?[] {
            this.ProcessedCauseOfDeathMatchLevelA,
            this.ProcessedCauseOfDeathMatchLevelB,
            this.ProcessedCauseOfDeathMatchLevelC,
            this.ProcessedCauseOfDeathMatchLevelD,
            this.ProcessedCauseOfDeathMatchLevelE,
            this.ProcessedCauseOfDeathMatchLevelPart2,
        };

        // Reset first, so that a recomputation can clear a flag that an earlier call left true.
        this.TextMatchHasIssues = false;

        foreach (string? match in matches)
        {
            if (match != null && potentialErrors.Any(match.Contains))
            {
                this.TextMatchHasIssues = true;
                break;
            }
        }
    }
}
