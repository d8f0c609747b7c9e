/*
 * Holds a source text together with the tokens found in it, each recorded by start offset and
 * length within FullText.
 */
using System.Collections.Generic;

namespace ICDTextAnalyzers;
public struct TokenWithinText
{
    public int Start { get; set; }
    public int Length { get; set; }
    public string Token { get; set; }

    public TokenWithinText(int start, int length, string token)
    {
        Start = start;
        Length = length;
        Token = token;
    }
}
public class TokensWithinText
{
    public string FullText { get; set; }
    /// <summary>
    /// Returns the internal list itself, not a copy, so changes made by callers show up here.
    /// </summary>
    public List<TokenWithinText> TokensList => _tokensList;
    private readonly List<TokenWithinText> _tokensList = new();


    public TokensWithinText(string fullText) => FullText = fullText;

    /// <summary>
    /// Appends in call order and does not check the offsets against FullText.
    /// </summary>
    public void AddTextWithinText(int start, int length, string token)
    {
        TokenWithinText tokenWithinText = new(start, length, token);
        TokensList.Add(tokenWithinText);
    }
}
