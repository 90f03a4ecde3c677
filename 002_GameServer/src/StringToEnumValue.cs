using System;

public static class StringToEnumValue
{
    /// <summary>
    /// convert a string to an enum value (if enum value not found then throw exception)
    /// </summary>
    /// <typeparam name="T">enum type</typeparam>
    /// <param name="name">enum name</param>
    /// <returns>enum</returns>
    public static T ToEnum<T>(this string name)
    {
        return Convert<T>(name);
    }


    /// <summary>
    /// convert a string to an enum value (if enum value not found then throw exception)
    /// </summary>
    /// <typeparam name="T">enum type</typeparam>
    /// <param name="name">enum name</param>
    /// <returns>enum</returns>
    public static T Convert<T>(string name)
    {
        // The match is case-sensitive. A numeric string parses even if no member has that value. A
        // null name, or a T that is not an enum, throws.
        return (T)Enum.Parse(typeof(T), name);
    }
}
