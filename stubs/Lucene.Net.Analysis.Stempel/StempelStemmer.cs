// Stand-in for Lucene.Net.Analysis.Stempel.StempelStemmer (not served here). It reads a plain text
// table of its own, not Stempel's trained one: UTF-8, one rule a line, "ending<TAB>replacement"
// (the replacement may be empty); blank lines and lines starting with '#' are skipped. A word takes
// the rule of the longest ending that it has, as long as two characters of it remain before that
// ending; a word with no such ending is left as it is.
namespace Lucene.Net.Analysis.Stempel
{
    public class StempelStemmer
    {
        private const int MinimumStemLength = 2;
        private readonly Dictionary<string, string> rules = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly int longestEnding;

        public StempelStemmer(Stream table)
        {
            using var reader = new StreamReader(table, System.Text.Encoding.UTF8, true, 1024, leaveOpen: true);
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] parts = line.Split('\t');
                string ending = parts[0].Trim();
                rules[ending] = parts.Length > 1 ? parts[1].Trim() : "";
                longestEnding = Math.Max(longestEnding, ending.Length);
            }
        }

        public string Stem(string word)
        {
            for (int length = Math.Min(longestEnding, word.Length - MinimumStemLength); length > 0; length--)
            {
                if (rules.TryGetValue(word.Substring(word.Length - length), out string replacement))
                {
                    return word.Substring(0, word.Length - length) + replacement;
                }
            }
            return word;
        }
    }
}
