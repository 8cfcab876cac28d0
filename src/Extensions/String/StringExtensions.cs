/*
 * Builds the title in one pass with a StringBuilder, deciding for each character whether a space
 * goes before it and capitalising whatever starts a word.
 */
using System.Text;

namespace JALNERO.Extensions.String
{
    public static class StringExtensions
    {
        /// <summary>
        /// "selectAllShips" → "Select All Ships", "openUIMenu" → "Open UI Menu"; underscores become
        /// spaces. Null gives "".
        /// </summary>
        public static string CamelCaseToTitleCase(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(s.Length + 8);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '_' || c == ' ')
                {
                    // Runs of underscores or spaces collapse into one space, and leading ones are
                    // dropped.
                    if (sb.Length > 0 && sb[sb.Length - 1] != ' ')
                    {
                        sb.Append(' ');
                    }
                    continue;
                }
                if (sb.Length > 0 && sb[sb.Length - 1] != ' ')
                {
                    char prev = s[i - 1];
                    bool next = i + 1 < s.Length && char.IsLower(s[i + 1]);
                    // In "openUIMenu" the 'U' follows the lowercase 'n' and gets a space. The 'M'
                    // also gets one, because the next letter 'e' is lowercase, which ends the
                    // acronym "UI".
                    if (char.IsUpper(c) && (char.IsLower(prev) || char.IsDigit(prev) || (char.IsUpper(prev) && next)))
                    {
                        sb.Append(' ');
                    }
                    else if (char.IsDigit(c) && char.IsLetter(prev))
                    {
                        // A digit after a letter starts a new word, so "level2" becomes "Level 2".
                        sb.Append(' ');
                    }
                }
                if (sb.Length == 0 || sb[sb.Length - 1] == ' ')
                {
                    c = char.ToUpperInvariant(c);
                }
                sb.Append(c);
            }
            // Removes the space a trailing underscore leaves, so "ship_" gives "Ship".
            return sb.ToString().TrimEnd();
        }
    }
}
