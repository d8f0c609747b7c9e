// Stand-in for DeathCertificateFlat of the rule-engine library (not served here): one text field per
// column of a certificate, and the mapping to and from the structured DeathCertificateStandard, CSV
// rows and spreadsheet rows.
using CsvHelper;
using DorisRuleEngine.CodEditEngine;
using DorisRuleEngine.DeathCertificate.Doris.Output;
using Expressions.DurationNS;
using System.Reflection;

namespace DorisRuleEngine.DeathCertificate.Standard
{
    public class DeathCertificateFlat
    {
        // Certificate and administrative data
        public string CertificateKey { get; set; }
        public string ICDVersion { get; set; }
        public string ICDMinorVersion { get; set; }
        public string Timestamp { get; set; }
        public string Validate { get; set; }
        public string Sex { get; set; }
        public string DateBirth { get; set; }
        public string DateDeath { get; set; }
        public string EstimatedAge { get; set; }

        // Part 1 lines A to E and Part 2, as entered: comma-joined codes, URIs and intervals in the same order; Part 2 items carry their duration as "code (duration)"
        public string CauseOfDeathTextA { get; set; }
        public string CauseOfDeathCodeA { get; set; }
        public string CauseOfDeathURIA { get; set; }
        public string IntervalA { get; set; }
        public string CauseOfDeathTextB { get; set; }
        public string CauseOfDeathCodeB { get; set; }
        public string CauseOfDeathURIB { get; set; }
        public string IntervalB { get; set; }
        public string CauseOfDeathTextC { get; set; }
        public string CauseOfDeathCodeC { get; set; }
        public string CauseOfDeathURIC { get; set; }
        public string IntervalC { get; set; }
        public string CauseOfDeathTextD { get; set; }
        public string CauseOfDeathCodeD { get; set; }
        public string CauseOfDeathURID { get; set; }
        public string IntervalD { get; set; }
        public string CauseOfDeathTextE { get; set; }
        public string CauseOfDeathCodeE { get; set; }
        public string CauseOfDeathURIE { get; set; }
        public string IntervalE { get; set; }
        public string CauseOfDeathTextPart2 { get; set; }
        public string CauseOfDeathCodePart2 { get; set; }
        public string CauseOfDeathURIPart2 { get; set; }

        // Reported underlying cause
        public string UnderlyingCauseOfDeath { get; set; }
        public string UnderlyingCauseOfDeathURI { get; set; }

        // Circumstances
        public string MannerOfDeath { get; set; }
        public string MannerOfDeathDateOfExternalCauseOrPoisoning { get; set; }
        public string MannerOfDeathDescriptionExternalCause { get; set; }
        public string MannerOfDeathPlaceOfOccuranceExternalCause { get; set; }
        public string SurgeryWasPerformed { get; set; }
        public string SurgeryDate { get; set; }
        public string SurgeryReason { get; set; }
        public string AutopsyWasRequested { get; set; }
        public string AutopsyFindings { get; set; }
        public string FetalOrInfantDeathMultiplePregnancy { get; set; }
        public string FetalOrInfantDeathStillborn { get; set; }
        public string FetalOrInfantDeathDeathWithin24h { get; set; }
        public string FetalOrInfantDeathBirthWeight { get; set; }
        public string FetalOrInfantDeathPregnancyWeeks { get; set; }
        public string FetalOrInfantDeathAgeMother { get; set; }
        public string FetalOrInfantDeathPerinatalDescription { get; set; }
        public string MaternalDeathWasPregnant { get; set; }
        public string MaternalDeathTimeFromPregnancy { get; set; }
        public string MaternalDeathPregnancyContribute { get; set; }

