// Stand-in for Lucene.Net.Analysis.Stempel.StempelFilter (not served here): stems each term that
// is not a keyword with the StempelStemmer's table.
using Lucene.Net.Analysis.TokenAttributes;

namespace Lucene.Net.Analysis.Stempel
{
    public sealed class StempelFilter : TokenFilter
    {
        private readonly StempelStemmer stemmer;
        private readonly ICharTermAttribute termAtt;
        private readonly IKeywordAttribute keywordAtt;

        public StempelFilter(TokenStream input, StempelStemmer stemmer) : base(input)
        {
            this.stemmer = stemmer;
            termAtt = AddAttribute<ICharTermAttribute>();
            keywordAtt = AddAttribute<IKeywordAttribute>();
        }

        public override bool IncrementToken()
        {
            if (!m_input.IncrementToken())
            {
                return false;
            }
            // Stems terms of any length; Lucene's StempelFilter by default skips terms of three
            // characters or fewer.
            if (!keywordAtt.IsKeyword)
            {
                string stem = stemmer.Stem(termAtt.ToString());
                termAtt.SetEmpty().Append(stem);
            }
            return true;
        }
    }
}
