/*
 * Tests for ArmaGenericType and ArmaArray. They check how a value's type is detected from the
 * game's text and parsed into .NET values, and how game text is built from .NET values regardless
 * of the thread's culture. They also cover nil detection, and building and splitting flat, mixed,
 * empty and nested arrays.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using ArmaLibToNet;
using Xunit;

namespace Tests
{
    public class ArmaLibToNetTests
    {
        [Fact]
        public void GenericTypesAreDetectedAndParsed()
        {
            Assert.Equal(ArmaGenericType.ArmaType.Array, new ArmaGenericType("[1, 2]").GetArmaType());
            Assert.Equal(ArmaGenericType.ArmaType.Code, new ArmaGenericType("{hint 'a'}").GetArmaType());
            Assert.Equal(ArmaGenericType.ArmaType.String, new ArmaGenericType("\"abc\"").GetArmaType());
            Assert.Equal(ArmaGenericType.ArmaType.Boolean, new ArmaGenericType("TRUE").GetArmaType());
            Assert.Equal(ArmaGenericType.ArmaType.Number, new ArmaGenericType("12").GetArmaType());
            // Text in none of the forms above is expected to come back as Object.
            Assert.Equal(ArmaGenericType.ArmaType.Object, new ArmaGenericType("B 1-1-A:1").GetArmaType());

            Assert.Equal(1.5, new ArmaGenericType("1.5").ParseNumber());
            Assert.Equal("abc", new ArmaGenericType("\"abc\"").ParseString());
            Assert.Equal("hint 'a'", new ArmaGenericType("{hint 'a'}").ParseCode());
            Assert.True(new ArmaGenericType("TRUE").ParseBoolean());
            // A double becomes game text with a dot and no trailing zeros.
            Assert.Equal("1.5", new ArmaGenericType(1.5).GetData());
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma. The test expects the dot anyway, and
            // the finally block restores the thread's culture so later tests are unaffected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("1.5", new ArmaGenericType(1.5, ArmaGenericType.ArmaType.Number).GetData());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // This text is expected to count as nil, while empty text is not.
            Assert.True(new ArmaGenericType("scalar bool array string 0xe0ffffef").IsNil);
            Assert.False(new ArmaGenericType("").IsNil);
            // Text that is not a number throws ArmaLibException instead of yielding a default.
            Assert.Throws<ArmaLibException>(() => new ArmaGenericType("abc").ParseNumber());
        }

        [Fact]
        public void ArraysAreBuiltFromNetArraysAndParsedBack()
        {
            ArmaArray numbers = new ArmaArray(new double[] { 1.5, 2 });
            // Elements are joined with a comma and a space, and 2 is written without decimals.
            Assert.Equal("[1.5, 2]", numbers.GetData());
            Assert.Equal(new double[] { 1.5, 2 }, numbers.ParseNumberArray());
            Assert.Equal(ArmaArray.ArmaArrayType.Numbers, numbers.GetArrayArmaType());

            // Wrapping a double[] as an Array-typed generic value gives the same text as
            // ArmaArray.
            Assert.Equal("[1.5, 2]", new ArmaGenericType(new double[] { 1.5, 2 }, ArmaGenericType.ArmaType.Array).GetData());
            Assert.Equal(new[] { "a", "b" }, new ArmaArray(new[] { "a", "b" }).ParseStringArray());

            ArmaArray booleans = new ArmaArray(new bool[] { true, false });
            // Booleans are written in lower case, while parsing also accepts the game's "TRUE"
            // above.
            Assert.Equal("[true, false]", booleans.GetData());
            Assert.Equal(new bool[] { true, false }, booleans.ParseBooleanArray());

            ArmaArray mixed = new ArmaArray(new ArmaGenericType[] {
                new ArmaGenericType("a", ArmaGenericType.ArmaType.String),
                new ArmaGenericType("hint 'a'", ArmaGenericType.ArmaType.Code),
                new ArmaGenericType(true) });
            // Strings are quoted and code is wrapped in braces.
            Assert.Equal("[\"a\", {hint 'a'}, true]", mixed.GetData());
            Assert.Equal(ArmaArray.ArmaArrayType.Mixed, mixed.GetArrayArmaType());
            // Values made from the game's text keep their type: numbers and arrays are not quoted.
            Assert.Equal("[5, [1, 2]]", new ArmaArray(new[] { new ArmaGenericType("5"), new ArmaGenericType(new ArmaArray(new double[] { 1, 2 })) }).GetData());

            // An empty array writes as "[]" from either constructor and parses to no elements, but
            // its element type is reported as Arrays.
            ArmaArray empty = new ArmaArray(new double[0]);
            Assert.Equal("[]", empty.GetData());
            Assert.Equal("[]", new ArmaArray(new ArmaGenericType[0]).GetData());
            Assert.Empty(empty.ParseNumberArray());
            Assert.Equal(ArmaArray.ArmaArrayType.Arrays, empty.GetArrayArmaType());
        }

        [Fact]
        public void NestedArraysSplitAtTheOuterLevel()
        {
            ArmaArray nested = new ArmaArray(new ArmaArray[] { new ArmaArray(new double[] { 1, 2 }), new ArmaArray(new bool[] { true }) });
            // Commas inside the inner arrays must not split the outer one.
            Assert.Equal("[[1, 2], [true]]", nested.GetData());
            Assert.Equal(ArmaArray.ArmaArrayType.Arrays, nested.GetArrayArmaType());

            ArmaArray[] inner = nested.ParseArrayOfArrays();
            Assert.Equal(2, inner.Length);
            Assert.Equal(new double[] { 1, 2 }, inner[0].ParseNumberArray());
            Assert.Equal(ArmaArray.ArmaArrayType.Booleans, inner[1].GetArrayArmaType());
            // Assert.Throws needs exactly System.Exception, so a flat number array must fail with
            // that type, not a subclass.
            Assert.Throws<System.Exception>(() => new ArmaArray("[1, 2]").ParseArrayOfArrays());

            // The outer array holds 201 copies of the same inner array, and both ways of splitting
            // must return every one of them.
            ArmaArray many = new ArmaArray(Enumerable.Repeat(new ArmaArray(new double[] { 1 }), 201).ToArray());
            Assert.Equal(201, many.ParseArrayOfArrays().Length);
            Assert.Equal(201, many.ParseMixedArray().Length);
        }
    }
}
