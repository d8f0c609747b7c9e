/*
 * Loads the per-language configuration files behind the ICD text analyzers, turns them into Lucene
 * stop-word sets and synonym maps, and hands out analyzers built on them. InitializeAsync either
 * downloads the files over HTTP into a local cache folder or unpacks zip files in a local language
 * folder. It then sets up language-specific stemmer dictionaries in static fields of the analyzer
 * classes, reads the text files into arrays and builds the sets and maps from them. The raw arrays
 * are the protobuf-serialized state: after deserialization the same build step runs and the arrays
 * are dropped. GetAnalyzer picks the analyzer class by language code, and the Tokenize helpers
 * create, use and dispose one analyzer per call.
 */
using Lucene.Net.Analysis.Synonym;
using Lucene.Net.Analysis.Util;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Util;
using Lucene.Net.Analysis.Pattern;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Miscellaneous;
using System.Net.Http;
using UtilityClasses;
using Lucene.Net.Analysis.TokenAttributes;
using System.Security.Cryptography.X509Certificates;
using Lucene.Net.Support;
using ProtoBuf;
using Lucene.Net.Analysis.Hunspell;
using System.Reflection;
using Morfologik.Stemming;
using System.Runtime.InteropServices;
using Serilog;

namespace ICDTextAnalyzers
{
    /// <summary>
    /// Only the ProtoMember fields are serialized: the raw line arrays, the language code and the
    /// configuration folder. The built CharArraySet and SynonymMap objects are rebuilt on
    /// deserialization, and LocalConfFolder is not restored.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class AnalyzerResourcesRepository
    {
        CharArraySet _stopWords;
        /// <summary>
        /// Stays null when no stemmer_ignore.txt was read; analyzers check for null before adding a
        /// keyword marker.
        /// </summary>
        CharArraySet _ignoredFromStemmer;

        /// <summary>
        /// Built by ElasticStyleSynonymFileReader. The hyphen and no-hyphen maps send each listed
        /// term to the first term of its line, or to the right side of a '=&gt;' rule. The broader
        /// and expand maps are built in expand mode, where every term maps to all terms of its
        /// line.
        /// </summary>
        SynonymMap _synonymsHyphen;
        SynonymMap _synonymsNoHyphen;
        SynonymMap _synonymsBroader;
        SynonymMap _synonymsExpand;

        /// <summary>
        /// Raw file lines, which are what protobuf stores; after deserialization they are set to
        /// null once the maps and sets have been built from them.
        /// </summary>
        [ProtoMember(1)]
        string[] _stopwordsArray;

        [ProtoMember(2)]
        string[] _synonymsHyphenArray;

        [ProtoMember(3)]
        string[] _synonymsNoHyphenArray;

        [ProtoMember(4)]
        string[] _synonymsBroaderArray;

        /// <summary>
        /// Selects the analyzer class in GetAnalyzer and the extra resources in LoadExtraFilesAsync
        /// and ConfigureExtraFiles.
        /// </summary>
        [ProtoMember(5)]
        string _languageCode;

        /// <summary>
        /// Base folder or URL with the language code and a trailing slash appended.
        /// </summary>
        [ProtoMember(6)]
        string _confFolder;

        [ProtoMember(7)]
        string[] _ignoredFromStemmerArray;

        /// <summary>
        /// Not cleared after deserialization, because the MulticonditionConnectionsNormalized
        /// getter tokenizes it lazily.
        /// </summary>
        [ProtoMember(8)]
        string[] _multiconditionConnections;

        /// <summary>
        /// Folder the files were actually read from: the download cache in the HTTP case, otherwise
        /// the language folder itself.
        /// </summary>
        public string LocalConfFolder { get; set; }

        /// <summary>
        /// Rebuilds the sets and maps from the deserialized arrays; it does not download files or
        /// set up the language stemmer dictionaries.
        /// </summary>
        [ProtoAfterDeserialization]
        private void ProtoAfterDeserialization()
        {
            LoadSynonymsFromSynonymArrays();

            // Clearing has to come after the rebuild, which reads these arrays.
            _stopwordsArray = null;
            _synonymsHyphenArray = null;
            _synonymsNoHyphenArray = null;
            _synonymsBroaderArray = null;
            _ignoredFromStemmerArray = null;
        }

        /// <summary>
        /// Single rule used to build a map when a synonym array is null or empty, so that every
        /// synonym property still returns a built SynonymMap.
        /// </summary>
        string[] _dummySynonymArray = new[] { "eieoejhs => wyusdrh" };

        /// <summary>
        /// Built lazily from _multiconditionConnections by MulticonditionConnectionsNormalized, and
        /// null until the first read.
        /// </summary>
        string[][] _multiconditionConnectionsNormalized;

        /// <summary>
        /// Guards the one-time build of _multiconditionConnectionsNormalized.
        /// </summary>
        object lockObject = new object();

        public AnalyzerResourcesRepository()
        {
        }

        /// <summary>
        /// Must finish before any property, tokenizer or GetAnalyzer call is used, since the sets
        /// and maps are null until its last step. A null confFolder falls back to a built-in URL
        /// and a null confCache to './analyzerresources/'.
        /// </summary>
        public async Task InitializeAsync(string confFolder, string confCache, string langCode = "en")
        {
            _languageCode = langCode;
            confFolder = confFolder ?? "https://conffiles.example/indexconffiles/icd";
            // Trailing '/' and then '\\' are trimmed before the code is added, so 'conf/' with
            // 'fr' gives 'conf/fr/'.
            _confFolder = confFolder.TrimEnd('/').TrimEnd('\\') + "/" + langCode + "/";

            // The scheme check ignores case; anything else is treated as a local folder path.
            if (_confFolder.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase) || _confFolder.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
            {
                confCache = confCache ?? "./analyzerresources/";
                // Downloads go into a per-language subfolder of the cache, which is created if it
                // is missing.
                confCache = Path.Combine(confCache, langCode);
                if (!Directory.Exists(confCache))
                {
                    Directory.CreateDirectory(confCache);
                }

                // One client is shared by all downloads; the using block disposes it also when a
                // download throws.
                using HttpClient hc = new HttpClient();
                // stopwords.txt must end up in confCache, because it is read below without an
                // existence check; the other files are optional there.
                await HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "stopwords.txt", hc);
                await HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "_synonyms_hyphen.txt", hc);
                await HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "_synonyms_nohyphen.txt", hc);
                await HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "synonyms_broader.txt", hc);
                await HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "prioritytokens.txt", hc);
                await HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "stemmer_ignore.txt", hc);
                await HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "multiconditionconnections.txt", hc);
                // Extra archives are fetched only in this remote branch, and their errors are
                // logged rather than thrown.
                await LoadExtraFilesAsync(confCache, hc);
            }
            else
            {
                // Local case: every .zip in the language folder is extracted into that same
                // folder, which then serves as confCache. A missing folder makes
                // Directory.GetFiles throw.
                var zipFiles = Directory.GetFiles(_confFolder).Where(f => f.EndsWith(".zip"));
                foreach (var zipFilePath in zipFiles)
                {
                    using (var archive = ZipFile.OpenRead(zipFilePath))
                    {
                        archive.MyExtractToDirectory(_confFolder, true);
                    }
                }
                confCache = _confFolder;
            }

            // Runs before the text files are read. It fills static dictionaries on the language
            // analyzer classes and logs failures instead of throwing.
            ConfigureExtraFiles(confCache);

            LocalConfFolder = confCache;

            // Setup stop words
            string stopWordsFile = Path.Combine(confCache, "stopwords.txt");
            // Required: a missing stopwords.txt throws FileNotFoundException and aborts
            // initialization.
            _stopwordsArray = File.ReadAllLines(stopWordsFile);

            string syn_hyphen = Path.Combine(confCache, "_synonyms_hyphen.txt");
            if (File.Exists(syn_hyphen))
            {
                _synonymsHyphenArray = File.ReadAllLines(syn_hyphen);
            }
            else
            {
                // A missing file yields the single line 'placeholder,placeholder', which the
                // reader turns into a rule mapping that word to itself.
                _synonymsHyphenArray = new[] { "placeholder,placeholder" };
            }

            string syn_nohyphen = Path.Combine(confCache, "_synonyms_nohyphen.txt");
            if (File.Exists(syn_nohyphen))
            {
                _synonymsNoHyphenArray = File.ReadAllLines(syn_nohyphen);
            }
            else
            {
                _synonymsNoHyphenArray = new[] { "placeholder,placeholder" };
            }

            string syn_broader = Path.Combine(confCache, "synonyms_broader.txt");
            if (File.Exists(syn_broader))
            {
                _synonymsBroaderArray = File.ReadAllLines(syn_broader);
            }
            else
            {
                // An empty array here is replaced by _dummySynonymArray in
                // LoadSynonymsFromSynonymArrays.
                _synonymsBroaderArray = Array.Empty<string>();
            }

            string ignoredFromStemmer = Path.Combine(confCache, "stemmer_ignore.txt");
            if (File.Exists(ignoredFromStemmer))
            {
                // Without this file, both the array and IgnoredFromStemmer stay null.
                _ignoredFromStemmerArray = File.ReadAllLines(ignoredFromStemmer);
            }

            string multiconditionfile = Path.Combine(confCache, "multiconditionconnections.txt");
            if (File.Exists(multiconditionfile))
            {
                // Without this file, MulticonditionConnectionsNormalized returns an empty array.
                _multiconditionConnections = File.ReadAllLines(multiconditionfile);
            }

            // Builds the sets and maps last, once every array has been filled.
            LoadSynonymsFromSynonymArrays();
        }

        /// <summary>
        /// Downloads the resource zip that some languages need, using the caller's HttpClient;
        /// other languages fetch nothing. Any exception is logged and swallowed, so initialization
        /// continues.
        /// </summary>
        public async Task LoadExtraFilesAsync(string confCache, HttpClient httpClient)
        {
            try
            {
                if (_languageCode == "zh")
                {
                    await HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "jiebaResources.zip", httpClient);
                }
                else if (_languageCode == "sk" || _languageCode == "uz" || _languageCode == "kk" || _languageCode == "pl" || _languageCode == "mn")
                {
                    await HttpHelper.GetWebFileToLocalFolderAsync(_confFolder, confCache, "stemmerResources.zip", httpClient);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception occurred during loading extra files for analyzers");
            }
        }

        /// <summary>
        /// Loads language-specific stemming resources into static fields of the matching analyzer
        /// class, so every analyzer of that language in the process shares them, and each later
        /// call for the same language replaces them. Files are expected directly in confCache, or
        /// under its Resources folder for Chinese. A missing file throws FileNotFoundException,
        /// which is logged and swallowed, leaving the static field as it was.
        /// </summary>
        public void ConfigureExtraFiles(string confCache)
        {
            try
            {
                if (_languageCode == "zh")
                {
                    JiebaNet.Segmenter.ConfigManager.ConfigFileBaseDir = Path.Combine(confCache, "Resources");
                }
                else if (_languageCode == "kk")
                {
                    // The .aff and .dic streams are read whole by the dictionary and then disposed.
                    using var dictionaryAffStream = new FileStream(Path.Combine(confCache, "kk_KZ.aff"), FileMode.Open);
                    using Stream dictionaryStream = new FileStream(Path.Combine(confCache, "kk_KZ.dic"), FileMode.Open);
                    ICDAnalyzerKK._hunspellDictionary = new Lucene.Net.Analysis.Hunspell.Dictionary(dictionaryAffStream, dictionaryStream);
                }
                else if (_languageCode == "sk")
                {
                    using var dictionaryAffStream = new FileStream(Path.Combine(confCache, "sk_SK.aff"), FileMode.Open);
                    using Stream dictionaryStream = new FileStream(Path.Combine(confCache, "sk_SK.dic"), FileMode.Open);
                    ICDAnalyzerSK._hunspellDictionary = new Lucene.Net.Analysis.Hunspell.Dictionary(dictionaryAffStream, dictionaryStream);
                }
                else if (_languageCode == "uz")
                {
                    using var dictionaryAffStream = new FileStream(Path.Combine(confCache, "uz_UZ.aff"), FileMode.Open);
                    using Stream dictionaryStream = new FileStream(Path.Combine(confCache, "uz_UZ.dic"), FileMode.Open);
                    ICDAnalyzerUZ._hunspellDictionary = new Lucene.Net.Analysis.Hunspell.Dictionary(dictionaryAffStream, dictionaryStream);
                }
                else if (_languageCode == "mn")
                {
                    using var dictionaryAffStream = new FileStream(Path.Combine(confCache, "mn_MN.aff"), FileMode.Open);
                    using Stream dictionaryStream = new FileStream(Path.Combine(confCache, "mn_MN.dic"), FileMode.Open);
                    ICDAnalyzerMN._hunspellDictionary = new Lucene.Net.Analysis.Hunspell.Dictionary(dictionaryAffStream, dictionaryStream);
                }
                else if (_languageCode == "pl")
                {
                    // Like the Hunspell streams, this one is disposed once the stemmer table has
                    // been read.
                    using var inputStream = new FileStream(Path.Combine(confCache, "stemmer_20000.tbl"), FileMode.Open);
                    ICDAnalyzerPL._stempelStemmer = new Lucene.Net.Analysis.Stempel.StempelStemmer(inputStream);
                }
                else if (_languageCode == "uk")
                {
                    // Ukrainian takes the dictionary embedded in the Lucene Ukrainian assembly,
                    // not a file from confCache.
                    ICDAnalyzerUK._morfologikDictionary = LoadUkrainianDictionary();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception occurred during loading extra files for analyzers");
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when no resource name has the expected suffix;
        /// ConfigureExtraFiles logs that exception.
        /// </summary>
        static Morfologik.Stemming.Dictionary? LoadUkrainianDictionary()
        {
#pragma warning disable IL3000 // Avoid accessing Assembly file path when publishing as a single file
            var assembly = typeof(Lucene.Net.Analysis.Uk.UkrainianMorfologikAnalyzer).GetTypeInfo().Assembly;
#pragma warning restore IL3000 // Avoid accessing Assembly file path when publishing as a single file

            var manifestResourceNames = assembly.GetManifestResourceNames();

            // Find .dict and .info resources. Unfortunately names are derived
            // not from analyzer name but from assembly name, so they're unknown.
            var dictFileName = manifestResourceNames.First(n =>
                n.EndsWith("ukrainian.dict", StringComparison.OrdinalIgnoreCase));

            var metadataFileName = manifestResourceNames.First(n =>
                n.EndsWith("ukrainian.info", StringComparison.OrdinalIgnoreCase));

            // Both resource streams are disposed after Dictionary.Read returns.
            using (var dictionaryStream = assembly.GetManifestResourceStream(dictFileName))
            using (var metadataStream = assembly.GetManifestResourceStream(metadataFileName))
            {
                return Morfologik.Stemming.Dictionary.Read(dictionaryStream, metadataStream);
            }
        }

        /// <summary>
        /// Stop words and stemmer exceptions become case-insensitive CharArraySets. Each synonym
        /// map falls back to _dummySynonymArray when its array is null or empty.
        /// </summary>
        void LoadSynonymsFromSynonymArrays()
        {
            _stopWords = new CharArraySet(LuceneVersion.LUCENE_48, _stopwordsArray, true);

            if (_synonymsHyphenArray != null && _synonymsHyphenArray.Length > 0)
            {
                _synonymsHyphen = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_synonymsHyphenArray, false);
            }
            else
            {
                _synonymsHyphen = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_dummySynonymArray, false); // a dummy synonyms list.. could not find a workaround..
            }

            if (_synonymsNoHyphenArray != null && _synonymsNoHyphenArray.Length > 0)
            {
                _synonymsNoHyphen = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_synonymsNoHyphenArray, false);
            }
            else
            {
                _synonymsNoHyphen = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_dummySynonymArray, false);
            }

            if (_synonymsBroaderArray != null && _synonymsBroaderArray.Length > 0)
            {
                _synonymsBroader = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_synonymsBroaderArray, true);
            }
            else
            {
                _synonymsBroader = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_dummySynonymArray, true);
            }

            // The expand map reuses the no-hyphen lines, but builds them in expand mode.
            if (_synonymsNoHyphenArray != null && _synonymsNoHyphenArray.Length > 0)
            {
                _synonymsExpand = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_synonymsNoHyphenArray, true);
            }
            else
            {
                _synonymsExpand = ElasticStyleSynonymFileReader.GetLuceneSynonymMap(_dummySynonymArray, true);
            }

            // Left null rather than set to an empty set when no file was read.
            if (_ignoredFromStemmerArray != null)
            {
                _ignoredFromStemmer = new CharArraySet(LuceneVersion.LUCENE_48, _ignoredFromStemmerArray, true);
            }
        }

        public SynonymMap SynonymsHyphen { get => _synonymsHyphen; }
        public SynonymMap SynonymsNoHyphen { get => _synonymsNoHyphen; }
        public SynonymMap SynonymsBroader { get => _synonymsBroader; }
        public CharArraySet StopWords { get => _stopWords; }
        public CharArraySet IgnoredFromStemmer { get => _ignoredFromStemmer; }
        public SynonymMap SynonymsExpand { get => _synonymsExpand; }
        public string LanguageCode { get => _languageCode; }
        public string ConfFolder { get => _confFolder; }
        /// <summary>
        /// Holds each non-blank line of multiconditionconnections.txt, tokenized with the
        /// 'icdanalyzer' preset, at the same index; blank lines leave a null entry. The array is
        /// built once: a check runs without the lock, then a second check inside it keeps a second
        /// thread from rebuilding it. Tokens come from a HashSet, so each inner array lists
        /// distinct tokens in no guaranteed order.
        /// </summary>
        public string[][]? MulticonditionConnectionsNormalized
        {
            get
            {
                if (_multiconditionConnectionsNormalized is not null)
                {
                    return _multiconditionConnectionsNormalized;
                }

                lock (lockObject)
                {
                    // check if another thread already created it
                    if (_multiconditionConnectionsNormalized is not null)
                    {
                        return _multiconditionConnectionsNormalized;
                    }

                    // A missing or empty file gives an empty array, which is cached so this branch
                    // runs only once.
                    if (_multiconditionConnections == null || _multiconditionConnections.Length == 0)
                    {
                        _multiconditionConnectionsNormalized = new string[0][];
                        return _multiconditionConnectionsNormalized;
                    }

                    string[][] resultArr = new string[_multiconditionConnections.Length][];

                    for (int i = 0; i < _multiconditionConnections.Length; i++)
                    {
                        string mcline = _multiconditionConnections[i];

                        if (!string.IsNullOrWhiteSpace(mcline))
                        {
                            // Tokenize creates and disposes a fresh analyzer for each line, so the
                            // language resources must already be set up.
                            var tokensHS = Tokenize(mcline, "icdanalyzer");
                            var tokens = tokensHS.ToArray();
                            resultArr[i] = tokens;
                        }
                    }

                    _multiconditionConnectionsNormalized = resultArr;
                    return _multiconditionConnectionsNormalized;
                }
            }
        }

        /// <summary>
        /// Dispatches on the language code to that language class's GetAnalyzer, passing this
        /// repository so the analyzer can reach its stop words and synonym maps; the name selects a
        /// preset within the class. An unsupported code throws. The returned analyzer should be
        /// disposed by the caller, as the Tokenize helpers do.
        /// </summary>
        public ICDAnalyzer GetAnalyzer(string name)
        {
            if (_languageCode == "en")
            {
                return ICDAnalyzerEN.GetAnalyzer(name, this);
            }
            else if (_languageCode == "es")
            {
                return ICDAnalyzerES.GetAnalyzer(name, this);
            }
            else if (_languageCode == "fr")
            {
                return ICDAnalyzerFR.GetAnalyzer(name, this);
            }
            else if (_languageCode == "ar")
            {
                return ICDAnalyzerAR.GetAnalyzer(name, this);
            }
            else if (_languageCode == "zh")
            {
                return ICDAnalyzerZH.GetAnalyzer(name, this);
            }
            else if (_languageCode == "de")
            {
                return ICDAnalyzerDE.GetAnalyzer(name, this);
            }
            else if (_languageCode == "tr")
            {
                return ICDAnalyzerTR.GetAnalyzer(name, this);
            }
            else if (_languageCode == "ru")
            {
                return ICDAnalyzerRU.GetAnalyzer(name, this);
            }
            else if (_languageCode == "pt")
            {
                return ICDAnalyzerPT.GetAnalyzer(name, this);
            }
            else if (_languageCode == "cs")
            {
                return ICDAnalyzerCS.GetAnalyzer(name, this);
            }
            else if (_languageCode == "sk")
            {
                return ICDAnalyzerSK.GetAnalyzer(name, this);
            }
            else if (_languageCode == "uz")
            {
                return ICDAnalyzerUZ.GetAnalyzer(name, this);
            }
            else if (_languageCode == "pl")
            {
                return ICDAnalyzerPL.GetAnalyzer(name, this);
            }
            else if (_languageCode == "sv")
            {
                return ICDAnalyzerSV.GetAnalyzer(name, this);
            }
            else if (_languageCode == "kk")
            {
                return ICDAnalyzerKK.GetAnalyzer(name, this);
            }
            else if (_languageCode == "fi")
            {
                return ICDAnalyzerFI.GetAnalyzer(name, this);
            }
            else if (_languageCode == "hy")
            {
                return ICDAnalyzerHY.GetAnalyzer(name, this);
            }
            else if (_languageCode == "nl")
            {
                return ICDAnalyzerNL.GetAnalyzer(name, this);
            }
            else if (_languageCode == "uk")
            {
                return ICDAnalyzerUK.GetAnalyzer(name, this);
            }
            else if (_languageCode == "mn")
            {
                return ICDAnalyzerMN.GetAnalyzer(name, this);
            }
            else if (_languageCode == "et")
            {
                return ICDAnalyzerET.GetAnalyzer(name, this);
            }
            else if (_languageCode == "it")
            {
                return ICDAnalyzerIT.GetAnalyzer(name, this);
            }
            else if (_languageCode == "fa")
            {
                return ICDAnalyzerFA.GetAnalyzer(name, this);
            }
            else if (_languageCode == "ro")
            {
                return ICDAnalyzerRO.GetAnalyzer(name, this);
            }
            else if (_languageCode == "th")
            {
                return ICDAnalyzerTH.GetAnalyzer(name, this);
            }
            else if (_languageCode == "ja")
            {
                return ICDAnalyzerJA.GetAnalyzer(name, this);
            }
            else if (_languageCode == "la")
            {
                return ICDAnalyzerLA.GetAnalyzer(name, this);
            }
            else
            {
                throw new Exception("Language: " + _languageCode + " is not supported");
            }
        }

        /// <summary>
        /// A null analyzer name defaults to 'icdanalyzerWOSynonyms'. A new analyzer is created for
        /// this one phrase and disposed once its distinct tokens are collected.
        /// </summary>
        public HashSet<string> Tokenize(string phrase, string analyzerToBeUsed)
        {
            if (analyzerToBeUsed == null)
            {
                analyzerToBeUsed = "icdanalyzerWOSynonyms";
            }

            var analyzer = GetAnalyzer(analyzerToBeUsed);

            var result = analyzer.Tokenize(phrase);

            analyzer.Dispose();

            return result;
        }

        /// <summary>
        /// Follows the same flow as Tokenize, but keeps token order and duplicates.
        /// </summary>
        public List<string> TokenizeAsList(string phrase, string analyzerToBeUsed)
        {
            if (analyzerToBeUsed == null)
            {
                analyzerToBeUsed = "icdanalyzerWOSynonyms";
            }

            var analyzer = GetAnalyzer(analyzerToBeUsed);

            var result = analyzer.TokenizeAsList(phrase);

            analyzer.Dispose();

            return result;
        }

        /// <summary>
        /// Follows the same flow, but returns each token with its position and length in the
        /// phrase.
        /// </summary>
        public TokensWithinText TokenizeWithTokenLocations(string phrase, string analyzerToBeUsed)
        {
            if (analyzerToBeUsed == null)
            {
                analyzerToBeUsed = "icdanalyzerWOSynonyms";
            }

            var analyzer = GetAnalyzer(analyzerToBeUsed);

            var result = analyzer.TokenizeWithTokenLocations(phrase);

            analyzer.Dispose();

            return result;
        }

    }

    /// <summary>
    /// Parses synonym lines written as comma lists or 'inputs =&gt; outputs' rules into a Lucene
    /// SynonymMap.
    /// </summary>
    public static class ElasticStyleSynonymFileReader
    {
        /// <summary>
        /// Separates the input and output sides internally. A line that already contains this
        /// character splits into more than two parts and is skipped.
        /// </summary>
        private const char delim = '♔';
        /// <summary>
        /// All spaces are removed first, so 'heart attack, myocardial infarction' becomes
        /// 'heartattack,myocardialinfarction'. A comma line gets its first term appended as the
        /// output side: 'heartattack,myocardialinfarction♔heartattack'. The builder removes
        /// duplicate rules, and includeOrig is passed to every added rule.
        /// </summary>
        public static SynonymMap GetLuceneSynonymMap(string[] lines, bool expand, bool includeOrig = false)
        {
            var builder = new SynonymMap.Builder(dedup: true);

            if (lines == null) throw new ArgumentNullException(nameof(lines));

            foreach (var line in lines)
            {
                string newline = line.Replace(" ", "");

                if (!newline.Contains("=>"))
                {

                    var outputs = newline.Split(',');
                    // Single terms and empty lines carry no rule and are skipped.
                    if (outputs.Length < 2)
                    {
                        continue;
                    }

                    newline = newline + delim + outputs[0];
                }
                else
                {
                    // 'a,b=>c' becomes 'a,b♔c'; 'a=>b=>c' gives three parts and is dropped in
                    // GetExpanded.
                    newline = newline.Replace("=>", delim.ToString());
                }


                var expandedSyn = GetExpanded(newline, expand);

                foreach (var expSyn in expandedSyn)
                {
                    builder.Add(expSyn.In, expSyn.Out, includeOrig);
                }
            }

            return builder.Build();
        }

        /// <summary>
        /// Joins each side with SynonymMap's word separator into one CharsRef, where 500 is only
        /// the initial capacity. A side of several words becomes one multi-word entry, not a set of
        /// alternatives.
        /// </summary>
        static (CharsRef In, CharsRef Out) ConvertToCharRefs(IEnumerable<string> inputs, IEnumerable<string> outputs)
        {
            CharsRef inToCharRef = SynonymMap.Builder.Join(inputs.ToArray(), new CharsRef(500));
            CharsRef outToCharRef = SynonymMap.Builder.Join(outputs.ToArray(), new CharsRef(500));

            return (inToCharRef, outToCharRef);
        }

        /// <summary>
        /// Lazily yields one rule per input term, and nothing unless the line splits into exactly
        /// two sides. Without expansion, each left term maps to the whole right side, so the
        /// example gives heartattack→heartattack and myocardialinfarction→heartattack. With
        /// expansion, the left and right terms are merged and each maps to the whole merged list.
        /// </summary>
        static IEnumerable<(CharsRef In, CharsRef Out)> GetExpanded(string newline, bool expanded)
        {
            var splittedLine = newline.Split(delim);
            if (splittedLine.Length != 2)
            {
                yield break;
            }

            var inputs = splittedLine[0].Split(',');
            var orgOutputs = splittedLine[1].Split(',');

            if (!expanded)
            {
                foreach (var inputVal in inputs)
                {
                    string[] ins = new[] { inputVal };

                    yield return ConvertToCharRefs(ins, orgOutputs);
                }
            }
            else
            {

                // Union drops repeated terms and keeps first-seen order, so 'a,b♔a' merges to a,
                // b.
                var merged = inputs.Union(orgOutputs);

                foreach (var mergedVal in merged)
                {
                    string[] new_ins = new[] { mergedVal };
                    yield return ConvertToCharRefs(new_ins, merged);
                }
            }
        }
    }
}
