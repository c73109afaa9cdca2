/*
 * Checks that JSONNode.Parse and ToString round-trip JSON text, escapes included, and that
 * malformed input throws FormatException.
 */
using System;
using SimpleJSON;
using Xunit;

namespace CymeTro.Tests
{
    public class JsonTests
    {
        [Fact]
        public void ParseAndToStringRoundTripAndMalformedTextThrows()
        {
            const string text = "{\"a\":[7,-2.5,1E+21,true,false,null,{},[]],\"b\":{\"s\":\"q\\\"b\\\\s\\n\\t\\u0001é\"}}";
            Assert.Equal(text, JSONNode.Parse(text).ToString());
            // Whitespace is dropped, and the unicode and slash escapes print as plain characters.
            Assert.Equal("{\"a\":[\"A/\"]}", JSONNode.Parse(" { \"a\" : [ \"\\u0041\\/\" ] } ").ToString());

            // Each input breaks a different rule, from empty text to a leading zero or a raw
            // newline.
            foreach (var malformed in new[] { "", "{", "{\"a\":}", "[1,]", "\"abc", "tru", "01", "{} x", "\"\\x\"", "\"\n\"" })
            {
                Assert.Throws<FormatException>(() => JSONNode.Parse(malformed));
            }
        }
    }
}