        // Text-to-code results per line, comma-joined in the same order
        public string ProcessedCauseOfDeathTextA { get; set; }
        public string ProcessedCauseOfDeathCodeA { get; set; }
        public string ProcessedCauseOfDeathURIA { get; set; }
        public string ProcessedCauseOfDeathEntityTitleA { get; set; }
        public string ProcessedCauseOfDeathMatchLevelA { get; set; }
        public string ProcessedCauseOfDeathAutoCodingMessageA { get; set; }
        public string ProcessedCauseOfDeathTextB { get; set; }
        public string ProcessedCauseOfDeathCodeB { get; set; }
        public string ProcessedCauseOfDeathURIB { get; set; }
        public string ProcessedCauseOfDeathEntityTitleB { get; set; }
        public string ProcessedCauseOfDeathMatchLevelB { get; set; }
        public string ProcessedCauseOfDeathAutoCodingMessageB { get; set; }
        public string ProcessedCauseOfDeathTextC { get; set; }
        public string ProcessedCauseOfDeathCodeC { get; set; }
        public string ProcessedCauseOfDeathURIC { get; set; }
        public string ProcessedCauseOfDeathEntityTitleC { get; set; }
        public string ProcessedCauseOfDeathMatchLevelC { get; set; }
        public string ProcessedCauseOfDeathAutoCodingMessageC { get; set; }
        public string ProcessedCauseOfDeathTextD { get; set; }
        public string ProcessedCauseOfDeathCodeD { get; set; }
        public string ProcessedCauseOfDeathURID { get; set; }
        public string ProcessedCauseOfDeathEntityTitleD { get; set; }
        public string ProcessedCauseOfDeathMatchLevelD { get; set; }
        public string ProcessedCauseOfDeathAutoCodingMessageD { get; set; }
        public string ProcessedCauseOfDeathTextE { get; set; }
        public string ProcessedCauseOfDeathCodeE { get; set; }
        public string ProcessedCauseOfDeathURIE { get; set; }
        public string ProcessedCauseOfDeathEntityTitleE { get; set; }
        public string ProcessedCauseOfDeathMatchLevelE { get; set; }
        public string ProcessedCauseOfDeathAutoCodingMessageE { get; set; }
        public string ProcessedCauseOfDeathTextPart2 { get; set; }
        public string ProcessedCauseOfDeathCodePart2 { get; set; }
        public string ProcessedCauseOfDeathURIPart2 { get; set; }
        public string ProcessedCauseOfDeathEntityTitlePart2 { get; set; }
        public string ProcessedCauseOfDeathMatchLevelPart2 { get; set; }
        public string ProcessedCauseOfDeathAutoCodingMessagePart2 { get; set; }

        // Rule-engine results
        public string UnderlyingCauseOfDeathComputed { get; set; }
        public string UnderlyingCauseOfDeathComputedURI { get; set; }
        public string ClusterUnderlyingCauseOfDeathComputed { get; set; }
        public string ClusterUnderlyingCauseOfDeathComputedURI { get; set; }
        public string Reject { get; set; }
        public string Errors { get; set; }
        public string Warnings { get; set; }
        public string Report { get; set; }
        /// <summary>
        /// Columns of an imported file that are no property, and the computed reports
        /// (ReportTabular, DRS-IssueIds and the CE-* cod-edit results).
        /// </summary>
        public Dictionary<string, string>? ExtraFields { get; set; }

        /// <summary>
        /// The line suffixes of the per-line fields, Part 1 first.
        /// </summary>
        internal static readonly string[] LineNames = { "A", "B", "C", "D", "E", "Part2" };

        private static readonly Dictionary<string, PropertyInfo> Fields = typeof(DeathCertificateFlat).GetProperties()
            .Where(p => p.PropertyType == typeof(string)).ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);

        private string Get(string name) => (string)Fields[name].GetValue(this);

        private void Set(string name, string value) => Fields[name].SetValue(this, value);

        public static string[] GetCSVHeaders(CsvReader csv)
        {
            return csv.HeaderRecord ?? Array.Empty<string>();
        }

