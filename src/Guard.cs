/*
 * Static argument checks that throw at the call site: NotNull raises ArgumentNullException for a
 * null reference, and StringIsNotNullOrWhitespace does that same null check first, then raises
 * ArgumentException when the string is empty or only whitespace.
 */
using System;

namespace Utils
{
    /// <summary>
    /// Used for asserting predefined conditions and throwing exceptions if they arent satified
    /// </summary>
    public static class Guard
    {
        public static class Argument
        {
            public static void NotNull<T> (T arg, string argumentName) where T : class
            {
                if(arg == null)
                {
                    throw new ArgumentNullException(argumentName);
                }
            }

            public static void StringIsNotNullOrWhitespace(string arg, string argumentName)
            {
                Argument.NotNull(arg, argumentName);
                if(String.IsNullOrWhiteSpace(arg))
                {
                    // The message embeds the argument's value as is after the equals sign.
                    throw new ArgumentException(String.Format("Argument can't be null nor contains only whitespace characters: {0} = {1}", argumentName, arg), argumentName);
                }
            }
        }
    }
}
