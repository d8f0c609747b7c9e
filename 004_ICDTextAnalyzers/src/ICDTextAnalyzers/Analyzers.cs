/*
 * Defines the abstract base for the ICD analyzers, whose helpers run a phrase through a Lucene
 * token chain and collect the terms, and the Arabic analyzer built on it. ICDAnalyzerAR assembles
 * its chain in CreateComponents from boolean switches, taking stop words, synonym maps and stemmer
 * exceptions from an AnalyzerResourcesRepository. Its static GetAnalyzer maps a preset name to a
 * set of switches, and callers create an analyzer, tokenize, then dispose it.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;
using Morfologik.Stemming;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ICDTextAnalyzers
{
    /// <summary>
    /// Each helper opens a token stream on field 'value' and calls Reset before the first
    /// IncrementToken, as Lucene requires. It then reads each term's text, drops terms equal to
    /// '-', and disposes the stream after the loop.
    /// </summary>
    public abstract class ICDAnalyzer : Analyzer
    {
        protected const string NotSupportedTokenizer = "Not supported Tokenizer";

        /// <summary>
        /// Keeps distinct terms only, so duplicates and order are lost.
        /// </summary>
        public HashSet<string> Tokenize(string phrase)
        {
            var result = new HashSet<string>();

            TokenStream tokenStream = GetTokenStream("value", phrase);
            tokenStream.Reset();
            while (tokenStream.IncrementToken())
            {
                var word = tokenStream.GetAttribute<ITermToBytesRefAttribute>().ToString();
                if (word != "-")
                {
                    result.Add(word);
                }
            }
            tokenStream.Dispose();
            return result;
        }

        /// <summary>
        /// Keeps every term in stream order, duplicates included.
        /// </summary>
        public List<string> TokenizeAsList(string phrase)
        {
            var result = new List<string>();

            TokenStream tokenStream = GetTokenStream("value", phrase);
            tokenStream.Reset();
            while (tokenStream.IncrementToken())
            {
                var word = tokenStream.GetAttribute<ITermToBytesRefAttribute>().ToString();
                if (word != "-")
                {
                    result.Add(word);
                }
            }
            tokenStream.Dispose();
            return result;
        }

        /// <summary>
        /// Each term is followed by delim, so terms heart and attack with ';' give 'heart;attack;',
        /// and no terms give an empty string.
        /// </summary>
        public string TokenizeToDelimetedString(string phrase, string delim)
        {
            var result = new StringBuilder();
            TokenStream tokenStream = GetTokenStream("value", phrase);
            tokenStream.Reset();
            while (tokenStream.IncrementToken())
            {
                var word = tokenStream.GetAttribute<ITermToBytesRefAttribute>().ToString();
                if (word != "-")
                {
                    result.Append(word);
                    result.Append(delim);
                }
            }
            tokenStream.Dispose();
            return result.ToString();
        }

        /// <summary>
        /// Adds each term with its start offset and its length, so a term spanning offsets 6 to 12
        /// is added as (6, 6, term).
        /// </summary>
        public TokensWithinText TokenizeWithTokenLocations(string phrase)
        {
            var result = new TokensWithinText(phrase);
            TokenStream tokenStream = GetTokenStream("value", phrase);
            tokenStream.Reset();
            while (tokenStream.IncrementToken())
            {
                var word = tokenStream.GetAttribute<ITermToBytesRefAttribute>().ToString();

                var offset = tokenStream.GetAttribute<IOffsetAttribute>();

                if (word != "-")
                {
                    result.AddTextWithinText(offset.StartOffset, offset.EndOffset - offset.StartOffset, word);
                }
            }
            tokenStream.Dispose();
            return result;
        }

        /// <summary>
        /// Maps accented and other non-ASCII characters to ASCII with Lucene's folding table. For
        /// 'café', 4 of the 16 buffer slots are filled with 'cafe', and the string is cut to
        /// outputCount.
        /// </summary>
        public static string FoldToASCII(string input)
        {
            var chars = input.ToCharArray();
            var output = new char[input.Length * 4]; // non-ASCII chars may be folded as multiple chars
            var outputCount = ASCIIFoldingFilter.FoldToASCII(chars, 0, output, 0, input.Length);
            return new string(output).Substring(0, outputCount);
        }
    }

    /// <summary>
    /// Arabic analyzer whose switches are set by the GetAnalyzer presets and read in
    /// CreateComponents.
    /// </summary>
    public class ICDAnalyzerAR : ICDAnalyzer
    {
        AnalyzerResourcesRepository _analyzerResourcesRepo;
        private readonly Regex _tokenizerPattern;

        public TokenizerEnum SettingTokenizer { get; set; }
        public bool UseLowerCaseFilter { get; set; }
        public bool UseStopWordsFilter { get; set; }
        public bool UseSynonymsWithHyphenFilter { get; set; }
        public bool UseWordDelimeterFilter { get; set; }
        public bool UseSynonymsWithoutHyphenFilter { get; set; }
        public bool UseArabicStemmerFilter { get; set; }
        public bool UseSynonymBroader { get; set; }
        public bool UseSynonymExpand { get; set; }
        public bool UseArabicNormalization { get; set; }

        public ICDAnalyzerAR(AnalyzerResourcesRepository analyzerResourcesRepo)
        {
            _analyzerResourcesRepo = analyzerResourcesRepo;
            // Splits on spaces and the listed punctuation. The ASCII hyphen is not in the class,
            // so 'covid-19' stays one token until WordDelimiterFilter splits it.
            _tokenizerPattern = new Regex("[ ,.;()—/+\\[\\]':>“”%\"<’`?‘=&'{}#\\\\*\\$~'±„´!…¨\\|]");
        }

        /// <summary>
        /// Filters are appended in a fixed order, each wrapping the previous one, with lastToken ??
        /// tokenizer linking the first filter to the tokenizer. Stop words are matched after
        /// lowercasing but before Arabic normalization. Hyphen synonyms run before
        /// WordDelimiterFilter splits on hyphens, and no-hyphen synonyms run after it.
        /// </summary>
        protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
        {
            Tokenizer tokenizer;
            TokenStream lastToken = null;

            if (SettingTokenizer == TokenizerEnum.NoHyphenPatternTokenizer)
            {
                // Group -1 makes PatternTokenizer split on matches instead of extracting them.
                tokenizer = new PatternTokenizer(reader, _tokenizerPattern, -1);
            }
            else if (SettingTokenizer == TokenizerEnum.StandardTokenizer)
            {
                tokenizer = new StandardTokenizer(LuceneVersion.LUCENE_48, reader);
            }
            else
            {
                throw new Exception(NotSupportedTokenizer);
            }

            if (UseLowerCaseFilter)
            {
                lastToken = new LowerCaseFilter(LuceneVersion.LUCENE_48, lastToken ?? tokenizer);
            }

            if (UseStopWordsFilter)
            {
                lastToken = new StopFilter(LuceneVersion.LUCENE_48, lastToken ?? tokenizer, _analyzerResourcesRepo.StopWords);
            }

            if (UseArabicNormalization)
            {
                lastToken = new Lucene.Net.Analysis.Ar.ArabicNormalizationFilter(lastToken ?? tokenizer);
            }

            if (UseSynonymsWithHyphenFilter)
            {
                // The true argument makes synonym matching ignore case.
                lastToken = new SynonymFilter(lastToken ?? tokenizer, _analyzerResourcesRepo.SynonymsHyphen, true);
            }

            if (UseWordDelimeterFilter)
            {
                // Splits tokens into word and number parts at hyphens and letter-digit boundaries
                // without keeping the original, so 'covid-19' becomes 'covid' and '19'; null means
                // no protected words.
                lastToken = new WordDelimiterFilter(LuceneVersion.LUCENE_48, lastToken ?? tokenizer,

                    WordDelimiterFlags.GENERATE_WORD_PARTS
                    | WordDelimiterFlags.GENERATE_NUMBER_PARTS
                    | WordDelimiterFlags.SPLIT_ON_NUMERICS
                    , null);
            }

            if (UseSynonymsWithoutHyphenFilter)
            {
                lastToken = new SynonymFilter(lastToken ?? tokenizer, _analyzerResourcesRepo.SynonymsNoHyphen, true);
            }

            if (UseSynonymBroader)
            {
                lastToken = new SynonymFilter(lastToken ?? tokenizer, _analyzerResourcesRepo.SynonymsBroader, true);
            }

            if (UseSynonymExpand)
            {
                lastToken = new SynonymFilter(lastToken ?? tokenizer, _analyzerResourcesRepo.SynonymsExpand, true);
            }

            if (UseArabicStemmerFilter)
            {
                // Terms in the stemmer-ignore set are marked as keywords, so ArabicStemFilter
                // leaves them unchanged; when no such set was loaded, the marker is skipped.
                if (_analyzerResourcesRepo.IgnoredFromStemmer != null)
                {
                    lastToken = new SetKeywordMarkerFilter(lastToken ?? tokenizer, _analyzerResourcesRepo.IgnoredFromStemmer);
                }

                lastToken = new Lucene.Net.Analysis.Ar.ArabicStemFilter(lastToken ?? tokenizer);
            }

            // With no filter enabled, lastToken is null and the tokenizer is the whole chain.
            return new TokenStreamComponents(tokenizer, lastToken ?? tokenizer);
        }

        /// <summary>
        /// Returns a new analyzer for the named preset on each call, and an unknown name throws
        /// ArgumentException. 'icdanalyzer' runs the full chain except the broader and expand
        /// synonyms. 'icdanalyzerWOSynonyms' only tokenizes, lowercases, removes stop words and
        /// normalizes, with no stemming.
        /// </summary>
        public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
        {

            if (name == "icdanalyzer")
            {

                return new ICDAnalyzerAR(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymsWithHyphenFilter = true,
                    UseWordDelimeterFilter = true,
                    UseArabicNormalization = true,
                    UseArabicStemmerFilter = true,
                };
            }
            else if (name == "icdanalyzerWOSynonyms")
            {

                return new ICDAnalyzerAR(aRep)
                {
                    SettingTokenizer = TokenizerEnum.NoHyphenPatternTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseArabicNormalization = true
                };
            }
            else if (name == "icdanalyzer-find-broader-alternatives")
            {

                // This preset omits hyphen synonyms and word delimiting, and adds the broader
                // synonyms.
                return new ICDAnalyzerAR(aRep)
                {
                    SettingTokenizer = TokenizerEnum.StandardTokenizer,
                    UseLowerCaseFilter = true,
                    UseStopWordsFilter = true,
                    UseArabicNormalization = true,
                    UseSynonymsWithoutHyphenFilter = true,
                    UseSynonymBroader = true,
                    UseArabicStemmerFilter = true,
                };
            }


            throw new ArgumentException("Could not find the analyzer:" + name);
        }
    }
}
