/*
 * A token filter that rewrites each term into Unicode NFC. Terms that are already normalized pass
 * through untouched; the others are normalized, and the result is copied back into the term
 * buffer. When the stream ends, it returns false.
 */
using Lucene.Net.Analysis.TokenAttributes;
using System.Text;
using Lucene.Net.Analysis;

namespace ICDTextAnalyzers;

/// <summary>
/// Normalizes token text to Lucene-compatible form (FormC).
///
/// Filter composition is similar to the ICUNormalizer2Filter class.
/// </summary>
internal sealed class UnicodeNormalizeFilter : TokenFilter
{
    private readonly ICharTermAttribute termAtt;

    public UnicodeNormalizeFilter(TokenStream input) : base(input)
    {
        termAtt = AddAttribute<ICharTermAttribute>();
    }

    public override sealed bool IncrementToken()
    {
        if (m_input.IncrementToken())
        {
            var term = new string(termAtt.Buffer, 0, termAtt.Length);

            // The check returns early so that already-composed terms skip the new string and array
            // allocation.
            if (term.IsNormalized(NormalizationForm.FormC))
                return true;

            // The length can change: "e" followed by a combining acute accent (2 chars) composes
            // to "é" (1 char).
            var termNew = term.Normalize(NormalizationForm.FormC).ToCharArray();

            termAtt.CopyBuffer(termNew, 0, termNew.Length);

            termAtt.SetLength(termNew.Length);

            return true;
        }

        return false;
    }
}