        /// <summary>
        /// Each column goes to the property of its header's name (case ignored); any other column
        /// goes into ExtraFields. Empty cells are left null.
        /// </summary>
        public static DeathCertificateFlat FromCSV(CsvReader csv, string[] headers)
        {
            var flat = new DeathCertificateFlat();
            for (int i = 0; i < headers.Length; i++)
            {
                string value = csv.GetField(i);
                if (string.IsNullOrEmpty(value))
                {
                    continue;
                }
                if (Fields.ContainsKey(headers[i]))
                {
                    flat.Set(headers[i], value);
                }
                else
                {
                    flat.ExtraFields ??= new Dictionary<string, string>();
                    flat.ExtraFields[headers[i]] = value;
                }
            }
            return flat;
        }

        /// <summary>
        /// Builds the structured certificate that the engines work on.
        /// useProcessedWhenNotCoded: a line without codes takes its text-to-code results as its
        /// conditions (the engines' runs). includeComputed: the rule-engine and cod-edit results
        /// are read back too (exports). includeProcessed: the text-to-code results are read back
        /// into the lines (imports and exports).
        /// </summary>
        public static DeathCertificateStandard FromDeathCertificateFlat(DeathCertificateFlat flat, EngineSupport engineSupport,
            bool useProcessedWhenNotCoded, bool includeComputed, bool includeProcessed)
        {
            var dcs = new DeathCertificateStandard
            {
                CertificateKey = flat.CertificateKey,
                ICDVersion = flat.ICDVersion,
                ICDMinorVersion = flat.ICDMinorVersion,
                Timestamp = flat.Timestamp,
                Validate = flat.Validate,
                AdministrativeData = new AdministrativeData
                {
                    Sex = AdministrativeData.ParseSex(flat.Sex),
                    DateBirth = flat.DateBirth,
                    DateDeath = flat.DateDeath,
                    EstimatedAge = flat.EstimatedAge,
                },
                UnderlyingCauseOfDeath = flat.UnderlyingCauseOfDeath,
                UnderlyingCauseOfDeathURI = flat.UnderlyingCauseOfDeathURI,
                Circumstances = Fields.Keys.Where(k => k.StartsWith("MannerOfDeath") || k.StartsWith("Surgery") || k.StartsWith("Autopsy")
                        || k.StartsWith("FetalOrInfantDeath") || k.StartsWith("MaternalDeath"))
                    .Where(k => flat.Get(k) != null).ToDictionary(k => k, k => flat.Get(k)),
                ExtraFields = flat.ExtraFields == null ? null : new Dictionary<string, string>(flat.ExtraFields),
            };
            foreach (string name in LineNames)
            {
                Line line;
                if (name == "Part2")
                {
                    line = new Line();
                    line.AddConditions(flat.CauseOfDeathCodePart2, flat.CauseOfDeathURIPart2, null);
                }
                else
                {
                    line = new Line(flat.Get("CauseOfDeathCode" + name), flat.Get("CauseOfDeathURI" + name), null, flat.Get("Interval" + name));
                }
                line.Text = flat.Get("CauseOfDeathText" + name);
                var processed = new Line(flat.Get("ProcessedCauseOfDeathCode" + name), flat.Get("ProcessedCauseOfDeathURI" + name),
                    flat.Get("ProcessedCauseOfDeathEntityTitle" + name), flat.Get("ProcessedCauseOfDeathMatchLevel" + name)).Conditions;
                if (includeProcessed)
                {
                    line.ProcessedText = flat.Get("ProcessedCauseOfDeathText" + name);
                    line.ProcessedMessage = flat.Get("ProcessedCauseOfDeathAutoCodingMessage" + name);
                    line.ProcessedConditions = processed;
                }
                if (useProcessedWhenNotCoded && line.Conditions.Count == 0)
                {
                    line.Conditions = processed.Where(c => !string.IsNullOrEmpty(c.Code))
                        .Select(c => new Condition(c.Code, c.LinearizationURI, c.Text, null)).ToList();
                }
                dcs.SetLine(name, line);
            }
            if (includeComputed)
            {
                if (flat.UnderlyingCauseOfDeathComputed != null || flat.Reject != null)
                {
                    dcs.UCComputed = new ComputedUnderlyingCause
                    {
                        UC = new Condition(flat.UnderlyingCauseOfDeathComputed, flat.UnderlyingCauseOfDeathComputedURI, null, null),
                        ClusterUC = new Condition(flat.ClusterUnderlyingCauseOfDeathComputed, flat.ClusterUnderlyingCauseOfDeathComputedURI, null, null),
                        Reject = bool.TryParse(flat.Reject, out bool reject) ? reject : null,
                    };
                }
                dcs.Report = flat.Report;
                dcs.Errors = SplitLines(flat.Errors);
                dcs.Warnings = SplitLines(flat.Warnings);
                dcs.ReportTabular = MarkdownReport.DeserializeList(flat.ExtraFields?.GetValueOrDefault("ReportTabular"));
                dcs.CodEditReports = SplitLines(flat.ExtraFields?.GetValueOrDefault("CE-TabularReport"))
                    .Select(CodEditReport.Deserialize).Where(r => r != null).ToList();
            }
            return dcs;
        }

