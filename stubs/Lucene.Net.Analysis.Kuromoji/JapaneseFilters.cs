// Stand-in for two filters of Lucene.Net.Analysis.Kuromoji (not served here).
// JapaneseBaseFormFilter needs the base form that Kuromoji's morphological dictionary gives each
// word; without that dictionary it can only pass terms through unchanged.
using Lucene.Net.Analysis.TokenAttributes;

namespace Lucene.Net.Analysis.Ja
{
    public sealed class JapaneseBaseFormFilter : TokenFilter
    {
        public JapaneseBaseFormFilter(TokenStream input) : base(input)
        {
        }

        public override bool IncrementToken()
        {
            return m_input.IncrementToken();
        }
    }

    /// <summary>
    /// Drops the trailing prolonged-sound mark (ー) of katakana terms longer than four characters,
    /// so that spellings with and without it meet.
    /// </summary>
    public sealed class JapaneseKatakanaStemFilter : TokenFilter
    {
        private const char ProlongedSoundMark = '\u30FC';
        private const int MinimumLength = 4;
        private readonly ICharTermAttribute termAtt;

        public JapaneseKatakanaStemFilter(TokenStream input) : base(input)
        {
            termAtt = AddAttribute<ICharTermAttribute>();
        }

        public override bool IncrementToken()
        {
            if (!m_input.IncrementToken())
            {
                return false;
            }
            int length = termAtt.Length;
            if (length > MinimumLength && termAtt.Buffer[length - 1] == ProlongedSoundMark && IsKatakana(termAtt.Buffer, length))
            {
                termAtt.Length = length - 1;
            }
            return true;
        }

        private static bool IsKatakana(char[] buffer, int length)
        {
            for (int i = 0; i < length; i++)
            {
                if (buffer[i] < '\u30A0' || buffer[i] > '\u30FF')
                {
                    return false;
                }
            }
            return true;
        }
    }
}
