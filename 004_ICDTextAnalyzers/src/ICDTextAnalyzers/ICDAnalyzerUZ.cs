/*
 * Builds the Lucene analysis chain for Uzbek text the same way the Ukrainian analyzer does. A
 * tokenizer is chosen by SettingTokenizer, then the enabled filters are stacked in a fixed order:
 * lower-casing, stop words, hyphen synonyms, word splitting, the other synonym maps, stemming and
 * accent folding. Word lists come from the AnalyzerResourcesRepository. The stemmer is a Hunspell
 * filter that uses a static dictionary. GetAnalyzer returns one of three named presets.
 */
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Hunspell;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;

namespace ICDTextAnalyzers;
/// <summary>
/// ICD Analyzer for Uzbek analysis.
/// </summary>
public class ICDAnalyzerUZ : ICDAnalyzer
{
    /// <summary>
    /// Like the other flags, this must be set before the analyzer's first use, because Lucene may
    /// reuse the built components.
    /// </summary>
    public TokenizerEnum SettingTokenizer { get; set; }
    public bool UseLowerCaseFilter { get; set; }
    public bool UseStopWordsFilter { get; set; }
    public bool UseSynonymsWithHyphenFilter { get; set; }
    public bool UseWordDelimeterFilter { get; set; }
    public bool UseSynonymsWithoutHyphenFilter { get; set; }
    public bool UseUzbekStemmerFilter { get; set; }
    public bool UseASCIIFoldingFilter { get; set; }
    public bool UseSynonymBroader { get; set; }
    public bool UseSynonymExpand { get; set; }
    private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
    private readonly Regex _tokenizerPattern;
    /// <summary>
    /// Shared by all instances and used with the null-forgiving operator, so it must be loaded
    /// before any analyzer with UseUzbekStemmerFilter creates components.
    /// </summary>
    public static Lucene.Net.Analysis.Hunspell.Dictionary? _hunspellDictionary;

    public ICDAnalyzerUZ(AnalyzerResourcesRepository analyzerResourcesRepo)
    {
        _analyzerResourcesRepo = analyzerResourcesRepo;
        // The separator class contains no ASCII hyphen, so hyphenated words reach the hyphen
        // synonym map whole.
        _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&'{}#\\\\*\\$~'±„´!…¨\\|]");
    }
    /// <summary>
    /// Each enabled filter wraps "result ?? source", which is the latest stage or the bare
    /// tokenizer. Moving a block changes what the later filters see; for example, the no-hyphen
    /// synonyms only work on parts after WordDelimiterFilter has split "abc-def" into "abc" and
    /// "def".
    /// </summary>
    protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
    {
        Tokenizer source;
        // Null until the first enabled filter; with every flag off, the tokenizer alone is
        // returned.
        TokenStream result = null!;

        if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
        {
            // Group -1 splits on the regex matches instead of returning them.
            source = new PatternTokenizer(reader, _tokenizerPattern, -1);
        }
        else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
        {
            source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);

        }
        else
        {
            // TokenizerEnum.PatternTokenizer ends here; the message is the inherited
            // NotSupportedTokenizer value.
            throw new Exception(NotSupportedTokenizer);
        }

        //Lower case all tokens
        if (UseLowerCaseFilter)
            result = new LowerCaseFilter(LuceneVersion.LUCENE_48, result ?? source);

        //Stop words filter
        if (UseStopWordsFilter)
            result = new StopFilter(LuceneVersion.LUCENE_48,
                                      result ?? source, _analyzerResourcesRepo.StopWords);

        //Synonyms filter with hyphened words
        if (UseSynonymsWithHyphenFilter)
            result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);

        //WordDelimiter filter
        if (UseWordDelimeterFilter)
            result = new WordDelimiterFilter(LuceneVersion.LUCENE_48,
                result ?? source,
                WordDelimiterFlags.GENERATE_WORD_PARTS |
                WordDelimiterFlags.GENERATE_NUMBER_PARTS |
                WordDelimiterFlags.SPLIT_ON_NUMERICS
                , null);

        //Synonyms filter without hyphened words
        if (UseSynonymsWithoutHyphenFilter)
            result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);

        //Synonyms filter with synonyms broader from UMLS
        if (UseSynonymBroader)
            result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsBroader, true);

        //Synonyms filter with synonyms expand from UMLS
        if (UseSynonymExpand)
            result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsExpand, true);

        //Uzbek stemmer for hunspell
        if (UseUzbekStemmerFilter)
        {
            //Don't apply stemming to these tokens
            if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                result = new SetKeywordMarkerFilter(result ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);

            // Runs after the keyword marker so that marked tokens are skipped.
            result = new HunspellStemFilter(result ?? source, _hunspellDictionary!);
        }

        // Composes characters to NFC before ASCIIFoldingFilter, so precomposed accented letters
        // are in the form that the folding maps.
        if (UseASCIIFoldingFilter)
        {
            //First we normalize to lucene compatible
            result = new UnicodeNormalizeFilter(result ?? source);

            //Then we remove accents
            result = new ASCIIFoldingFilter(result ?? source);
        }

        // The tokenizer is the component that takes the reader; the last enabled filter, or else
        // the tokenizer, is what consumers read.
        return new TokenStreamComponents(source, result ?? source);
    }

    /// <summary>
    /// Exact, case-sensitive name lookup; unknown names throw ArgumentException.
    /// </summary>
    public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
    {
        if (name == "icdanalyzer")
            return new ICDAnalyzerUZ(aRep)
            {
                SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                UseLowerCaseFilter = true,
                UseStopWordsFilter = true,
                UseSynonymsWithHyphenFilter = true,
                UseWordDelimeterFilter = true,
                UseSynonymsWithoutHyphenFilter = true,
                UseUzbekStemmerFilter = true,
                UseASCIIFoldingFilter = true
            };
        // Unlike the Ukrainian preset with the same name, this one leaves accent folding off.
        if (name == "icdanalyzerWOSynonyms")
            return new ICDAnalyzerUZ(aRep)
            {
                SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                UseLowerCaseFilter = true,
                UseStopWordsFilter = true
            };
        // The settings of "icdanalyzer" plus the broader synonyms; the expand synonyms are not
        // enabled.
        if (name == "icdanalyzer-find-broader-alternatives")
            return new ICDAnalyzerUZ(aRep)
            {
                SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                UseLowerCaseFilter = true,
                UseStopWordsFilter = true,
                UseSynonymsWithHyphenFilter = true,
                UseWordDelimeterFilter = true,
                UseSynonymsWithoutHyphenFilter = true,
                UseSynonymBroader = true,
                UseUzbekStemmerFilter = true,
                UseASCIIFoldingFilter = true
            };
        throw new ArgumentException("Could not find the analyzer:" + name);
    }
}
