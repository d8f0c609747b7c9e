// Stand-in for Morfologik.Stemming.Dictionary (Lucene.Net.Analysis.Morfologik, not served here).
// Its own plain format, not Morfologik's automaton: the .dict stream holds one "form<separator>lemma"
// pair a line, in UTF-8; the .info stream holds "key=value" lines, of which "separator" (default a
// tab) is read. Blank lines and lines starting with '#' are skipped in both.
namespace Morfologik.Stemming
{
    public sealed class Dictionary
    {
        private readonly Dictionary<string, string> lemmas = new Dictionary<string, string>(StringComparer.Ordinal);

        public static Dictionary Read(Stream dictionary, Stream info)
        {
            string separator = "\t";
            foreach (string line in ReadLines(info))
            {
                int at = line.IndexOf('=');
                if (at > 0 && line.Substring(0, at).Trim() == "separator")
                {
                    separator = line.Substring(at + 1) == "\\t" ? "\t" : line.Substring(at + 1);
                }
            }
            var result = new Dictionary();
            foreach (string line in ReadLines(dictionary))
            {
                string[] parts = line.Split(separator);
                if (parts.Length == 2)
                {
                    result.lemmas[parts[0].Trim().ToLowerInvariant()] = parts[1].Trim();
                }
            }
            return result;
        }

        /// <summary>
        /// The lemma of a known word form, else null.
        /// </summary>
        public string Lookup(string form)
        {
            return lemmas.TryGetValue(form.ToLowerInvariant(), out string lemma) ? lemma : null;
        }

        private static IEnumerable<string> ReadLines(Stream stream)
        {
            using var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, leaveOpen: true);
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                if (line.Trim().Length > 0 && !line.StartsWith("#"))
                {
                    yield return line;
                }
            }
        }
    }
}
