/*
 * Lucene token filter that swaps each incoming term for its Estonian Snowball stem. It reads the
 * term text, stems it, and writes the result back into the same attribute, so later filters see
 * only the stem.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;
using Snowball;

// A TokenFilter to apply Estonian Snowball stemming

public sealed class EstonianSnowballFilter : TokenFilter
{
    private readonly ICharTermAttribute termAttr;
    private readonly EstonianStemmer stemmer = new EstonianStemmer();
    
    public EstonianSnowballFilter(TokenStream input) : base(input)
    {
        termAttr = AddAttribute<ICharTermAttribute>();
    }
    
    public override bool IncrementToken()
    {
        // When the upstream stream is exhausted, false is passed straight on and the term
        // attribute is left untouched.
        if (!m_input.IncrementToken())
        {
            return false;
        }

        string word = termAttr.ToString();
        string stemmed = stemmer.Stem(word);
        
        // Update the term attribute
        termAttr.SetEmpty().Append(stemmed);
        return true;
    }
}
