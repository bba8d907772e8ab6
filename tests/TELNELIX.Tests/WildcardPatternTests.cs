/*
 * Checks that a compiled WildcardPattern matches whole values ignoring case, with braces marking
 * the wildcard part. Inside braces, % is any run, _ one character, [..] a set, | separates
 * alternatives and \ escapes. Invalid patterns leave one error message, and a pattern must be
 * compiled exactly once before matching.
 */
using System;
using TELNELIX.Configuration;
using TELNELIX.DrawingValidation.Configuration;
using Xunit;

namespace TELNELIX.Tests
{
    public class WildcardPatternTests
    {
        /// <summary>
        /// For layer names, the characters forbidden in layer names are registered before
        /// compiling, so a pattern using them records an error.
        /// </summary>
        private static WildcardPattern Compiled(string text, bool layerName = false)
        {
            var pattern = new WildcardPattern(text);
            if (layerName)
                pattern.SetInvalidLiteralsInPattern(ConfigValidator<DrawingValidationConfig, EntityValidationRule>.InvalidLayerNameChars, null);
            pattern.ValidateAndCompile();
            return pattern;
        }

        [Theory]
        [InlineData("Walls", "WALLS", "Walls2")]
        [InlineData("A{%}", "Abc", "bA")]
        [InlineData("A{_}C", "ABC", "ABBC")]
        [InlineData("L{[0-9]}", "L5", "LX")]
        [InlineData("{A%|B_}", "Axyz", "Bxy")]
        [InlineData("a.{%}", "a.b", "axb")]
        [InlineData(@"{A%\_}", "AB_", "ABC")]
        public void FormsMatchWholeValuesIgnoringCase(string text, string matching, string notMatching)
        {
            var pattern = Compiled(text);

            Assert.Empty(pattern.Errors);
            Assert.True(pattern.IsMatch(matching));
            Assert.False(pattern.IsMatch(notMatching));
        }

        /// <summary>
        /// Expected message prefixes: an unknown form and a reversed set break the pattern rules,
        /// and forbidden characters get separate messages for literal text and for wildcard text.
        /// </summary>
        [Theory]
        [InlineData("{abc}", false, "Reikšmės šablonas \"abc\" neatitinka reikšmės šablono taisyklių")]
        [InlineData("{[z-a]}", false, "Reikšmės šablonas \"[z-a]\" neatitinka reikšmės šablono taisyklių (")]
        [InlineData("A<B", true, "Reikšmėje yra šie draudžiami simboliai: <")]
        [InlineData("{A%}:", true, "Reikšmės šablone yra šie reikšmėje draudžiami simboliai: :")]
        public void InvalidPatternsReportErrors(string text, bool layerName, string error)
        {
            var pattern = Compiled(text, layerName);

            Assert.StartsWith(error, Assert.Single(pattern.Errors));
        }

        [Fact]
        public void APatternIsCompiledOnceAndBeforeUse()
        {
            // Only the empty pattern matches without compiling; other patterns throw
            // InvalidOperationException when used uncompiled or compiled twice.
            Assert.True(new WildcardPattern(string.Empty).IsMatch("anything"));
            Assert.Throws<InvalidOperationException>(() => new WildcardPattern("A{%}").IsMatch("Ab"));
            Assert.Throws<InvalidOperationException>(() => Compiled("A{%}").ValidateAndCompile());
        }
    }
}
