using System.Text.RegularExpressions;

namespace dortelor.tech {

public static class StringManipulation
{
  // Extra space every skip spaces like so: 
  // AAAA HHHH HHTT TTTT
  public static string SkipInsertion(string originalString, uint skip, string insertion)
  {
    // Inserts after each full group except one ending the string: "ABCDEFGHI", 4, " " gives "ABCD
    // EFGH I".
    return Regex.Replace(originalString, @"(.{" + skip + @"})(?!$)", @"$0" + insertion);
  }
}

}