        /// <summary>
        /// The inverse of FromDeathCertificateFlat with every flag set.
        /// </summary>
        public static DeathCertificateFlat ToDeathCertificateFlat(DeathCertificateStandard dcs)
        {
            var flat = new DeathCertificateFlat
            {
                CertificateKey = dcs.CertificateKey,
                ICDVersion = dcs.ICDVersion,
                ICDMinorVersion = dcs.ICDMinorVersion,
                Timestamp = dcs.Timestamp,
                Validate = dcs.Validate,
                Sex = dcs.AdministrativeData?.Sex?.ToString(),
                DateBirth = dcs.AdministrativeData?.DateBirth,
                DateDeath = dcs.AdministrativeData?.DateDeath,
                EstimatedAge = dcs.AdministrativeData?.EstimatedAge,
                UnderlyingCauseOfDeath = dcs.UnderlyingCauseOfDeath,
                UnderlyingCauseOfDeathURI = dcs.UnderlyingCauseOfDeathURI,
                ExtraFields = dcs.ExtraFields == null ? null : new Dictionary<string, string>(dcs.ExtraFields),
            };
            foreach (var field in dcs.Circumstances ?? new Dictionary<string, string>())
            {
                if (Fields.ContainsKey(field.Key))
                {
                    flat.Set(field.Key, field.Value);
                }
            }
            foreach (string name in LineNames)
            {
                Line line = dcs.GetLine(name) ?? new Line();
                flat.Set("CauseOfDeathText" + name, line.Text);
                if (name == "Part2")
                {
                    flat.CauseOfDeathCodePart2 = Join(line.Conditions.Select(c => Duration.GetConditionWithDuration(c.Code, c.Interval)));
                    flat.CauseOfDeathURIPart2 = Join(line.Conditions.Select(c => c.LinearizationURI == null ? null : Duration.GetConditionWithDuration(c.LinearizationURI, c.Interval)));
                }
                else
                {
                    flat.Set("CauseOfDeathCode" + name, Join(line.Conditions.Select(c => c.Code)));
                    flat.Set("CauseOfDeathURI" + name, Join(line.Conditions.Select(c => c.LinearizationURI)));
                    flat.Set("Interval" + name, Join(line.Conditions.Select(c => c.Interval)));
                }
            }
            flat.UpdateProcessedPart1andPart2(dcs);
            flat.UpdateComputedDorisValues(dcs);
            return flat;
        }

