// Stand-in for Lucene.Net.Analysis.Morfologik.MorfologikFilter (not served here): replaces each
// word form that the dictionary knows by its lemma; keywords and unknown forms pass unchanged.
using Lucene.Net.Analysis.TokenAttributes;
using Morfologik.Stemming;

namespace Lucene.Net.Analysis.Morfologik
{
    public sealed class MorfologikFilter : TokenFilter
    {
        private readonly Dictionary dictionary;
        private readonly ICharTermAttribute termAtt;
        private readonly IKeywordAttribute keywordAtt;

        public MorfologikFilter(TokenStream input, Dictionary dictionary) : base(input)
        {
            this.dictionary = dictionary;
            termAtt = AddAttribute<ICharTermAttribute>();
            keywordAtt = AddAttribute<IKeywordAttribute>();
        }

        public override bool IncrementToken()
        {
            if (!m_input.IncrementToken())
            {
                return false;
            }
            string lemma = keywordAtt.IsKeyword ? null : dictionary.Lookup(termAtt.ToString());
            if (lemma != null)
            {
                termAtt.SetEmpty().Append(lemma);
            }
            return true;
        }
    }
}
