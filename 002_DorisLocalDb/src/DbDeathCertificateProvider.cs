/*
 * Keeps one death-certificate database open through an Entity Framework context and moves
 * certificates in and out of it. CSV or JSON files are imported into a new database file,
 * text-to-code conversion, the rule engine and cod-edit checks are run over stored certificates in
 * batches, and the data is exported to CSV, Excel, JSON or an Anacod3 CSV. OpenDorisDb must run
 * first: it migrates the file, swaps in a fresh _context and calls SetDbParameters, which
 * recomputes counters, statuses and dashboard dictionaries from every certificate. Each processing
 * pass reads Id ranges on one context while bulk-writing the previous range on another, then saves
 * summary info, replaces _context and calls SetDbParameters again. All processing and export
 * methods require OpeningStatus to be DbOpen.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using CsvHelper;
using CsvHelper.Configuration;
using DorisRuleEngine.CodEditEngine;
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.DeathCertificate.Doris.Output;
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.Utils;
using EFCore.BulkExtensions;
using Expressions.DurationNS;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using MiniExcelLibs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OCT;
using OCT.Base;
using OCT.PostCoordination;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DorisLocalDb;

/// <summary>
/// Holds at most one open database in _context, and every counter and statistics dictionary below
/// describes that database. SetDbParameters rebuilds all of them whenever a database is opened,
/// imported or reprocessed, so values read between those calls can lag behind edits.
/// </summary>
public class DbDeathCertificateProvider
{
    #region Properties

    /// <summary>
    /// Starts as the user's documents folder, and OpenDorisDb overwrites it with the directory of
    /// the file being opened.
    /// </summary>
    public string DorisDbFilesFolder { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);


    /// <summary>
    /// Stays null until OpenDorisDb succeeds, so DorisDbActivated is false and
    /// GetDeathCertificateEntities yields nothing until then.
    /// </summary>
    private DeathCertificateContext? _context;
    /// <summary>
    /// Supplies the engines, the text-to-code converter, the processing language, the ICD version
    /// and the default dataset folder used by every import, processing pass and export.
    /// </summary>
    private readonly DorisConfig.IDorisConfig _dorisConfig;


    public bool DorisDbActivated => _context != null;
    public string? DorisDbFileName { get; set; }
    /// <summary>
    /// Reports "Not Loaded" instead of a path when no database name has been set.
    /// </summary>
    public string DorisDbFullFileName => DorisDbFileName == null ? "Not Loaded" : Path.Combine(DorisDbFilesFolder, DorisDbFileName);
    /// <summary>
    /// Cuts off as many trailing characters as ".dorisdb" has (eight), so "deaths.dorisdb" becomes
    /// "deaths".
    /// </summary>
    public string DorisDbFileNameWOExtension => DorisDbFileName == null ? "Not Loaded" : DorisDbFileName.Substring(0, DorisDbFileName.Length - ".dorisdb".Length);
    public OpeningStatusEnum OpeningStatus { get; set; }
    public ProcessingStatusEnum ProcessingStatus { get; set; } 
    /// <summary>
    /// Cod-edit runs have their own status, separate from the rule-engine status in
    /// ProcessingStatus, because the two passes select and mark certificates independently.
    /// </summary>
    public ProcessingStatusEnum ProcessingCodEditStatus { get; set; }
    /// <summary>
    /// Set only by the import and text-to-code paths; SetDbParameters does not recompute it.
    /// </summary>
    public ProcessingStatusEnum ProcessingTextToCodeStatus { get; set; }


    public DbDeathCertificateProvider(DorisConfig.IDorisConfig dorisConfig)
    {
        _dorisConfig = dorisConfig;
    }

    #endregion

  
    #region Import Status Variables

    // Import/Load status variables
    public int RecordsInFileBeingImported = -1;
    /// <summary>
    /// Exports reset this to 0 and raise it as rows are written, so callers can show progress; -1
    /// is only its initial value.
    /// </summary>
    public int RecordsInFileBeingExported = -1;
    /// <summary>
    /// Incremented with Interlocked inside Parallel.For during CSV import and reset to 0 at the
    /// start of each import.
    /// </summary>
    private int _loadedCertificates;
    /// <summary>
    /// Counts certificates that are Processed and not Edited; during Process it grows with
    /// Interlocked.Add as each batch is written.
    /// </summary>
    private int _processedCertificates;
    private int _processedCodEditCertificates;
    private int _rejects;
    private int _errors;
    private int _warnings;
    private int _codeditIssues;
    /// <summary>
    /// Stays -1 until SetDbParameters counts the rows; GetOptimumPieceSize and the piece counts of
    /// every processing pass are derived from it.
    /// </summary>
    private int _count = -1;


    private bool _containsCodedData;
    private bool _containsTextualData;
    /// <summary>
    /// Null means "not read yet"; DataPreprocessed fills it lazily from the first summary row, and
    /// OpenDorisDb resets it to null.
    /// </summary>
    private bool? _preprocessingPerformed; //needs to be reset when db is opened/processed

    public int LoadedCertificates => _loadedCertificates;
    public int Count => _count;
    public int ProcessedCertificates => _processedCertificates;

    public int ProcessedCodEditCertificates => _processedCodEditCertificates;
    public bool ContainsCodedData { get => _containsCodedData; set => _containsCodedData = value; }
    public bool ContainsTextualData => _containsTextualData;
    /// <summary>
    /// Reads the flag from the first DbSummaryInfo row once and caches it. Without a context or a
    /// summary row it returns false without caching, so a later call can still pick up a row
    /// created by an import.
    /// </summary>
    public bool DataPreprocessed
    {
        get
        {
            if (!_preprocessingPerformed.HasValue)
            {
                if (_context == null)
                {
                    return false;
                }
                if (!_context.DbSummaryInfos.Any())
                {
                    return false;
                }
                _preprocessingPerformed = _context.DbSummaryInfos.First().PreprocessingPerformed;
            }
            return _preprocessingPerformed.Value;
        }
    }

    public DorisDbSummaryInfo? DbSummaryInfo { get; set; }

    public int Rejects => _rejects;
    public int Errors =>_errors;

    public int Warnings => _warnings;

    public int CodEditIssues => _codeditIssues;

    /// <summary>
    /// Unique Cause Of Death statistics.
    /// </summary>
    public Dictionary<string, StemInfo> GetUCODStats => _UCOD;

    /// <summary>
    /// Unique Cause Of Death statistics by Chapter.
    /// </summary>
    public Dictionary<IConcept, int> GetChapterUCODStats => _ChapterUCOD;

    /// <summary>
    /// Cod-Edit Codes Statistics.
    /// </summary>
    public Dictionary<string, int> GetCodEditReport => _codEditReport;

    /// <summary>
    /// Cod-Edit Codes Message Statistics. Message from the issue
    /// </summary>
    public Dictionary<string, string> GetCodEditReportMessage => _codEditReportMessage;

    /// <summary>
    /// Cod-Edit General Report Statistics. Human oriented grouping
    /// </summary>
    public Dictionary<string, int> CodEditGeneralReport =>  _codEditGeneralReport;


    /// <summary>
    /// Keyed by the computed underlying-cause code string; each StemInfo counts the certificates
    /// carrying that code.
    /// </summary>
    private Dictionary<string, StemInfo> _UCOD = new Dictionary<string, StemInfo>();
    /// <summary>
    /// Counts distinct underlying-cause codes per chapter, not certificates; SetDbParameters seeds
    /// every root concept (except codes X and V) with 0.
    /// </summary>
    private Dictionary<IConcept, int> _ChapterUCOD = new Dictionary<IConcept, int>();
    private Dictionary<string, MessageStructure> _dorisIssues = new Dictionary<string, MessageStructure>();
    private Dictionary<string, int> _dorisIssueCounts = new Dictionary<string, int>();
    /// <summary>
    /// Counts certificates per cod-edit issue id, each id counted at most once per certificate.
    /// </summary>
    private Dictionary<string, int> _codEditReport = new Dictionary<string, int>();
    /// <summary>
    /// Holds the first message text seen for each trimmed cod-edit issue id, taken from the
    /// CE-TabularReport extra field.
    /// </summary>
    private Dictionary<string, string> _codEditReportMessage = new Dictionary<string, string>();
    /// <summary>
    /// Counts certificates per dashboard group key, plus a "CertificatesWithIssues" total, built
    /// from the grouping map below.
    /// </summary>
    private Dictionary<string, int> _codEditGeneralReport = new Dictionary<string, int>();
    /// <summary>
    /// Maps dashboard group keys to the cod-edit issue ids that belong to each group.
    /// SetDbParameters inverts it so every id finds its groups, and ids listed nowhere count
    /// towards DORIS_UI_DashboardCheckGroup11, which has an empty list for that reason.
    /// </summary>
    private Dictionary<string, List<string>> _checksGroupingCE = new Dictionary<string, List<string>>
    {
            { "DORIS_UI_DashboardCheckGroup1", new List<string> { "FER-CE-873", "FER-CE-874", "FER-CE-899", "FER-CE-923",
        "FER-CE-892", "FER-CE-893", "FER-CE-896", "FER-CE-897", "FER-CE-900", "FER-CE-901", "FER-CE-903", "FER-CE-907",
        "FER-CE-909", "FER-CE-911", "FER-CE-912", "FER-CE-921", "FER-CE-922", "FER-CE-908", "FER-CE-898", "FER-CE-902",
        "FER-CE-904", "FER-CE-905", "FER-CE-906", "FER-CE-915", "FER-CE-916", "FER-CE-910", "FER-CE-913", "FER-CE-914", "FER-CE-917", "FER-CE-918",
         "FER-CE-920", "FER-CE-919", "FER-CE-924","FER-CE-894","FER-CE-891","FER-CE-895","FER-CE-935","FER-CE-990" } },
            { "DORIS_UI_DashboardCheckGroup2", new List<string> { "FER-CE-888","FER-CE-994" } },
            { "DORIS_UI_DashboardCheckGroup3", new List<string> { "FER-CE-931","FER-CE-932" } },
            { "DORIS_UI_DashboardCheckGroup4", new List<string> { "BER-CE-2","BER-CE-3","BER-CE-4" } },
            { "DORIS_UI_DashboardCheckGroup5", new List<string> { "FER-CE-993","FER-CE-997","FER-CE-933","FER-CE-928" } },
            { "DORIS_UI_DashboardCheckGroup6", new List<string> { "FER-CE-929","FER-CE-934","FER-CE-987" } },
            { "DORIS_UI_DashboardCheckGroup7", new List<string> { "BER-CE-8","BER-CE-9","BER-CE-10" } },
            { "DORIS_UI_DashboardCheckGroup8", new List<string> { "BER-CE-1","FER-CE-890" } },
            { "DORIS_UI_DashboardCheckGroup9", new List<string> { "BER-CE-5","BER-CE-6","BER-CE-7","BER-CE-11","BER-CE-12",
        "BER-CE-13","BER-CE-14","BER-CE-15","BER-CE-16","BER-CE-17","BER-CE-18","BER-CE-19","BER-CE-20","FER-CE-883" } },
            { "DORIS_UI_DashboardCheckGroup10", new List<string> { "BER-CE-21","BER-CE-22" } },
            { "DORIS_UI_DashboardCheckGroup11", new List<string> { } }
    };

    /// <summary>
    /// Uses case-insensitive keys; RebuildGeneralStats clears it and reseeds the fixed age buckets
    /// before counting.
    /// </summary>
    private Dictionary<string, int> _ageGroupCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    private Dictionary<string, int> _sexCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    public Dictionary<string, int> AgeGroupCounts => _ageGroupCounts;

    public Dictionary<string, int> SexCounts => _sexCounts;

    /// <summary>
    /// Doris Issue IDs found in processed certificates (Code 1/2 only), mapped to a human-readable description.
    /// Keys are exact issue IDs (case-insensitive comparer).
    /// </summary>
    public Dictionary<string, MessageStructure> GetDorisIssues => _dorisIssues;

    /// <summary>
    /// Counts distinct Doris issue IDs (Code 1/2 only occurrences), counting once per certificate per issue.
    /// Keys are exact issue IDs (case-insensitive comparer).
    /// </summary>
    public Dictionary<string, int> GetDorisIssueCounts => _dorisIssueCounts;

    public Dictionary<string, List<string>> ChecksGroupingCE => _checksGroupingCE;

    #endregion

    // ---------------------------------------------------------------------
    // Provider config
    // ---------------------------------------------------------------------

    public Language GetLanguageUsedInProcessing()
    {
        // Falls back to Language.EN when there is no config or the config has no language.
        return _dorisConfig?.TheLanguage ?? Language.EN;
    }

    /// <summary>
    /// If the <see cref="DeathCertificateContext"/> is present, changes will be saved to db at this point
    /// </summary>
    /// <returns></returns>
    public async Task SaveChangesAsync()
    {
        if (_context != null)
        {
            // Passes CancellationToken.None, so a save that has started cannot be cancelled from
            // here; with no database open the call does nothing.
            await _context.SaveChangesAsync(CancellationToken.None);
        }
    }

    /// <summary>
    /// Indicates that the entry (death certificate) has been edited so that it is saved with the next save
    /// </summary>
    /// <param name="entry"></param>
    public void EntryEdited(DeathCertificateEntity entry)
    {
        if (_context != null)
        {
            // Marks the whole entity Modified so every column is written on the next
            // SaveChangesAsync; with no database open the call does nothing.
            _context.Entry(entry).State = EntityState.Modified;
        }
    }

    public IQueryable<DeathCertificateEntity> GetDeathCertificateEntities()
    {
        // Orders by Id so paging over the query is stable, and returns an empty queryable when no
        // database is open so callers need no null check.
        if (DorisDbActivated)
            return _context.DeathCertificates.OrderBy(dc => dc.Id);
        else
            return Enumerable.Empty<DeathCertificateEntity>().AsQueryable();
    }

    // ---------------------------------------------------------------------
    // Methods
    // ---------------------------------------------------------------------

    public async Task OpenDorisDb(string dorisDbFileName, OpeningStatusEnum statusAfterOpen = OpeningStatusEnum.DbOpen)
    {
        // Only a path whose directory part resolves to null is rejected here; the file itself need
        // not exist, because applying migrations below creates the database.
        var fileInfo = new FileInfo(dorisDbFileName);
        if (fileInfo.DirectoryName == null)
            throw new ArgumentException("DorisDb file does not exist");
        DorisDbFilesFolder = fileInfo.DirectoryName;
        DorisDbFileName = fileInfo.Name;
        // Status and name are set before the already-open check, so even a repeated open updates
        // them.
        OpeningStatus = statusAfterOpen;
        // Returns early when the current context already points at the same folder and file name,
        // keeping its counters as they are.
        if( _context != null && _context.DorisDbFilesFolder == DorisDbFilesFolder && _context.DbFileName == dorisDbFileName)
            return;// already opened
        // This temporary context is used only to apply pending migrations and is disposed
        // afterwards, so the working context opens a schema that is already up to date.
        DeathCertificateContext context = new DeathCertificateContext(DorisDbFilesFolder, dorisDbFileName);
        try
        {
            context.Database.Migrate();
        }
        catch (Exception e)
        {
            // Migration failures are wrapped, with the original exception kept as the inner
            // exception.
            throw new InvalidOperationException("Error opening DorisDb", e);
        }
        context.Dispose();
        // Disposes the previous database's context before replacing it, so only one working
        // context stays open.
        _context?.Dispose();
        _context = new DeathCertificateContext(DorisDbFilesFolder, DorisDbFileName);
        _processedCertificates = _context.DeathCertificates.Count(dce => dce.Processed && !dce.Edited);
        _processedCodEditCertificates = _context.DeathCertificates.Count(dce => dce.ProcessedCodEdit && !dce.Edited);
        // Clearing the cache makes DataPreprocessed read the flag from the newly opened database.
        _preprocessingPerformed = null;
        SetDbParameters(statusAfterOpen);
    }

    /// <summary>
    /// Recomputes every counter, status and statistics dictionary from the stored certificates. The
    /// loop further down enumerates the whole DeathCertificates set, and RebuildGeneralStats
    /// enumerates it once more.
    /// </summary>
    private void SetDbParameters(OpeningStatusEnum statusAfterOpen = OpeningStatusEnum.DbOpen)
    {
        // Do bulk counts for _containsCodedData and _containsTextualData to avoid loading all certificates into memory
        _containsCodedData = _context.DeathCertificates.Any(c => !string.IsNullOrEmpty(c.CauseOfDeathCodeA) || !string.IsNullOrEmpty(c.CauseOfDeathCodeB)
                                      || !string.IsNullOrEmpty(c.CauseOfDeathURIA) || !string.IsNullOrEmpty(c.CauseOfDeathURIB));
        _containsTextualData = _context.DeathCertificates.Any(c => !string.IsNullOrEmpty(c.CauseOfDeathTextA)
                                      || !string.IsNullOrEmpty(c.CauseOfDeathTextB));
        _count = _context.DeathCertificates.Count();
        _processedCertificates = _context.DeathCertificates.Count(dce => dce.Processed && !dce.Edited);
        _processedCodEditCertificates = _context.DeathCertificates.Count(dce => dce.ProcessedCodEdit && !dce.Edited);
        // Reject is stored as text, so the comparison is done on the lower-cased value "true".
        _rejects = _context.DeathCertificates.Count(dce => dce.Reject.ToLower() == "true");
        _errors = _context.DeathCertificates.Count(dce => !string.IsNullOrWhiteSpace(dce.Errors));
        _warnings = _context.DeathCertificates.Count(dce => !string.IsNullOrWhiteSpace(dce.Warnings));
        // Fresh dictionaries are created rather than cleared, so a dictionary a caller got from an
        // earlier getter keeps its old contents.
        _codEditReport = new Dictionary<string, int>();
        _codEditReportMessage = new Dictionary<string, string>();
        _dorisIssues = new Dictionary<string, MessageStructure>();
        _dorisIssueCounts = new Dictionary<string, int>();
        _codEditGeneralReport = new Dictionary<string, int>();
        _UCOD = new Dictionary<string, StemInfo>();
        _ChapterUCOD = new Dictionary<IConcept, int>();
        _codeditIssues = 0; // reset the codEditIssues count
        // add all the chapters to the Unique _ChapterUCOD dictionary
        var childrens = _dorisConfig?.TheDorisEngine?.EngineSupport?.Classification?.Ontology?.RootConcepts;
        if (childrens != null)
        {
            foreach (var child in childrens)
            {
                if (child.TheCode() != null && child.TheCode() != "X" && child.TheCode() != "V")
                {
                    _ChapterUCOD[child] = 0;
                }
            }
        }
        // Rebuild the general stats
        RebuildGeneralStats(_context.DeathCertificates);
        // add the ChecksGrouping to a dictionary to make it easier to access: key are the issue codes
        var reverseChecksGroupingCE = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        foreach (var kvp in _checksGroupingCE)
        {
            foreach (var issueId in kvp.Value)
            {
                if (!reverseChecksGroupingCE.TryGetValue(issueId, out var groups))
                {
                    groups = new List<string>();
                    reverseChecksGroupingCE[issueId] = groups;
                }
                if (!groups.Contains(kvp.Key))
                {
                    groups.Add(kvp.Key);
                }
            }
        }
        // iterate through the certificates that have that
        foreach (var c in _context.DeathCertificates)
        {
            // only certificates with ExtraFields contribute to the statistics below
            if (c.ExtraFields != null)
            {
                // ComputedTabular - for the UC computed by Computional Rules.
                if (_dorisConfig != null && _dorisConfig.TheDorisEngine != null && !string.IsNullOrEmpty(c.UnderlyingCauseOfDeathComputed))
                {
                    // Certificates whose computed code fails to parse, or gives a null result, are
                    // left out of the cause statistics.
                    var pccs = PostcoordinationCodeSet.CreateFromCode(_dorisConfig.TheDorisEngine.EngineSupport.Classification.Ontology, c.UnderlyingCauseOfDeathComputed);
                    if (pccs is { Error: false })
                    { 
                        // The chapter counter rises only the first time a code is seen. Two
                        // certificates with code A and one with code B in the same chapter give
                        // A.Count 2, B.Count 1 and a chapter count of 2.
                        if (!_UCOD.TryGetValue(c.UnderlyingCauseOfDeathComputed, out var stemInfo))
                        {
                            var chapter = pccs.PCCS.Stem.Chapter();
                            stemInfo = new StemInfo(pccs.PCCS){Chapter = chapter};
                            // A chapter that was not seeded from the root concepts gets its own
                            // entry starting at 1.
                            _ChapterUCOD[chapter] = _ChapterUCOD.TryGetValue(chapter, out var chapState) ? chapState + 1 : 1;                          
                            _UCOD[c.UnderlyingCauseOfDeathComputed] = stemInfo;
                        }
                        stemInfo.Count++;
                        // now if the UC is different from the Cluster UC so include the Cluster UC also
                        if (!string.IsNullOrEmpty(c.ClusterUnderlyingCauseOfDeathComputed) && c.UnderlyingCauseOfDeathComputed != c.ClusterUnderlyingCauseOfDeathComputed)
                        {
                            var pccsCI = PostcoordinationCodeSet.CreateFromCode(_dorisConfig.TheDorisEngine.EngineSupport.Classification.Ontology, c.ClusterUnderlyingCauseOfDeathComputed);
                            if (pccsCI is { Error: false })
                            {
                                stemInfo.PCS.Add(c.ClusterUnderlyingCauseOfDeathComputed);
                            }
                        }
                    }
                }

                // ReportTabular holds the serialized rule-engine messages for the certificate and
                // feeds the issue dictionaries.
                if (c.ExtraFields.TryGetValue("ReportTabular", out var tabular) && !string.IsNullOrWhiteSpace(tabular))
                {
                    // gather _dorisIssues  
                    var messages = MarkdownReport.DeserializeList(tabular);
                    // Collects this certificate's issue ids without regard to case, so each id is
                    // counted once per certificate however often it appears.
                    var perCertIssueIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);


                    foreach ( var m in messages)
                    {
                        if (m == null) continue;

                        // primary message
                        var candidates = new List<MessageStructure>();
                        // The primary message counts only when it has both a rule id and text; a
                        // missing CodeMessage becomes 0, which the code filter below then drops.
                        if (!string.IsNullOrWhiteSpace(m.RuleId) && !string.IsNullOrWhiteSpace(m.Message))
                            candidates.Add(new MessageStructure(m?.CodeMessage??0, m?.Message??string.Empty, m?.RuleId));

                        // other messages
                        if (m.OtherMessages != null && m.OtherMessages.Count > 0)
                        {
                            // Secondary messages need both an Id and a Message to be considered.
                            candidates.AddRange(
                                m.OtherMessages.Where(m => m != null
                                    && !string.IsNullOrWhiteSpace(m.Id)
                                    && !string.IsNullOrWhiteSpace(m.Message))
                            );
                        }
                        // apply Code filter (Code 1 or 2 only) + dedupe per cert
                        foreach (var ms in candidates)
                        {
                            // Only messages with code 1 or 2 reach the issue statistics; every
                            // other code is skipped.
                            if (ms.Code != 1 && ms.Code != 2)
                                continue;

                            if (string.IsNullOrWhiteSpace(ms.Id))
                                continue;

                            perCertIssueIds.Add(ms.Id);

                            // store/update dictionary (exact ID key, first description wins)
                            if (!_dorisIssues.ContainsKey(ms.Id))
                            {
                                _dorisIssues[ms.Id] = new MessageStructure(ms.Code, ms.Message, ms.Id);
                            }
                        }
                    }

                    // increment counts by rule ID (once per certificate per rule ID)
                    foreach (var id in perCertIssueIds)
                    {
                        // One increment per certificate per distinct id: a certificate reporting X
                        // three times adds 1 to X.
                        _dorisIssueCounts[id] = _dorisIssueCounts.TryGetValue(id, out var scount) ? scount + 1 : 1;
                    }
                }

                // CE-TabularReport get the report of the issue ids
                if (c.ExtraFields.TryGetValue("CE-TabularReport", out var ceTabular) && !string.IsNullOrWhiteSpace(ceTabular))
                {
                    foreach (var line in ceTabular.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                             .Select(l => CodEditReport.Deserialize(l)).Where(r => r != null).ToList())
                    {
                        {
                            // Only look at those issues within the ChecksGroupingCE dictionary
                            if (line?.ReportMessage != null && !string.IsNullOrWhiteSpace(line.ReportMessage.Id) && !string.IsNullOrWhiteSpace(line.ReportMessage.Message))
                            {
                                var id = line.ReportMessage.Id.Trim();
                                if (!_codEditReportMessage.ContainsKey(id))
                                    _codEditReportMessage[id] = line.ReportMessage.Message;
                            }
                        }
                    }
                }

                // CE-IssueIds is a comma-separated list. Entries are trimmed, empty ones skipped
                // and duplicates merged without regard to case, so " BER-CE-2,
                // ber-ce-2,,FER-CE-888" yields two ids.
                var codeditIssueIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (c.ExtraFields.TryGetValue("CE-IssueIds", out var ceIssueIds) && !string.IsNullOrWhiteSpace(ceIssueIds))
                {
                    foreach (var id in ceIssueIds.Split(',', StringSplitOptions.None))
                    {
                        var trimmed = id.Trim();
                        if (!string.IsNullOrEmpty(trimmed))
                        {
                            codeditIssueIds.Add(trimmed);
                        }
                    }
                }

                // Counts certificates with at least one cod-edit issue, not issues.
                if (codeditIssueIds.Count > 0)
                    _codeditIssues++;

                // DRS-IssueIds, CE-IssueIds
                var doriscodeditIssueIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (c.ExtraFields.TryGetValue("DRS-IssueIds", out var drsIssueIds) && !string.IsNullOrWhiteSpace(drsIssueIds))
                {
                    foreach (var id in drsIssueIds.Split(',', StringSplitOptions.None))
                    {
                        var trimmed = id.Trim();
                        if (!string.IsNullOrEmpty(trimmed))
                        {
                            doriscodeditIssueIds.Add(trimmed);
                        }
                    }
                }

                // cod edit report stuff
                foreach (var issueId in new HashSet<string>(codeditIssueIds, StringComparer.OrdinalIgnoreCase))
                {
                    if (_codEditReport.TryGetValue(issueId, out var currentCount))
                    {
                        _codEditReport[issueId] = currentCount + 1;
                    }
                    else
                    {
                        _codEditReport[issueId] = 1;
                    }
                }

                // cod edit report stuff, ommissions and so on.
                if (codeditIssueIds.Count > 0)
                {
                    // Collect group keys once per certificate.
                    // If ANY issue isn't in _checksGroupingCE, increment DORIS_UI_DashboardCheckGroup11 by 1 for that certificate.
                    var groupsThisCert = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    bool hasUnmappedIssue = false;

                    // For each issue, add its group keys to the set
                    foreach (var issueId in codeditIssueIds)
                    {
                        // An id counts as unmapped when it is absent from the inverted map or maps
                        // to no groups.
                        if (reverseChecksGroupingCE.TryGetValue(issueId, out var groups) && groups.Count > 0)
                        {
                            foreach (var g in groups) groupsThisCert.Add(g);
                        }
                        else
                        {
                            hasUnmappedIssue = true;
                        }
                    }

                    // Increment per-certificate once per group (prevents double counting)
                    foreach (var groupKey in groupsThisCert)
                    {
                        _codEditGeneralReport[groupKey] = _codEditGeneralReport.TryGetValue(groupKey, out var c2) ? c2 + 1 : 1;
                    }

                    // Special group for unmapped issues (optional)
                    if (hasUnmappedIssue && _checksGroupingCE.ContainsKey("DORIS_UI_DashboardCheckGroup11"))
                    {
                        _codEditGeneralReport["DORIS_UI_DashboardCheckGroup11"] =
                            _codEditGeneralReport.TryGetValue("DORIS_UI_DashboardCheckGroup11", out var x) ? x + 1 : 1;
                    }

                    // Totals the certificates that have any cod-edit issue, matching the
                    // increments of _codeditIssues above.
                    _codEditGeneralReport["CertificatesWithIssues"] =  _codEditGeneralReport.TryGetValue("CertificatesWithIssues", out var count) ? count + 1 : 1;
                }

            }
        }

        // Read without tracking, so changes made to this copy are not saved through _context.
        DbSummaryInfo = 
            _context.DbSummaryInfos.AsNoTracking().FirstOrDefault();
        // Count() never returns a negative number, so this branch always runs once the counts have
        // been taken.
        if (_count >= 0)
        {
            OpeningStatus = statusAfterOpen;
        }

        // Order matters: an empty database (0 of 0) is reported as Processed by the first test.
        // Otherwise 10 of 10 gives Processed, 0 of 10 UnProcessed and 4 of 10 PartiallyProcessed.
        if (_count == _processedCertificates)
        {
            ProcessingStatus = ProcessingStatusEnum.Processed;
        }
        else if (_processedCertificates == 0)
        {
            ProcessingStatus = ProcessingStatusEnum.UnProcessed;
        }
        else if (_processedCertificates < _count)
        {
            ProcessingStatus = ProcessingStatusEnum.PartiallyProcessed;
        }

        // Same rule for the cod-edit pass, driven by _processedCodEditCertificates.
        if (_count == _processedCodEditCertificates)
        {
            ProcessingCodEditStatus = ProcessingStatusEnum.Processed;
        }
        else if (_processedCodEditCertificates == 0)
        {
            ProcessingCodEditStatus = ProcessingStatusEnum.UnProcessed;
        }
        else if (_processedCodEditCertificates < _count)
        {
            ProcessingCodEditStatus = ProcessingStatusEnum.PartiallyProcessed;
        }

    }

    /// <summary>
    /// Creates a new database file from a CSV, converting text to codes as it goes. Rows are read
    /// in pieces of 1000, each piece is preprocessed in parallel and bulk-inserted, and then
    /// summary info is written and all statistics are rebuilt.
    /// </summary>
    public async Task ImportFromCSVAsync(string csvFileName, string delimeter, bool useFreePostcoordinationMatch, string? nameToBeUsed = null)
    {
        _loadedCertificates = 0; // reset the loaded certificates count
        // Resets the converter's counters so the statistics saved to the summary row cover only
        // this import.
        _dorisConfig.TextToCodeConverter.ResetStatistics();
        // The target file name is resolved to an unused one before anything is opened, so an
        // existing database is never imported into.
        var dorisdbFileName = BuildDorisDbFileName(csvFileName, nameToBeUsed);
        // With MissingFieldFound set to null, CsvHelper does not throw when a row has fewer fields
        // than the header.
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = true,
            Delimiter = delimeter,
            MissingFieldFound = null
        };
        OpeningStatus = OpeningStatusEnum.ImportingIntoDb;
        // Counts every non-blank physical line, header included, as the progress total shown in
        // RecordsInFileBeingImported.
        var recordsInFile = 0;
        using (var reader = File.OpenText(csvFileName))
        {
            while (reader.Peek() != -1)
            {
                var theLine = reader.ReadLine();
                if (!string.IsNullOrWhiteSpace(theLine))
                {
                    recordsInFile++;
                }
            }
        }
        RecordsInFileBeingImported = recordsInFile;
        #region Performance Metrics

        Stopwatch swProcess = new Stopwatch();


        Stopwatch swReadWrite = new Stopwatch();
        swReadWrite.Start();

        #endregion

        var pieceSize = 1000; // Adjust the piece size as needed
        using (var reader = File.OpenText(csvFileName))
        using (var csv = new CsvReader(reader, config))
        {
            // The first row is read as the header, and DeathCertificateFlat.GetCSVHeaders maps its
            // columns for FromCSV.
            await csv.ReadAsync().ConfigureAwait(false);
            csv.ReadHeader();
            var headers = DeathCertificateFlat.GetCSVHeaders(csv);
            // The database is opened only after the header has been read, and it stays in
            // ImportingIntoDb until SetDbParameters runs at the end.
            await OpenDorisDb(dorisdbFileName, OpeningStatusEnum.ImportingIntoDb).ConfigureAwait(false);
            List<DeathCertificateFlat> flats = new List<DeathCertificateFlat>(pieceSize);
            ConcurrentBag<DeathCertificateEntity> entities = new ConcurrentBag<DeathCertificateEntity>();
            // i is the 1-based data row number and sets the Ids: at i = 1000 the batch start is
            // 1000 - 1000 + 1 = 1, giving Ids 1..1000; at i = 2000 it gives 1001..2000.
            int i = 1;
            while (await csv.ReadAsync().ConfigureAwait(false))
            {
                var r = DeathCertificateFlat.FromCSV(csv,  headers);
                flats.Add(r);
                if (i % pieceSize == 0)
                {
                    swReadWrite.Stop();
                    swProcess.Start();
                    // process the list of DeathCertificateFlat in parallel
                    PreprocessOneBatch(flats, entities, (i - pieceSize + 1), useFreePostcoordinationMatch);
                    swProcess.Stop();
                    swReadWrite.Start();
                    flats.Clear();
                    // Inserts a list snapshot and then clears the bag, so the next batch starts
                    // empty.
                    await _context.BulkInsertAsync(entities.ToList()).ConfigureAwait(false);
                    entities.Clear();
                }

                i += 1;
            }

            swReadWrite.Stop();
            swProcess.Start();
            // Handles the remainder. After 2500 rows i is 2501 and 500 flats are left, so the
            // start is 2001 and the Ids are 2001..2500. With an exact multiple of 1000 the list is
            // empty and nothing is added.
            PreprocessOneBatch(flats, entities, (i - flats.Count), useFreePostcoordinationMatch);
            swProcess.Stop();
            swReadWrite.Start();
            await _context.BulkInsertAsync(entities).ConfigureAwait(false);
        }

        swReadWrite.Stop();
        ProcessingTextToCodeStatus = ProcessingStatusEnum.Processed;

        var preprocSpeed = (double)recordsInFile / (swProcess.ElapsedMilliseconds / 1000.0);
        var wSpeed = (double)recordsInFile / (swReadWrite.ElapsedMilliseconds / 1000.0);

        // Creates the summary row only when none exists, recording the converter statistics of
        // this import.
        await SaveDorisDbInfoAsync().ConfigureAwait(false);
        // Called with its default, so OpeningStatus goes back to DbOpen and processing becomes
        // possible.
        SetDbParameters();
        RecordsInFileBeingImported = -1;
    }


    /// <summary>
    /// Process the Textual Conversion
    /// </summary>
    public void ProcessTextToCode(bool useFreePostcoordinationMatch)
    {
        // Reconverts the text of every certificate, because forceReprocess is always true here. It
        // pages through Id ranges like Process and then records the conversion statistics in the
        // summary row.
        if (OpeningStatus != OpeningStatusEnum.DbOpen)
            throw new InvalidOperationException("Cannot run text to code when Database is not open");

        int pieceSize = GetOptimumPieceSize();

        if (DorisDbActivated)
        {
            _dorisConfig.TextToCodeConverter.ResetStatistics();
            ProcessingTextToCodeStatus = ProcessingStatusEnum.Processing;
            // Rounds up: 2500 certificates with pieces of 1000 give 2 + 1 = 3 pieces.
            int noOfPieces = _count / pieceSize + (_count % pieceSize > 0 ? 1 : 0);
            // Separate read and write contexts let the next range be loaded while the previous one
            // is bulk-updated, since one EF context must not be used by two threads at once.
            using var readContext = new DeathCertificateContext(DorisDbFilesFolder, _context.DbFileName);
            using var writeContext = new DeathCertificateContext(DorisDbFilesFolder, _context.DbFileName);
            // Id ranges only cover every row because imports number certificates 1..N without
            // gaps; the first range here is Ids 1..pieceSize.
            var dcesPrev = PreprocessOneBatch(true, readContext, useFreePostcoordinationMatch, 0, pieceSize);
            for (int i = 1; i < noOfPieces; i++)
            {
                var skip = i * pieceSize;
                // Writes batch i-1 in the background while batch i is read and converted; the Wait
                // below makes sure the write ends before dcesPrev is replaced.
                var u = Task.Run(() =>
                {
                    writeContext.BulkUpdate(dcesPrev);
                    // every time we do this the _processedCertificates get updated. 
                    Interlocked.Add(ref _processedCertificates, dcesPrev.Count);
                });
                var dcesNext = Task.Run(() => PreprocessOneBatch(true, readContext, useFreePostcoordinationMatch, skip, pieceSize)).Result;
                u.Wait();
                dcesPrev = dcesNext;
            }

            if (dcesPrev != null)
            {
                writeContext.BulkUpdate(dcesPrev);
            }
            ProcessingTextToCodeStatus = ProcessingStatusEnum.Processed;

            // previously info is gone. At least after a reload. 
            var dbsi = _context.DbSummaryInfos.First();
            dbsi.ICDVersionUsedInProcessing = _dorisConfig.ICDVersion;
            dbsi.LanguageUsedInProcessing = _dorisConfig.TheLanguage.LanguageCode;
            SetTextToCodeStats(dbsi);
            _context.SaveChanges();
            // A fresh context drops any entities the old one cached, so SetDbParameters counts the
            // rows as they are stored after the bulk updates.
            _context = new DeathCertificateContext(DorisDbFilesFolder, _context.DbFileName);
            SetDbParameters();
        }
    }

    // Utility/action that parallelises a batch and then sequentially inserts them in the DB using bulk copy
    private void PreprocessOneBatch(List<DeathCertificateFlat> flats, ConcurrentBag<DeathCertificateEntity> entities, int startIndex, bool useFreePostcoordinationMatch)
    {
        Parallel.For(0, flats.Count, j =>
        {
            if (_dorisConfig.IsSupportedICDLanguage)
            {
                var dcs = DeathCertificateFlat.FromDeathCertificateFlat
                    (flats[j], _dorisConfig.TheDorisEngine.EngineSupport, false, false, false);
                _dorisConfig.TextToCodeConverter.AddCodeUsingTextualFields(dcs, _dorisConfig.TheLanguage, useFreePostcoordinationMatch);

                flats[j].UpdateProcessedPart1andPart2(dcs);
                flats[j].UpdateComputedDorisValues(dcs);
            }
            var dce = new DeathCertificateEntity(flats[j])
            {
                Id = startIndex + j, //strange but needed for parallel!
            };
            if (_dorisConfig.IsSupportedICDLanguage)
            {
                dce.Preprocessed = true;
            }
            entities.Add(dce);
            // Interlocked keeps the progress counter correct while parallel iterations finish.
            Interlocked.Increment(ref _loadedCertificates);
        });
    }

    /// <summary>
    /// Loads the Id range (skip, skip + take] without tracking and reconverts each certificate's
    /// text in parallel. Tracking is off because the write context, not this one, stores the
    /// results. Processed and Edited are left as they are.
    /// </summary>
    private List<DeathCertificateEntity> PreprocessOneBatch(bool forceReprocess, DeathCertificateContext context,
        bool useFreePostcoordinationMatch, int skip, int take)
    {
        List<DeathCertificateEntity> dces;
        if (forceReprocess)
        {
            // With forceReprocess every certificate in the range is reloaded; otherwise only
            // unprocessed or edited ones are.
            dces = context.DeathCertificates.AsNoTracking().Where(dce => dce.Id > skip && dce.Id <= (skip + take))
                .ToList();
        }
        else
        {
            dces = context.DeathCertificates.AsNoTracking().Where(dce =>
                    (!dce.Processed || dce.Edited)
                    && dce.Id > skip && dce.Id <= (skip + take))
                .ToList();
        }

        Parallel.For(0, dces.Count, j =>
        {
            var dcs = DeathCertificateFlat.FromDeathCertificateFlat
                (dces[j], _dorisConfig.TheDorisEngine.EngineSupport, false, false, false);
            _dorisConfig.TextToCodeConverter.AddCodeUsingTextualFields(dcs, _dorisConfig.TheLanguage ,useFreePostcoordinationMatch);

            dces[j].UpdateProcessedPart1andPart2(dcs);
            dces[j].UpdateComputedDorisValues(dcs);
            if (_dorisConfig.IsSupportedICDLanguage)
            {
                dces[j].Preprocessed = true;
            }
        });
        return dces;
    }


    /// <summary>
    /// Writes the summary row only if the database has none, so the first import's statistics are
    /// kept.
    /// </summary>
    private async Task SaveDorisDbInfoAsync()
    {
        if (!_context.DbSummaryInfos.Any())
        {
            var dbsi = new DorisDbSummaryInfo();
            SetTextToCodeStats(dbsi);

            // The preprocessing version and language are recorded only when conversion actually
            // ran, which needs a supported ICD language.
            dbsi.PreprocessingPerformed = _dorisConfig.IsSupportedICDLanguage;
            if (dbsi.PreprocessingPerformed)
            {

                dbsi.ICDVersionUsedUsedInPreprocessing = _dorisConfig.ICDVersion;
                dbsi.LanguageUsedInPreprocessing = _dorisConfig.TheLanguage.LanguageCode;
            }

            _context.DbSummaryInfos.Add(dbsi);
            await _context.SaveChangesAsync();
        }

    }

    /// <summary>
    /// Copies the converter's running counters into the summary row; the free-postcoordination flag
    /// is taken from configuration.
    /// </summary>
    private void SetTextToCodeStats(DorisDbSummaryInfo dbsi)
    {
        if (dbsi != null)
        {
            dbsi.NoOfTextToCodePerformed = _dorisConfig.TextToCodeConverter.NoOfTextToCodePerformed;
            dbsi.NoOfTextToCodePerformedWithGoodMatch = _dorisConfig.TextToCodeConverter.NoOfTextToCodePerformedWithGoodMatch;
            dbsi.NoOfTextToCodePerformedWithNoMatch = _dorisConfig.TextToCodeConverter.NoOfTextToCodePerformedWithNoMatch;
            dbsi.NoOfTextToCodePerformedWithOtherMatch = _dorisConfig.TextToCodeConverter.NoOfTextToCodePerformedWithOtherMatch;
            dbsi.FreePostcoordinationUsedInTextProcessing = _dorisConfig.UseFreePostcoordinationMatch;
        }

    }

    /// <summary>
    /// For performance reasons count the certificates in the json file so that the insert can be more efficient. 
    /// </summary>
    /// <param name="stream"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    public static int CountJsonArrayElements(Stream stream)
    {
        // Parse the stream into a JsonDocument
        using JsonDocument doc = JsonDocument.Parse(stream);

        JsonElement root = doc.RootElement;

        // Check if the root element is an array
        if (root.ValueKind != JsonValueKind.Array)
        {
            throw new ArgumentException("The provided JSON is not an array.");
        }

        int count = 0;

        // Enumerate all array elements without staging
        foreach (JsonElement element in root.EnumerateArray())
        {
            count++;
        }

        return count;
    }

    /// <summary>
    /// Creates a new database file from a JSON array of standard certificates. The file is read
    /// twice, once to count elements for progress and once to stream and deserialize each object,
    /// and entities are inserted in chunks of up to 10000.
    /// </summary>
    public async Task ImportFromJsonAsync(string jsonFileName, bool useFreePostcoordinationMatch)
            {
                _loadedCertificates = 0; // reset the loaded certificates count
                _dorisConfig.TextToCodeConverter.ResetStatistics();
                var dorisdbFileName = BuildDorisDbFileName(jsonFileName, null);
                using (var stream = File.OpenRead(jsonFileName))
                {
                    RecordsInFileBeingImported = CountJsonArrayElements(stream);
                }
                var serializer = new Newtonsoft.Json.JsonSerializer { Formatting = Formatting.Indented };
                using var sr = new StreamReader(jsonFileName);
                using var reader = new JsonTextReader(sr);
            
                // Opened as DbOpen and then immediately marked ImportingIntoDb; SetDbParameters at
                // the end returns the status to DbOpen.
                await OpenDorisDb(dorisdbFileName, OpeningStatusEnum.DbOpen);
                OpeningStatus = OpeningStatusEnum.ImportingIntoDb;
                var entities = new List<DeathCertificateEntity>(10000);
                int id = 1;
                while (await reader.ReadAsync())
                {
                    // Deserializing from a StartObject token consumes the whole object, so nested
                    // objects are not seen as separate certificates.
                    if (reader.TokenType == JsonToken.StartObject)
                    {
                        var dcs = serializer.Deserialize<DeathCertificateStandard>(reader);
                        if (dcs != null)
                        {
                            var dcf = DeathCertificateFlat.ToDeathCertificateFlat(dcs);
                            if (_dorisConfig.IsSupportedICDLanguage) // we cant compile without coded UCs so skip textual processing for unsupported ICD languages
                            {
                                var newdcs =
                                    DeathCertificateFlat.FromDeathCertificateFlat(dcf, _dorisConfig.TheDorisEngine.EngineSupport, false, false, true);
                                _dorisConfig.TextToCodeConverter.AddCodeUsingTextualFields(newdcs, _dorisConfig.TheLanguage, useFreePostcoordinationMatch);
                                dcf.UpdateProcessedPart1andPart2(newdcs);
                            }

                            // Ids run 1, 2, 3… over the certificates that deserialized to
                            // non-null, which keeps the Id-range paging of the processing passes
                            // gap-free.
                            var entity = new DeathCertificateEntity(dcf)
                            {
                                Id = id,
                            };
                            id++;
                            entities.Add(entity);
                        }
                    }

                    // This counter advances for every JSON token read, and the buffer is
                    // bulk-inserted whenever the count reaches a multiple of 10000.
                    _loadedCertificates++;
                    if (LoadedCertificates % 10000 == 0)
                    {
                        await _context.BulkInsertAsync(entities);
                        entities.Clear();

                    }
                }
                // Inserts whatever remains after the last full chunk before the summary row is
                // written and statistics are rebuilt.
                await _context.BulkInsertAsync(entities);
                await SaveDorisDbInfoAsync().ConfigureAwait(false);
                SetDbParameters();
            }

    // Builds a name for the dorisdb file from a given csv or json file - eg. blah.csv to blah.dorisdb - and then calls the method to work out the folder and get an unused filename
    public string BuildDorisDbFileName(string csvOrJsonfileName, string? nameToBeUsed)
    {
        // "data/deaths.csv" becomes "deaths.dorisdb" and nameToBeUsed "run1" becomes
        // "run1.dorisdb". The file is always placed in DefaultDatasetFolder, never next to the
        // source file.
        var fileInfo = new FileInfo(csvOrJsonfileName);
        var dbfileName = nameToBeUsed != null ? nameToBeUsed + ".dorisdb" : Path.ChangeExtension(fileInfo.Name, ".dorisdb");
        return GetUnusedFileName(Path.Combine(_dorisConfig.DefaultDatasetFolder, dbfileName));
    }

    /// <summary>
    /// Keeps changing the name until no file of that name exists. When "deaths.dorisdb" exists the
    /// next try is "deaths_2.dorisdb", and when that exists too the first "_digits" is raised,
    /// giving "deaths_3.dorisdb".
    /// </summary>
    public static string GetUnusedFileName(string fileName)
    {
        // See if the file name with the date and time exists, we want something unusued. 
        var fileInfo = new FileInfo(fileName);
        var extension = fileInfo.Extension;
        if (fileInfo.Exists)
        {
            while (fileInfo.Exists)
            {
                // Increment the number that is in the file name (after the _) before the extension else add a _2
                var r = Regex.Match(fileInfo.Name, @"_([0-9]+)");
                if (r.Success)
                {
                    try
                    {
                        var number = Convert.ToInt32(r.Groups[1].Value);
                        fileName = Path.Combine(fileInfo.DirectoryName!, fileInfo.Name.Replace(Regex.Match(fileInfo.Name, "_[0-9]+").Value,
                                   $"_{number + 1}"));
                    }
                    catch
                    {
                        // A number too large for Int32 makes Convert throw, and a GUID suffix
                        // before the extension is used instead.
                        fileName = fileInfo.FullName.Replace(extension, $"_{Guid.NewGuid()}{extension}");
                        // just give up on the number stuff
                    }
                }
                else
                {
                    fileName = fileInfo.FullName.Replace(extension, "_2" + extension);
                }

                fileInfo = new FileInfo(fileName);
            }
        }

        return fileName;
    }
    #region Process
    /// <summary>
    /// Runs the rule engine over the certificates and stores the computed values.
    /// </summary>
    /// <param name="forceReprocess">If true all certificates will be reprocessed, else only unprocessed certificates and those edited will be processed</param>
    public void Process(bool forceReprocess)
    {
        if (OpeningStatus != OpeningStatusEnum.DbOpen)
            throw new InvalidOperationException("Cannot process when Database is not open");
        int pieceSize = GetOptimumPieceSize();

        if (DorisDbActivated)
        {
            if (forceReprocess)
            {
                // Forced runs count from zero, because every certificate will be added again as
                // its batch is written.
                _processedCertificates = 0;
            }
            ProcessingStatus = ProcessingStatusEnum.Processing;
            // Pieces cover Ids 1.._count. Batches that select fewer rows, when already processed
            // ones are skipped, still advance by pieceSize.
            int noOfPieces = _count / pieceSize + (_count % pieceSize > 0 ? 1 : 0);
            using var readContext = new DeathCertificateContext(DorisDbFilesFolder, _context.DbFileName);
            using var writeContext = new DeathCertificateContext(DorisDbFilesFolder, _context.DbFileName);
            var dcesPrev = ProcessOneBatch(forceReprocess, readContext, 0, pieceSize);
            for (int i = 1; i < noOfPieces; i++)
            {
                var skip = i * pieceSize;
                // Overlaps writing batch i-1 with reading and compiling batch i on the separate
                // contexts; u.Wait ensures the counter and database are updated before the next
                // round.
                var u = Task.Run(() =>
                {
                    writeContext.BulkUpdate(dcesPrev);
                    // every time we do this the _processedCertificates get updated. 
                    Interlocked.Add(ref _processedCertificates, dcesPrev.Count);
                });
                var dcesNext = Task.Run(() => ProcessOneBatch(forceReprocess, readContext, skip, pieceSize)).Result;
                u.Wait();
                dcesPrev = dcesNext;
            }

            if (dcesPrev != null)
            {
                writeContext.BulkUpdate(dcesPrev);
                // The final batch is written on this thread and added to the counter like the
                // others.
                Interlocked.Add(ref _processedCertificates, dcesPrev.Count);
            }
            ProcessingStatus = ProcessingStatusEnum.Processed;


            // previously info is gone. At least after a reload. 
            var dbsi = _context.DbSummaryInfos.First();
            dbsi.ICDVersionUsedInProcessing = _dorisConfig.ICDVersion;
            dbsi.LanguageUsedInProcessing = _dorisConfig.TheLanguage.LanguageCode;
            _context.SaveChanges();
            // The old context is disposed and replaced so SetDbParameters reads the rows as the
            // bulk updates stored them.
            _context.Dispose();
            _context = new DeathCertificateContext(DorisDbFilesFolder, _context.DbFileName);
            SetDbParameters();
        }
    }

    /// <summary>
    /// Same paging and pipelining as Process, but runs the cod-edit engine and tracks progress in
    /// _processedCodEditCertificates and ProcessingCodEditStatus.
    /// </summary>
    public void ProcessCodEdit(bool forceReprocess)
    {
        if (OpeningStatus != OpeningStatusEnum.DbOpen)
            throw new InvalidOperationException("Cannot process when Database is not open");
        int pieceSize = GetOptimumPieceSize();

        if (DorisDbActivated)
        {
            if (forceReprocess)
            {
                // A forced run restarts the cod-edit counter, which is then rebuilt batch by
                // batch.
                _processedCodEditCertificates = 0;
            }
            ProcessingCodEditStatus = ProcessingStatusEnum.Processing;
            int noOfPieces = _count / pieceSize + (_count % pieceSize > 0 ? 1 : 0);
            using var readContext = new DeathCertificateContext(DorisDbFilesFolder, _context.DbFileName);
            using var writeContext = new DeathCertificateContext(DorisDbFilesFolder, _context.DbFileName);
            var dcesPrev = ProcessOneBatchCodEdit(forceReprocess, readContext, 0, pieceSize);
            for (int i = 1; i < noOfPieces; i++)
            {
                var skip = i * pieceSize;
                var u = Task.Run(() =>
                {
                    writeContext.BulkUpdate(dcesPrev);
                    // every time we do this the _processedCodEditCertificates get updated. 
                    Interlocked.Add(ref _processedCodEditCertificates, dcesPrev.Count);
                });
                var dcesNext = Task.Run(() => ProcessOneBatchCodEdit(forceReprocess, readContext, skip, pieceSize)).Result;
                u.Wait();
                dcesPrev = dcesNext;
            }

            if (dcesPrev != null)
            {
                writeContext.BulkUpdate(dcesPrev);
                Interlocked.Add(ref _processedCodEditCertificates, dcesPrev.Count);
            }
            ProcessingCodEditStatus = ProcessingStatusEnum.Processed;


            // previously info is gone. At least after a reload. 
            var dbsi = _context.DbSummaryInfos.First();
            dbsi.ICDVersionUsedInProcessing = _dorisConfig.ICDVersion;
            dbsi.LanguageUsedInProcessing = _dorisConfig.TheLanguage.LanguageCode;
            _context.SaveChanges();
            _context.Dispose();
            _context = new DeathCertificateContext(DorisDbFilesFolder, _context.DbFileName);
            SetDbParameters();
        }
    }

    /// <summary>
    /// Examples: _count 0 gives 1, 30 gives 30 (one piece), 200 gives 50 (four pieces), 1000 gives
    /// 125 (eight pieces) and 10000 gives 1000. For 399 the size is 99, which yields five pieces
    /// because the remainder 3 adds one.
    /// </summary>
    private int GetOptimumPieceSize()
    {
        if (_count < 50)
        {
            return Math.Max(_count, 1);
        }
        if (_count < 400)
        {
            return _count / 4;
        }
        if (_count < 4000)
        {
            return _count / 8;
        }
        return 1000;
    }

    /// <summary>
    /// Loads an Id range without tracking and runs the rule engine on each certificate in parallel,
    /// storing the computed values and the processing flags on the entities that the caller
    /// bulk-updates.
    /// </summary>
    private List<DeathCertificateEntity> ProcessOneBatch(bool forceReprocess, DeathCertificateContext context,
        int skip, int take)
    {
        List<DeathCertificateEntity> dces;
        if (forceReprocess)
        {
            dces = context.DeathCertificates.AsNoTracking().Where(dce => dce.Id > skip && dce.Id <= skip + take)
                .ToList();
        }
        else
        {
            // Without forcing, a certificate is picked up when it has never been processed or has
            // been edited since.
            dces = context.DeathCertificates.AsNoTracking().Where(dce =>
                    (!dce.Processed || dce.Edited)
                    && dce.Id > skip && dce.Id <= skip + take)
                .ToList();
        }
      

        Parallel.For(0, dces.Count, j =>
        {
            var dcs = DeathCertificateFlat.FromDeathCertificateFlat
                (dces[j], _dorisConfig.TheDorisEngine.EngineSupport, true, false, false);
            _dorisConfig.TheDorisEngine.Compile(dcs, true, false, true);
            dces[j].UpdateComputedDorisValues(dcs);
            // Clearing Edited together with setting Processed takes the certificate out of the
            // non-forced selection on the next run; an edit still unchecked by cod-edit is marked
            // for that pass.
            if (dces[j].Edited)
                dces[j].ProcessedCodEdit = false;
            dces[j].Processed = true;
            dces[j].Edited = false;
        });
        return dces;
    }

    /// <summary>
    /// Loads an Id range and runs the cod-edit engine on each certificate in parallel, always
    /// passing "en" as the language argument.
    /// </summary>
    private List<DeathCertificateEntity> ProcessOneBatchCodEdit(bool forceReprocess, DeathCertificateContext context,
        int skip, int take)
    {
        List<DeathCertificateEntity> dces;
        if (forceReprocess)
        {
            dces = context.DeathCertificates.AsNoTracking().Where(dce => dce.Id > skip && dce.Id <= skip + take)
                .ToList();
        }
        else
        {
            // Without forcing, a certificate is picked up when it has no cod-edit result yet or
            // has been edited since.
            dces = context.DeathCertificates.AsNoTracking().Where(dce =>
                    (!dce.ProcessedCodEdit || dce.Edited)
                    && dce.Id > skip && dce.Id <= skip + take)
                .ToList();
        }


        Parallel.For(0, dces.Count, j =>
        {
            var dcs = DeathCertificateFlat.FromDeathCertificateFlat
                (dces[j], _dorisConfig.TheDorisEngine.EngineSupport, true, false, false);
            _dorisConfig.TheCodEditEngine.Compile(dcs, "en");
            dces[j].UpdateComputedCodEditValues(dcs);
            // ProcessedCodEdit is tracked apart from Processed; Edited is cleared by both, so an
            // edit not yet seen by the rule engine is marked unprocessed for that pass.
            if (dces[j].Edited)
                dces[j].Processed = false;
            dces[j].ProcessedCodEdit = true;
            dces[j].Edited = false;
        });
        return dces;
    }
    #endregion Process

    /// <summary>
    /// Writes every certificate to a new CSV in pages of 1000 ordered by Id. The columns are the
    /// public DeathCertificateFlat properties plus one column per ExtraFields key found anywhere in
    /// the database.
    /// </summary>
    public async Task<string> ExportToCsv(string folderName, string fileNameWOExtension)
    {
        if (OpeningStatus != OpeningStatusEnum.DbOpen)
            throw new InvalidOperationException("Cannot export when Database is not open");
        var config = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = true,
            Delimiter = ",",
            MissingFieldFound = null
        };
        var fullFileName = Path.Combine(folderName, fileNameWOExtension + ".csv");
        RecordsInFileBeingExported = 0;
        // A taken name gets a numeric suffix, so an existing export is never overwritten; the
        // actual path is returned.
        fullFileName = GetUnusedFileName(fullFileName);
        using (var writer = new StreamWriter(fullFileName))
        using (var csvWriter = new CsvWriter(writer, config))
        {
            var skip = 0;
            int take = 1000;
            var records = _context.DeathCertificates.OrderBy(dc => dc.Id).Skip(skip).Take(take)
                .ToList();

            // Get all public properties of the DeathCertificateFlat class
            var props = typeof(DeathCertificateFlat).GetProperties()
                .Where(p => p.GetCustomAttribute<CsvHelper.Configuration.Attributes.IgnoreAttribute>() == null)
                .Select(p => new {
                    Property = p,
                    Index = p.GetCustomAttributesData()
                             .FirstOrDefault(a => a.AttributeType == typeof(CsvHelper.Configuration.Attributes.IndexAttribute))?
                             .ConstructorArguments.FirstOrDefault().Value as int? ?? int.MaxValue
                })
                .Where(p => p.Property.Name != "ExtraFields")
                .OrderBy(p => p.Index)
                .ToList();

            // Dynamically collect all ExtraFields keys from all records
            var extraKeys = _context.DeathCertificates.Select(r => r.ExtraFields).AsEnumerable()
                .SelectMany(e => e?.Keys ?? Enumerable.Empty<string>()).Distinct().ToList();

            // Write header: core fields + extra fields
            foreach (var prop in props)
            {
                csvWriter.WriteField(prop.Property.Name);
            }
            foreach (var extra in extraKeys)
            {
                csvWriter.WriteField(extra);
            }
            await csvWriter.NextRecordAsync();

            while (records.Count > 0)
            {
                foreach (var dc in records)
                {
                    // Write the core fields based on properties, skipping ExtraFields
                    foreach (var prop in props)
                    {
                        var value = prop.Property.GetValue(dc);
                        csvWriter.WriteField(value);
                    }
                    // Write the ExtraFields columns, if available. 
                    foreach (var extra in extraKeys)
                    {
                        string? extraValue = null;
                        dc.ExtraFields?.TryGetValue(extra, out extraValue);
                        csvWriter.WriteField(extraValue);
                    }
                    await csvWriter.NextRecordAsync();
                }
                // Progress advances one page at a time.
                RecordsInFileBeingExported += records.Count;
                skip += take;
                records = _context.DeathCertificates.OrderBy(dc => dc.Id).Skip(skip).Take(take)
                    .ToList();
            }
        }

        return fullFileName;
    }

    /// <summary>
    /// Hands MiniExcel a single ordered query, so progress jumps from 0 straight to Count when the
    /// file is done.
    /// </summary>
    public async Task<string> ExportToExcel(string folderName, string fileNameWOExtension)
    {
        RecordsInFileBeingExported = 0;

        if (OpeningStatus != OpeningStatusEnum.DbOpen)
            throw new InvalidOperationException("Cannot export when Database is not open");

        string fullFileName = Path.Combine(folderName, fileNameWOExtension + ".xlsx");
        fullFileName = GetUnusedFileName(fullFileName);
        await MiniExcel.SaveAsAsync(fullFileName,
            _context.DeathCertificates.OrderBy(dc => dc.Id).Select(c => c.GetAllFields()));
        RecordsInFileBeingExported = Count;
        return fullFileName;
    }

    /// <summary>
    /// Streams the certificates as one JSON array, converting each entity into the standard
    /// certificate form before serializing it, and counts records as they are written.
    /// </summary>
    public string ExportToJson(string folderName, string fileNameWOExtension)
    {

        if (OpeningStatus != OpeningStatusEnum.DbOpen)
            throw new InvalidOperationException("Cannot export when Database is not open");
        var fullFileName = Path.Combine(folderName, fileNameWOExtension + ".json");
        fullFileName = GetUnusedFileName(fullFileName);
        var serializer = new Newtonsoft.Json.JsonSerializer { Formatting = Formatting.Indented };
        RecordsInFileBeingExported = 0;
        // The using declarations dispose in reverse order, so the JSON writer flushes into the
        // stream writer before the file stream closes.
        using var sw = File.Open(fullFileName, FileMode.Create);
        using var sw1 = new StreamWriter(sw);
        using var writer = new JsonTextWriter(sw1);
        writer.WriteStartArray(); // Start of the array

        foreach (var dce in _context.DeathCertificates.OrderBy(dc => dc.Id))
        {
            var dcs = DeathCertificateFlat.FromDeathCertificateFlat(dce, _dorisConfig.TheDorisEngine!.EngineSupport, false,
                true, true);
            serializer.Serialize(writer, dcs);
            RecordsInFileBeingExported++;
        }
        writer.WriteEndArray(); // End of the array

        return fullFileName;
    }

    /// <summary>
    /// Writes one Anacod3 record per certificate, with the certificate's sex and computed age, into
    /// a CSV.
    /// </summary>
    public string ExportToAnacod(string folderName, string fileNameWOExtension)
    {

        if (OpeningStatus != OpeningStatusEnum.DbOpen)
            throw new InvalidOperationException("Cannot export when Database is not open");

        var fullFileName = Path.Combine(folderName, fileNameWOExtension + ".csv");
        fullFileName = GetUnusedFileName(fullFileName);
        RecordsInFileBeingExported = 0;




        // Anacod3 is used through static calls, and Init is called before any records are added.
        Anacod3.Init();
        foreach (var dce in _context.DeathCertificates.OrderBy(dc => dc.Id))
        {
            var dcs  = DeathCertificateFlat.FromDeathCertificateFlat(dce, _dorisConfig.TheDorisEngine!.EngineSupport, false,
                true, true);
            // A certificate with a non-empty computed code that is not rejected is added with that
            // code, and continue skips the fallback below.
            if (dcs != null && dcs.UCComputed != null && dcs.UCComputed.UC != null && dcs.UCComputed.UC.Code != null &&
                dcs.UCComputed.UC.Code != "")
            {

                if (dcs.UCComputed.Reject.Value == false )
                {
                    Anacod3.AddRecord(dcs.UCComputed.UC.Code, dcs.AdministrativeData.Sex, dcs.AdministrativeData.GetComputedAge());
                    continue;
                }
            }

            // Rejected certificates and those without a computed code are added under the fixed
            // code "MH2Y".
            if (dcs != null)
            {
                Anacod3.AddRecord("MH2Y", dcs.AdministrativeData.Sex,
                    dcs.AdministrativeData.GetComputedAge());
            }
        };

        Anacod3.ToCsv(fullFileName);
        RecordsInFileBeingExported = Count;
        return fullFileName;
    }

    /// <summary>
    /// Zeroes the age and sex buckets and then adds each certificate to one age bucket and one sex
    /// bucket, so both sets of buckets add up to the number of certificates.
    /// </summary>
    public void RebuildGeneralStats(DbSet<DeathCertificateEntity> certificates)
    {
        InitAgeBuckets(_ageGroupCounts);
        InitSexBuckets(_sexCounts);

        foreach (var c in certificates)
        {
            // Age
            var ageKey = GetAgeBucketKey(new Duration(c?.EstimatedAge ?? string.Empty));
            _ageGroupCounts[ageKey] = _ageGroupCounts.TryGetValue(ageKey, out var a) ? a + 1 : 1;

            // Sex
            int? sex;
            try
            {
                // A sex value that GetSexCode cannot parse raises FormatException and becomes
                // null, which GetSexKey files under "Not stated".
                sex = AdministrativeData.GetSexCode(c?.Sex);
            }
            catch(FormatException e)
            {
                sex = null;
            }
            var sexKey = GetSexKey(sex);
            _sexCounts[sexKey] = _sexCounts.TryGetValue(sexKey, out var s) ? s + 1 : 1;
        }
    }

    /// <summary>
    /// Creates 25 keys: "0" to "4", eighteen five-year bands from "5-9" to "90-94", "95+" and
    /// "Unknown". Seeding them at zero makes empty bands appear in the results too.
    /// </summary>
    private static void InitAgeBuckets(Dictionary<string, int> dict)
    {
        // Keep ordered creation (Dictionary isn't ordered in .NET, but this loop order is deterministic)
        // All will be 0; do setting later.
        dict.Clear();
        for (int age = 0; age <= 4; age++)
        {
            dict[age.ToString()] = 0;
        }
        for (int start = 5; start <= 90; start += 5)
        {
            string key = $"{start}-{start + 4}";
            dict[key] = 0;
        }
        dict["95+"] = 0;
        dict["Unknown"] = 0;
    }

    /// <summary>
    /// Single years below 5, five-year bands up to 94, then "95+". For example 3.5 gives "3", 47.2
    /// gives "45-49" because (int)(47.2 / 5) * 5 = 45, and 94.9 gives "90-94". Empty or negative
    /// ages give "Unknown".
    /// </summary>
    private static string GetAgeBucketKey(Duration? age)
    {
        if (age == null || age.IsEmpty())
            return "Unknown";

        double? ageInYears = ToAgeInYears(age);
        if (ageInYears == null)
            return "Unknown";

        var ay = ageInYears.Value;
        if (ay < 0)
            return "Unknown";

        if (ay < 5)
            return ((int)ay).ToString(); // exact single-year ages 0..4

        if (ay >= 95)
            return "95+";

        int bucketStart = (int)(ay / 5) * 5;
        if (bucketStart < 5) bucketStart = 5;
        if (bucketStart > 90) bucketStart = 90;

        return $"{bucketStart}-{bucketStart + 4}";
    }

    /// <summary>
    /// Adds every unit as a fraction of a year, so 2 years 6 months gives 2.5, 18 months gives 1.5
    /// and 10 days gives about 0.027.
    /// </summary>
    private static double? ToAgeInYears(Duration age)
    {
        if (age == null || age.IsEmpty())
            return null;

        // Normalize properties; treat months and weeks as fractions of years.
        double years =
            age.Years
          + age.Months / 12.0
          + age.Weeks / 52.0
          + age.Days / 365.0;

        return years;
    }

    /// <summary>
    /// Seeds the four sex keys at zero so each one is reported even when no certificate falls into
    /// it.
    /// </summary>
    private static void InitSexBuckets(Dictionary<string, int> dict)
    {
        dict.Clear();
        dict["Male"] = 0;
        dict["Female"] = 0;
        dict["Not stated"] = 0;
        dict["Unknown"] = 0;
    }

    /// <summary>
    /// Codes 1, 2 and 9 map to Male, Female and Unknown; null and every other code fall into "Not
    /// stated".
    /// </summary>
    private static string GetSexKey(int? sexCode)
    {
        return sexCode switch
        {
            1 => "Male",
            2 => "Female",
            9 => "Unknown",
            _ => "Not stated"
        };
    }
}
