/*
 * Checks EnumLib.ParseEnum: by name it ignores case and throws for unknown or null names, by int
 * it keeps an undefined 7, and from an enum value it returns the number, with Submitted giving 2.
 */
using System;
using EvvaTra.MyEnums;
using Xunit;

namespace CalmeVia.Tests
{
    public class EnumLibTests
    {
        [Fact]
        public void ParseEnumByNameIgnoresCaseAndRefusesUnknownNames()
        {
            Assert.Equal(enOrderState.Submitted, EnumLib.ParseEnum<enOrderState>("submitted"));
            Assert.Throws<ArgumentException>(() => EnumLib.ParseEnum<enOrderState>("Cooking"));
            Assert.Throws<ArgumentNullException>(() => EnumLib.ParseEnum<enOrderState>((string)null));
        }

        [Fact]
        public void ParseEnumByNumberKeepsUndefinedValuesAndGivesTheNumberBack()
        {
            Assert.Equal(7, (int)EnumLib.ParseEnum<enOrderState>(7));
            Assert.Equal(2, EnumLib.ParseEnum(enOrderState.Submitted));
        }
    }
}
