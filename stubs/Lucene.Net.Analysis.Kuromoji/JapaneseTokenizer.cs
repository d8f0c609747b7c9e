// Stand-in for the JapaneseTokenizer of Lucene.Net.Analysis.Kuromoji (not served here). Without
// Kuromoji's morphological dictionary it segments text into words with ICU4N's word
// BreakIterator, which finds Japanese word boundaries with ICU's own dictionary.
using ICU4N.Text;
using Lucene.Net.Analysis.Ja.Dict;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Analysis.Util;
using System.Globalization;

namespace Lucene.Net.Analysis.Ja
{
    /// <summary>
    /// Only SEARCH is used by the callers; without a dictionary every mode segments alike.
    /// </summary>
    public enum JapaneseTokenizerMode
    {
        NORMAL,
        SEARCH,
        EXTENDED
    }

    public sealed class JapaneseTokenizer : SegmentingTokenizerBase
    {
        private readonly BreakIterator words = BreakIterator.GetWordInstance(new CultureInfo("ja"));
        private readonly bool discardPunctuation;
        private readonly ICharTermAttribute termAtt;
        private readonly IOffsetAttribute offsetAtt;
        private int sentenceStart;

        /// <summary>
        /// The user dictionary is not read by this stand-in; callers pass null.
        /// </summary>
        public JapaneseTokenizer(TextReader input, UserDictionary userDictionary, bool discardPunctuation, JapaneseTokenizerMode mode)
            : base(input, BreakIterator.GetSentenceInstance(CultureInfo.InvariantCulture))
        {
            this.discardPunctuation = discardPunctuation;
            termAtt = AddAttribute<ICharTermAttribute>();
            offsetAtt = AddAttribute<IOffsetAttribute>();
        }

        protected override void SetNextSentence(int sentenceStart, int sentenceEnd)
        {
            this.sentenceStart = sentenceStart;
            words.SetText(new string(m_buffer, sentenceStart, sentenceEnd - sentenceStart));
        }

        protected override bool IncrementWord()
        {
            int start = words.Current;
            for (int end = words.Next(); end != BreakIterator.Done; start = end, end = words.Next())
            {
                // WordNone marks spaces and punctuation; with discardPunctuation they are skipped,
                // otherwise only whitespace is.
                bool isWord = words.RuleStatus != BreakIterator.WordNone;
                if (!isWord && (discardPunctuation || char.IsWhiteSpace(m_buffer[sentenceStart + start])))
                {
                    continue;
                }
                ClearAttributes();
                termAtt.CopyBuffer(m_buffer, sentenceStart + start, end - start);
                offsetAtt.SetOffset(CorrectOffset(m_offset + sentenceStart + start), CorrectOffset(m_offset + sentenceStart + end));
                return true;
            }
            return false;
        }
    }
}
