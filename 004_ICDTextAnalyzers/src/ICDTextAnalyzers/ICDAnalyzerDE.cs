using System;
using System.IO;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.De;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;
using StopFilter = Lucene.Net.Analysis.Core.StopFilter;
using LowerCaseFilter = Lucene.Net.Analysis.Core.LowerCaseFilter;

namespace ICDTextAnalyzers
{
    /// <summary>
    /// German pipeline; like the other languages, plus a third tokenizer choice and German
    /// normalization ahead of stemming.
    /// </summary>
    public class ICDAnalyzerDE : ICDAnalyzer
    {
        /// <summary>
        /// Supplies the stop word set, the synonym maps and the stemmer exclusion set for every
        /// enabled filter.
        /// </summary>
        private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;
        /// <summary>
        /// Splits on spaces and punctuation, but not on hyphens, so hyphenated compounds reach the
        /// word delimiter filter whole.
        /// </summary>
        private readonly Regex _noHyphenTokenizerRegex; //Tokenizes without breaking apart terms with hyphens
        /// <summary>
        /// Splits at every word boundary, so punctuation runs between words may also come out as
        /// tokens.
        /// </summary>
        private readonly Regex _tokenizerRegex;

        //These settings are changed by the static method GetAnalyzer so that the desired analyzers can be provided
        public TokenizerEnum SettingTokenizer { get; set; }
        /// <summary>
        /// Each flag adds one filter; the order of filters is always the fixed order of
        /// CreateComponents.
        /// </summary>
        public bool UseLowerCaseFilter { get; set; }
        public bool UseStopWordsFilter { get; set; }
        public bool UseSynonymsWithHyphenFilter { get; set; }
        public bool UseWordDelimeterFilter { get; set; }
        public bool UseSynonymsWithoutHyphenFilter { get; set; }
        public bool UseGermanStemmerFilter { get; set; }
        public bool UseASCIIFoldingFilter { get; set; }
        public bool UseSynonymBroader { get; set; }
        public bool UseSynonymExpand { get; set; }

        /// <summary>
        /// Both patterns are built once per analyzer and shared by every pipeline it creates.
        /// </summary>
        public ICDAnalyzerDE(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;

            _noHyphenTokenizerRegex = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&'{}#\\\\*\\$~'±„´!…¨\\|]");
            _tokenizerRegex = new Regex("\\b");
        }

        /// <summary>
        /// Lucene Analyzer method
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            // The source tokenizer is also passed to TokenStreamComponents, so Lucene can reset it
            // with a new reader.
            Tokenizer source;
            //Tokenizers create a TokenStream consisting only of the tokens in there input - (source)
            TokenStream result = null;
            // The German analyzer alone also accepts PatternTokenizer, used by its "icdanalyzer"
            // preset.
            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
                source = new PatternTokenizer(reader, _noHyphenTokenizerRegex, -1);
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
                source = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            else if (SettingTokenizer == TokenizerEnum.PatternTokenizer)
                source = new PatternTokenizer(reader, _tokenizerRegex, -1);
            else
                throw new Exception(NotSupportedTokenizer);

            //Filters then modify or add to the TokenStream before returning

            //LowerCaseFilter: Normalizes token text to lower case.
            if (UseLowerCaseFilter)
                result = new LowerCaseFilter(LuceneVersion.LUCENE_48, result ?? source);
            //StopFilter These are words that are very common in text but dont add any functional meaning and are therefore removed from the stream
            if (UseStopWordsFilter)
                result = new StopFilter(LuceneVersion.LUCENE_48, result ?? source, _analyzerResourcesRepo.StopWords);
            //Apply synonym replacement with the hyphen list
            if (UseSynonymsWithHyphenFilter)
                result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsHyphen, true);
            //The Word delimeter filter works on the source terms looking for things like hyphens and numerics
            if (UseWordDelimeterFilter)
                result = new WordDelimiterFilter(LuceneVersion.LUCENE_48, result ?? source,
                    WordDelimiterFlags.GENERATE_WORD_PARTS | WordDelimiterFlags.GENERATE_NUMBER_PARTS |
                    WordDelimiterFlags.SPLIT_ON_NUMERICS, null);
            //With the synonyms output from the previous word delimiter filter we now add synonyms without the hyphen
            if (UseSynonymsWithoutHyphenFilter)
                result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);
            //Apply the broader synonyms
            if (UseSynonymBroader)
                result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsBroader, true);
            //Apply the expand synonyms, which are only for cz synonyms. The other languages have in list only broader synonyms.
            if (UseSynonymExpand)
                result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsExpand, true);
            //Finally the tokens are stemmed so that the different forms of the words are normalized
            if (UseGermanStemmerFilter)
            {
                //Word that should not be stemmed
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    // Listed words are marked as keywords before normalization and stemming, so
                    // the light stemmer skips them.
                    result = new SetKeywordMarkerFilter(result ?? source, _analyzerResourcesRepo.IgnoredFromStemmer);
                }
                // Normalization runs before stemming so that umlaut and ß spellings reach the
                // stemmer in one form.
                result = new GermanNormalizationFilter(result ?? source);
                result = new GermanLightStemFilter(result ?? source);
            }

            // Runs after stemming, so the stemmer still sees the accented forms.
            if (UseASCIIFoldingFilter)
            {
                result = new UnicodeNormalizeFilter(result ?? source);
                result = new ASCIIFoldingFilter(result ?? source);
            }

            return new TokenStreamComponents(source, result ?? source);
        }

        /// <summary>
        /// Provides selectable analyzers with default settings.
        /// </summary>
        /// <param name="name">name of the analyzer</param>
        /// <param name="aRep">Analyzer Resource Repository</param>
        /// <returns>ICD analyzer</returns>
        public static ICDAnalyzer GetAnalyzer(String name, AnalyzerResourcesRepository aRep)
        {
            // This indexing preset uses the word-boundary tokenizer, while the German lookup
            // presets use other tokenizers.
            if (name == "icdanalyzer") //This analyzer is used for indexing
            {
                return new ICDAnalyzerDE(aRep)
                {
                    SettingTokenizer = TokenizerEnum.PatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseGermanStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // Unlike the Czech preset, this one also folds accents.
            if (name == "icdanalyzerWOSynonyms") //This analyzer is used when we need to have dirty output from input. For //ICDAnalyzerHelper.Analyze()
            {
                return new ICDAnalyzerDE(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // Uses the hyphen-keeping pattern tokenizer rather than the indexing preset's
            // word-boundary tokenizer, so tokens can differ between the two.
            if (name == "icdanalyzer-find-broader-alternatives") //This analyzer is used to find broader synonyms
            {
                return new ICDAnalyzerDE(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseGermanStemmerFilter = true,
                    UseASCIIFoldingFilter = true
                };
            }

            // Reached for any name not matched above, including null.
            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
