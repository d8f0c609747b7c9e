// Stand-in for Snowball.EstonianStemmer, which no package here serves. Not Snowball's algorithm:
// a plain suffix stripper for the Estonian case and plural endings, compiled into
// ICDTextAnalyzers beside its Snowball.Among, whose rows hold the endings.
namespace Snowball
{
    public class EstonianStemmer
    {
        /// <summary>
        /// Case endings, plural forms first (longest first, so "dega" wins over "ga"). Result is
        /// the number of characters that must remain before the ending.
        /// </summary>
        private static readonly Among[] Endings = new[]
        {
            new Among("desse", -1, 3), new Among("tesse", -1, 3),
            new Among("dele", -1, 3), new Among("tele", -1, 3), new Among("dest", -1, 3), new Among("test", -1, 3),
            new Among("deks", -1, 3), new Among("teks", -1, 3), new Among("dega", -1, 3), new Among("tega", -1, 3),
            new Among("deni", -1, 3), new Among("teni", -1, 3), new Among("dena", -1, 3), new Among("tena", -1, 3),
            new Among("deta", -1, 3), new Among("teta", -1, 3),
            new Among("del", -1, 3), new Among("tel", -1, 3), new Among("des", -1, 3), new Among("tes", -1, 3),
            new Among("sse", -1, 3), new Among("sid", -1, 3),
            new Among("le", -1, 3), new Among("lt", -1, 3), new Among("ga", -1, 3), new Among("ta", -1, 3),
            new Among("ni", -1, 3), new Among("na", -1, 3), new Among("ks", -1, 3), new Among("st", -1, 3),
            new Among("de", -1, 3), new Among("te", -1, 3), new Among("id", -1, 3),
            new Among("l", -1, 4), new Among("s", -1, 4), new Among("d", -1, 4),
        };

        /// <summary>
        /// Strips the first ending of the table that the word has and that leaves enough of it.
        /// </summary>
        public string Stem(string word)
        {
            foreach (Among ending in Endings)
            {
                if (word.EndsWith(ending.SearchString, StringComparison.Ordinal) && word.Length - ending.SearchString.Length >= ending.Result)
                {
                    return word.Substring(0, word.Length - ending.SearchString.Length);
                }
            }
            return word;
        }
    }
}
