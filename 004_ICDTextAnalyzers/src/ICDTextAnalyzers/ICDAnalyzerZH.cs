/*
 * Builds the Lucene analysis chain for Chinese text. Jieba segmentation replaces the pattern and
 * standard tokenizers used by the other analyzers. After segmentation it can apply lower-casing,
 * stop-word removal and one synonym map, the no-hyphen list from the AnalyzerResourcesRepository.
 * GetAnalyzer turns a preset name into a configured instance.
 */
using JiebaNet.Integration.LuceneNet;
using JiebaNet.Segmenter;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Util;
using System;
using System.IO;
using Lucene.Net.Analysis;

namespace ICDTextAnalyzers;
/// <summary>
/// ICD Analyzer for Chinese analysis.
/// </summary>
public class ICDAnalyzerZH : ICDAnalyzer
{
    public bool UseLowerCaseFilter { get; set; }
    public bool UseStopWordsFilter { get; set; }
    public bool UseSynonymsFilter { get; set; }
    /// <summary>
    /// Passed as the mode argument to JiebaTokenizer; the WOSynonyms preset explains why it is
    /// switched off there.
    /// </summary>
    public bool UseSearchTokenizer { get; set; }
    private readonly AnalyzerResourcesRepository _analyzerResourcesRepo;

    public ICDAnalyzerZH(AnalyzerResourcesRepository analyzerResourcesRepo) =>
        _analyzerResourcesRepo = analyzerResourcesRepo;

    protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
    {

        // A new segmenter is created each time components are built, and nothing is shared across
        // calls.
        var jiebaSeg = new JiebaSegmenter();

        var source = new JiebaTokenizer(reader, jiebaSeg, UseSearchTokenizer);

        // Stays null until a filter is enabled; with every filter off the tokenizer is the whole
        // chain.
        TokenStream result = null!;

        //Lower case all tokens
        if (UseLowerCaseFilter)
            result = new LowerCaseFilter(LuceneVersion.LUCENE_48, result ?? source);

        // Runs after lower-casing, so the stop list must be lower-case to match Latin-script
        // tokens.
        if (UseStopWordsFilter)
            result = new StopFilter(LuceneVersion.LUCENE_48,
                                      result ?? source, _analyzerResourcesRepo.StopWords);
        //Synonyms
        if (UseSynonymsFilter)
            result = new SynonymFilter(result ?? source, _analyzerResourcesRepo.SynonymsNoHyphen, true);

        // With every flag off, the Jieba tokenizer is the whole chain.
        return new TokenStreamComponents(source, result ?? source);

    }

    /// <summary>
    /// Exact, case-sensitive match; any other name throws ArgumentException.
    /// </summary>
    public static ICDAnalyzer GetAnalyzer(string name, AnalyzerResourcesRepository aRep)
    {
        if (name == "icdanalyzer")
            return new ICDAnalyzerZH(aRep)
            {
                UseLowerCaseFilter = true,
                UseStopWordsFilter = true,
                UseSynonymsFilter = true,
                UseSearchTokenizer = true
            };
        if (name == "icdanalyzerWOSynonyms")
            return new ICDAnalyzerZH(aRep)
            {
                UseLowerCaseFilter = true,
                UseStopWordsFilter = true,
                UseSearchTokenizer = false //SearchTokenizer breaks words just in half each time, useful when we have synonyms
            };
        // Despite its name, this preset enables no synonym filter; it differs from
        // "icdanalyzerWOSynonyms" only by using the search tokenizer mode.
        if (name == "icdanalyzer-find-broader-alternatives")
            return new ICDAnalyzerZH(aRep)
            {
                UseLowerCaseFilter = true,
                UseStopWordsFilter = true,
                UseSearchTokenizer = true
            };
        throw new ArgumentException("Could not find the analyzer:" + name);
    }
}
