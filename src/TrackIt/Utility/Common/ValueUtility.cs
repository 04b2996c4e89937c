/*
 * String emptiness checks; null and empty count alike, while white space counts as content.
 */
using System;

namespace TrackIt.Utility.Common
{
    public static class ValueUtility
    {
        public static bool IsEmptyOrNullString(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotEmptyOrNullString(string value)
        {
            return !IsEmptyOrNullString(value);
        }

        /// <summary>
        /// Throws ArgumentException, naming the value, when it is null or empty.
        /// </summary>
        public static void AssertNotEmptyOrNullString(string name, string value)
        {
            if (IsEmptyOrNullString(value))
            {
                // Passing name as the second argument sets ArgumentException.ParamName as well as
                // the message.
                throw new ArgumentException(name + " must not be empty.", name);
            }
        }
    }
}
