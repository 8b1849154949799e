using System;

namespace Belrabex.Utilities.Configuration
{
    /// <summary>
    /// EnumExtensions class is used for incapsulating methods, that should extend enum object 
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// This method provide enum extension for string object to enum object converting 
        /// </summary>
        /// <typeparam name="T">Generic type, that represents enum type</typeparam>
        /// <param name="s">String to parse</param>
        /// <returns>Generic type object, containg string value as enum object</returns>
        public static T ToEnum<T>(this string s)
        {
            // Matching ignores case, so "red" and "RED" parse alike. A null string, or a name not
            // in T, throws rather than giving a default.
            return (T)Enum.Parse(typeof(T), s, true);
        }
    }
}
