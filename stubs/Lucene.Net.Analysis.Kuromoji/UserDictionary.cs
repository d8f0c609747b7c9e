// Stand-in for Kuromoji's UserDictionary (Lucene.Net.Analysis.Kuromoji, not served here). The
// callers only pass null for it, so it has no members.
namespace Lucene.Net.Analysis.Ja.Dict
{
    public sealed class UserDictionary
    {
    }
}
