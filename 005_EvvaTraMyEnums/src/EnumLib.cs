/*
 * Converts between enums and strings or ints: a name parses case-insensitively, an int becomes the
 * enum, and an enum goes back to its int.
 */
using System;

namespace EvvaTra.MyEnums
{
    public static class EnumLib
    {
        public static T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, ignoreCase: true);
        }

        public static T ParseEnum<T>(int value)
        {
            // Enum.ToObject does not check the number, so an undefined value comes back as is; for
            // example, 0 for a 1-based enum.
            return (T)Enum.ToObject(typeof(T), value);
        }

        public static int ParseEnum<T>(T value)
        {
            return (int)Enum.ToObject(typeof(T), value);
        }

    }

}
