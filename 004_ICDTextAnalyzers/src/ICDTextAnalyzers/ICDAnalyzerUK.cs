/*
 * Builds the Lucene analysis chain for Ukrainian text: one tokenizer followed by whichever filters
 * the boolean properties switch on. CreateComponents checks each flag in a fixed order and wraps
 * the current stream with the next enabled filter. Stop words, synonym maps and the words to keep
 * out of stemming come from the AnalyzerResourcesRepository. The Morfologik dictionary comes from
 * a static field. GetAnalyzer maps a preset name to one configured instance.
 */
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Morfologik;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;
using Morfologik.Stemming;
using System;
using System.IO;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;

namespace ICDTextAnalyzers;
/// <summary>
/// CreateComponents in both analyzers handles only NoHyphenPatternTokenizer and StandardTokenizer;
/// selecting PatternTokenizer reaches the throw there.
/// </summary>
public enum TokenizerEnum
{
    StandardTokenizer,
    NoHyphenPatternTokenizer,
    PatternTokenizer
}
/// <summary>
/// ICD Analyzer for Ukrainian analysis.
/// </summary>
public class ICDAnalyzerUK : ICDAnalyzer
{
    /// <summary>
    /// CreateComponents reads these flags, and Lucene may reuse the components it built, so set
    /// them before the analyzer is first used.
    /// </summary>
    public TokenizerEnum SettingTokenizer { get; set; }
    public bool UseLowerCaseFilter { get; set; }
    public bool UseStopWordsFilter { get; set; }
    public bool UseSynonymsWithHyphenFilter { get; set; }
    public bool UseWordDelimeterFilter { get; set; }
    public bool UseSynonymsWithoutHyphenFilter { get; set; }
    public bool UseUkranianStemmerFilter { get; set; }
    public bool UseASCIIFoldingFilter { get; set; }
    public bool UseSynonymBroader { get; set; }
    public bool UseSynonymExpand { get; set; }
    private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
    private readonly Regex _tokenizerPattern;
    /// <summary>
    /// Static, so every instance shares it; it must be assigned before an analyzer with
    /// UseUkranianStemmerFilter builds its components, since the null-forgiving use below passes it
    /// on unchecked.
    /// </summary>
    public static Dictionary? _morfologikDictionary;

    public ICDAnalyzerUK(AnalyzerResourcesRepository analyzerResourcesRepo)
    {
        _analyzerResourcesRepo = analyzerResourcesRepo;
        // Each character in this class is a separator; the ASCII hyphen is not among them (the em
        // dash is), so "abc-def" stays one token for the hyphen synonym map.
        _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&'{}#\\\\*\\$~'±„´!…¨\\|]");
    }
    /// <summary>
    /// Stage order matters. Lower-casing comes first so stop words and synonym entries match.
    /// Hyphen synonyms run before WordDelimiterFilter, which with these flags splits "abc-def" into
    /// "abc" and "def" and emits no joined or original form. The no-hyphen, broader and expand maps
    /// then see the split parts. Stemming follows the synonyms, and accent folding is last.
    /// </summary>
    protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
    {
        Tokenizer source;
        // Stays null until a filter is enabled; every step chains onto "result ?? source", so with
        // no filters enabled the tokenizer is the whole chain.
        TokenStream result = null!;

        if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
        {
            // Group -1 makes the regex matches the separators; the tokens are the text between
            // matches.
            source = new PatternTokenizer(reader, _tokenizerPattern, -1);
        }
        else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
        {
            source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);

        }
        else
        {
            // The message is the inherited NotSupportedTokenizer value.
            throw new Exception(NotSupportedTokenizer);
        }

        //Lower case all tokens
        if (UseLowerCaseFilter)
            result = new LowerCaseFilter(LuceneVersion.LUCENE_48, result ?? source);

        // Remove stop words filter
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

        //Ukranian stemmer for morfologik
        if (UseUkranianStemmerFilter)
        {
            // Tokens in this set are marked as keywords so the stemmer leaves them as they are;
            // when the set is null this step is skipped.
            if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                result = new SetKeywordMarkerFilter(result ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);

            // Stems with the shared static dictionary.
            result = new MorfologikFilter(result ?? source, _morfologikDictionary!);
        }

        //Removing all accents
        if (UseASCIIFoldingFilter)
        {
            //First we normalize to lucene compatible
            result = new UnicodeNormalizeFilter(result ?? source);

            //Then we remove accents
            result = new ASCIIFoldingFilter(result ?? source);
        }

        // The tokenizer is passed as the source because it is the stage that receives the reader.
        // When no filter is enabled, the tokenizer is also the output stream.
        return new TokenStreamComponents(source, result ?? source);
    }

    /// <summary>
    /// Names must match exactly, including case; any other name throws. None of these presets
    /// enables UseSynonymExpand.
    /// </summary>
    public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
    {
        if (name == "icdanalyzer")
            return new ICDAnalyzerUK(aRep)
            {
                SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                UseLowerCaseFilter = true,
                UseStopWordsFilter = true,
                UseSynonymsWithHyphenFilter = true,
                UseWordDelimeterFilter = true,
                UseSynonymsWithoutHyphenFilter = true,
                UseUkranianStemmerFilter = true,
                UseASCIIFoldingFilter = true
            };
        // Unlike "icdanalyzer", this preset has no synonym maps, no word splitting and no
        // stemming, but it keeps accent folding.
        if (name == "icdanalyzerWOSynonyms")
            return new ICDAnalyzerUK(aRep)
            {
                SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                UseLowerCaseFilter = true,
                UseStopWordsFilter = true,
                UseASCIIFoldingFilter = true
            };
        // The settings of "icdanalyzer" plus UseSynonymBroader; UseSynonymExpand stays false.
        if (name == "icdanalyzer-find-broader-alternatives")
            return new ICDAnalyzerUK(aRep)
            {
                SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                UseLowerCaseFilter = true,
                UseStopWordsFilter = true,
                UseSynonymsWithHyphenFilter = true,
                UseWordDelimeterFilter = true,
                UseSynonymsWithoutHyphenFilter = true,
                UseSynonymBroader = true,
                UseUkranianStemmerFilter = true,
                UseASCIIFoldingFilter = true
            };
        throw new ArgumentException("Could not find the analyzer:" + name);
    }
}
