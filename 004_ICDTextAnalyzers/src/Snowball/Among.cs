/*
 * Snowball table entry: a search string, two integers and an optional Func<bool>. All four are set
 * once by the constructors, since every setter is private.
 */
namespace Snowball
{
    using System;

    public sealed class Among
    {
        /// <summary>
        /// This form leaves Action null.
        /// </summary>
        public Among(string str, int index, int result) : this(str, index, result, null)
        {
        }

        public Among(string str, int index, int result, Func<bool> action)
        {
            this.SearchString = str;
            this.MatchIndex = index;
            this.Result = result;
            this.Action = action;
        }

        /// <summary>
        /// The search string is the text representation, which makes entries readable in a
        /// debugger.
        /// </summary>
        public override string ToString() => 
            this.SearchString;

        public string SearchString { get; private set; }

        public int MatchIndex { get; private set; }

        public int Result { get; private set; }

        public Func<bool> Action { get; private set; }
    }
}
