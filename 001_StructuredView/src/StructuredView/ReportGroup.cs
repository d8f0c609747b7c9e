/*
 * Pairs a markdown report with an optional group id; both come in through the constructor.
 */
using DorisRuleEngine.DeathCertificate.Doris.Output;

namespace StructuredView;

public class ReportGroup
{

    public int? GroupId { get; set; }
    public MarkdownReport Report { get; set; }

    public ReportGroup(int? groupId, MarkdownReport report)
    {
        GroupId = groupId;
        Report = report;
    }
}
