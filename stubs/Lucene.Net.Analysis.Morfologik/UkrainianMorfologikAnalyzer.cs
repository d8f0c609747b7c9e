// Stand-in for Lucene.Net.Analysis.Uk.UkrainianMorfologikAnalyzer (not served here). Callers use
// only its assembly, which embeds the resources ukrainian.dict and ukrainian.info (the format is
// described in Dictionary.cs).
namespace Lucene.Net.Analysis.Uk
{
    public sealed class UkrainianMorfologikAnalyzer
    {
    }
}
