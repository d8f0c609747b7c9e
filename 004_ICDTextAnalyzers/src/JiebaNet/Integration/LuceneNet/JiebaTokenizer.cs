/*
 * Lucene tokenizer that splits text into tokens with a JiebaSegmenter. On the first IncrementToken
 * after construction or Reset, GetTokens reads the whole reader and segments it once, in Search or
 * Default mode. It caches the resulting list. Each IncrementToken then advances a position through
 * that list, emitting the word and its start/end offsets. When the list runs out, End records the
 * corrected total length as the final offset. Reset drops the cache so the next input is read
 * afresh.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Analysis.Util;
using J2N.Text;
using JiebaNet.Segmenter;
using Token = JiebaNet.Segmenter.Token;

namespace JiebaNet.Integration.LuceneNet
{
    public class JiebaTokenizer : Tokenizer 
    {
        private readonly JiebaSegmenter segmenter;
        /// <summary>
        /// Null means the current input has not been segmented yet; GetTokens fills it on demand.
        /// </summary>
        private List<Token> tokens;

        #region Lucene Members

        /// <summary>
        /// Corrected length of the whole input, set when the text is read and reported by End.
        /// </summary>
        private int finalOffset;
        private const int IO_BUFFER_SIZE = 4096;
        private readonly CharacterUtils.CharacterBuffer ioBuffer = CharacterUtils.NewCharacterBuffer(IO_BUFFER_SIZE);
        private ICharTermAttribute termAtt;
        private IOffsetAttribute offsetAtt;

        #endregion

        public JiebaTokenizer(TextReader input, JiebaSegmenter seg, bool useSearchTokenizer) : base(input)
        {
            // Attributes are registered before anything else so that termAtt and offsetAtt are
            // never null when IncrementToken or End run.
            Init();
            segmenter = seg;
            _useSearchTokenizer = useSearchTokenizer;
        }

        public List<Token> GetTokens() 
        {
            if (tokens == null)
            {
                string total = m_input.ReadToEnd();
                // CorrectOffset maps the raw text length through any char filters, so the end
                // offset matches the original text.
                finalOffset = CorrectOffset(total.Length);

                if (_useSearchTokenizer)
                {
                    tokens = segmenter.Tokenize(total, TokenizerMode.Search, true).ToList();    
                }
                else
                {
                    tokens = segmenter.Tokenize(total, TokenizerMode.Default, true).ToList();     
                }
            }
            return tokens;
        }

        /// <summary>
        /// Starts at -1 so the first increment moves to index 0.
        /// </summary>
        private int position = -1;
        private readonly bool _useSearchTokenizer;
        private void Init() 
        {
            termAtt = AddAttribute<ICharTermAttribute>();
            offsetAtt = AddAttribute<IOffsetAttribute>();          
        }

        public sealed override bool IncrementToken() 
        {
            // Clearing is required because Append adds to the existing term text; without it,
            // words would be concatenated across tokens.
            ClearAttributes();

            position++;

            if (position < GetTokens().Count) 
            {
                var token = GetTokens()[position];

                termAtt.Append(token.Word);
                offsetAtt.SetOffset(token.StartIndex, token.EndIndex);

                return true;
            }

            // End is called here as well, so the final offset is set as soon as the last token has
            // been consumed.
            End();
            return false;
        }

        /// <summary>
        /// Segments an arbitrary string directly, independent of the reader, the cached list and
        /// the position.
        /// </summary>
        public IEnumerable<Token> Tokenize(string text, TokenizerMode mode = TokenizerMode.Search)
        {
            return segmenter.Tokenize(text, mode, true);
        }

        public sealed override void End()
        {
            base.End();
            // The final offset is set as both start and end, marking the end of the input.
            offsetAtt.SetOffset(finalOffset, finalOffset);
        }

        public override void Reset()
        {
            base.Reset();
            position = -1;
            // Clearing the cache forces GetTokens to read and segment the new reader after reuse.
            tokens = null;
            finalOffset = 0;
            ioBuffer.Reset();
        }
    }
}
