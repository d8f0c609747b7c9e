// Stand-in for the ICD ontology of the rule-engine library (namespaces OCT.*, not served here): a
// small table of ICD-11 codes with English titles and linearization URIs (ontology.tsv), the
// chapters as root concepts, and postcoordinated code sets.
using OCT.Base;
using OCT.PostCoordination;
using System.Reflection;

namespace OCT.Base
{
    public interface IConcept
    {
        string TheCode();
        IConcept Chapter();
    }

    /// <summary>
    /// A language of the classification and of the text analyzers.
    /// </summary>
    public class Language
    {
        public static readonly Language EN = new Language("en");

        public string LanguageCode { get; }

        public Language(string languageCode)
        {
            LanguageCode = languageCode;
        }
    }

    public class Concept : IConcept
    {
        public string Code { get; }
        public string Title { get; }
        public string LinearizationURI { get; }
        private readonly IConcept chapter;

        public Concept(string code, string title, string linearizationURI, IConcept chapter)
        {
            Code = code;
            Title = title;
            LinearizationURI = linearizationURI;
            this.chapter = chapter ?? this;
        }

        public string TheCode() => Code;

        public IConcept Chapter() => chapter;
    }

    public class Ontology
    {
        private static readonly string ChapterCharacters = "123456789ABCDEFGHJKLMNPQRSXV";
        private readonly Dictionary<string, Concept> concepts = new Dictionary<string, Concept>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Concept> byUri = new Dictionary<string, Concept>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The chapters, coded "01" to "26" by the first character of their codes, "X" for
        /// extension codes and "V" for functioning.
        /// </summary>
        public List<IConcept> RootConcepts { get; } = new List<IConcept>();

        /// <summary>
        /// Reads the table shipped with the stand-in: "code TAB title TAB URI" lines; a code of
        /// one character, or "X" or "V", is a chapter.
        /// </summary>
        public static Ontology Load()
        {
            var ontology = new Ontology();
            using var stream = typeof(Ontology).Assembly.GetManifestResourceStream(
                typeof(Ontology).Assembly.GetManifestResourceNames().First(n => n.EndsWith("ontology.tsv")));
            using var reader = new StreamReader(stream);
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                string[] parts = line.Split('\t');
                if (parts.Length < 3 || line.StartsWith("#"))
                {
                    continue;
                }
                bool isChapter = parts[0].Length <= 2;
                var concept = new Concept(parts[0], parts[1], parts[2], isChapter ? null : ontology.ChapterOf(parts[0]));
                ontology.concepts[concept.Code] = concept;
                ontology.byUri[concept.LinearizationURI] = concept;
                if (isChapter)
                {
                    ontology.RootConcepts.Add(concept);
                }
            }
            return ontology;
        }

        private IConcept ChapterOf(string code)
        {
            int index = ChapterCharacters.IndexOf(char.ToUpperInvariant(code[0]));
            string chapterCode = index < 0 ? null : index >= 26 ? code.Substring(0, 1).ToUpperInvariant() : (index + 1).ToString("00");
            return chapterCode != null && concepts.TryGetValue(chapterCode, out Concept chapter) ? chapter : null;
        }

        public Concept GetConcept(string code) => code != null && concepts.TryGetValue(code.Trim(), out Concept concept) ? concept : null;

        public Concept GetConceptFromUri(string uri) => uri != null && byUri.TryGetValue(uri.Trim(), out Concept concept) ? concept : null;

        public IEnumerable<Concept> Entities => concepts.Values.Where(c => c.Chapter() != c);
    }
}

namespace OCT.PostCoordination
{
    /// <summary>
    /// A stem code with its extensions, written "stem&amp;extension" or "stem/other".
    /// </summary>
    public class PostcoordinationCodeSet
    {
        public IConcept Stem { get; set; }
        public List<IConcept> Others { get; set; } = new List<IConcept>();

        /// <summary>
        /// Error is set when the stem is not in the ontology; unknown extensions are left out.
        /// </summary>
        public static PostcoordinationCodeSetResult CreateFromCode(Ontology ontology, string code)
        {
            string[] parts = (code ?? "").Split('&', '/');
            Concept stem = ontology.GetConcept(parts[0]);
            if (stem == null)
            {
                return new PostcoordinationCodeSetResult { Error = true };
            }
            var set = new PostcoordinationCodeSet { Stem = stem };
            set.Others.AddRange(parts.Skip(1).Select(ontology.GetConcept).Where(c => c != null));
            return new PostcoordinationCodeSetResult { PCCS = set };
        }
    }

    public class PostcoordinationCodeSetResult
    {
        public bool Error { get; set; }
        public PostcoordinationCodeSet PCCS { get; set; }
    }
}

namespace DorisRuleEngine
{
    public class Classification
    {
        public Ontology Ontology { get; set; }
    }

    /// <summary>
    /// What the engines share: the classification they code with.
    /// </summary>
    public class EngineSupport
    {
        public Classification Classification { get; set; }
    }
}
