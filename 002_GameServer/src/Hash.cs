/*
 * Hashes a string's UTF-8 bytes with MD5 or SHA-1 and returns lowercase hex, two characters per
 * byte: 32 characters for MD5 and 40 for SHA-1.
 */
using System.Security.Cryptography;
using System.Text;

public class Hash
{
    public static string HashString<T>(T HashAlgo, string input) where T : HashAlgorithm
    {
        StringBuilder sb = new StringBuilder();
        byte[] hash = HashAlgo.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
        sb.Length = 0;
        for (int i = 0; i < hash.Length; i++)
        {
            sb.Append(hash[i].ToString("x2"));
        }

        return sb.ToString();
    }
    public static string md5(string input)
    {
        return HashString(MD5.Create(), input);
    }

    public static string sha1(string input)
    {
        return HashString(SHA1.Create(), input);
    }

  }
