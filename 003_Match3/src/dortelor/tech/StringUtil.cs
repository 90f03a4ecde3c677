/*
 * Turns a camel-case identifier into spaced, lower-case words and keeps the first character as
 * given; for example, "BoosterType" becomes "Booster type".
 */
using System.Collections.Generic;
using System.Linq;

namespace dortelor.tech
{
    public static class StringUtil
    {
        public static string DisplayCamelCaseString(string camelCase)
        {
            var characters = new List<char>();
            // The input needs at least one character; an empty string throws here.
            characters.Add(camelCase[0]);

            var output = characters;

            foreach (char c in camelCase.Skip(1))
            {
                if (char.IsUpper(c))
                {
                    output.Add(' ');
                    output.Add(char.ToLower(c));
                }
                else
                {
                    output.Add(c);
                }
            }
            return new string(output.ToArray());
        }
    }
}