        /// <summary>
        /// Copies the text-to-code results of every line into the Processed* fields.
        /// </summary>
        public void UpdateProcessedPart1andPart2(DeathCertificateStandard dcs)
        {
            foreach (string name in LineNames)
            {
                Line line = dcs.GetLine(name) ?? new Line();
                var conditions = line.ProcessedConditions ?? new List<Condition>();
                Set("ProcessedCauseOfDeathText" + name, line.ProcessedText);
                Set("ProcessedCauseOfDeathCode" + name, Join(conditions.Select(c => c.Code)));
                Set("ProcessedCauseOfDeathURI" + name, Join(conditions.Select(c => c.LinearizationURI)));
                Set("ProcessedCauseOfDeathEntityTitle" + name, Join(conditions.Select(c => c.Text)));
                Set("ProcessedCauseOfDeathMatchLevel" + name, Join(conditions.Select(c => c.Interval)));
                Set("ProcessedCauseOfDeathAutoCodingMessage" + name, line.ProcessedMessage);
            }
        }

        /// <summary>
        /// Copies the rule engine's results; a certificate the engine has not compiled
        /// (UCComputed null) leaves the stored results as they are.
        /// </summary>
        public void UpdateComputedDorisValues(DeathCertificateStandard dcs)
        {
            if (dcs.UCComputed == null)
            {
                return;
            }
            UnderlyingCauseOfDeathComputed = dcs.UCComputed.UC?.Code;
            UnderlyingCauseOfDeathComputedURI = dcs.UCComputed.UC?.LinearizationURI;
            ClusterUnderlyingCauseOfDeathComputed = dcs.UCComputed.ClusterUC?.Code;
            ClusterUnderlyingCauseOfDeathComputedURI = dcs.UCComputed.ClusterUC?.LinearizationURI;
            Reject = dcs.UCComputed.Reject?.ToString().ToLowerInvariant();
            Errors = Join(dcs.Errors, "\n");
            Warnings = Join(dcs.Warnings, "\n");
            Report = dcs.Report;
            ExtraFields ??= new Dictionary<string, string>();
            var reports = dcs.ReportTabular ?? new List<MarkdownReport>();
            ExtraFields["ReportTabular"] = string.Join("\n", reports.Select(r => r.Serialize()));
            ExtraFields["DRS-IssueIds"] = string.Join(",", reports.Where(r => r.CodeMessage == 1 || r.CodeMessage == 2).Select(r => r.RuleId).Distinct());
        }

        /// <summary>
        /// Copies the cod-edit results into the CE-* extra fields: the check messages by priority,
        /// one a line, the tabular report (one serialised CodEditReport a line) and the issue ids.
        /// </summary>
        public void UpdateComputedCodEditValues(DeathCertificateStandard dcs)
        {
            var reports = dcs.CodEditReports ?? new List<CodEditReport>();
            ExtraFields ??= new Dictionary<string, string>();
            ExtraFields["CE-Checks"] = string.Join("\n", reports.Select(r => r.ReportMessage.Message));
            ExtraFields["CE-ImportantChecks"] = string.Join("\n", reports.Where(r => r.Priority >= 1).Select(r => r.ReportMessage.Message));
            ExtraFields["CE-HighPriorityChecks"] = string.Join("\n", reports.Where(r => r.Priority >= 2).Select(r => r.ReportMessage.Message));
            ExtraFields["CE-TabularReport"] = string.Join("\n", reports.Select(r => r.Serialize()));
            ExtraFields["CE-IssueIds"] = string.Join(",", reports.Select(r => r.ReportMessage.Id));
        }

        /// <summary>
        /// Every field by name, with each ExtraFields entry as a field of its own.
        /// </summary>
        public Dictionary<string, object> GetAllFields()
        {
            var all = typeof(DeathCertificateFlat).GetProperties().Where(p => p.PropertyType == typeof(string))
                .ToDictionary(p => p.Name, p => p.GetValue(this));
            foreach (var extra in ExtraFields ?? new Dictionary<string, string>())
            {
                all.TryAdd(extra.Key, extra.Value);
            }
            return all;
        }

        private static string Join(IEnumerable<string> values, string separator = ",")
        {
            var list = values?.ToList() ?? new List<string>();
            return list.Count == 0 ? null : string.Join(separator, list);
        }

        private static List<string> SplitLines(string text)
        {
            return (text ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }
    }
}
