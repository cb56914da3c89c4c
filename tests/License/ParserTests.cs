/*
 * Feeds Parser.Check two malformed license keys and asserts that each one is rejected.
 */
using BELTETO.License;
using Xunit;

namespace MC7_DB_ASST.Tests.License
{
    // licence: 鍵の形式と検査コードの照合 (正しい鍵はここでも他でも作らない)
    public class ParserTests
    {
        // Check の拒否の分岐ごとに一つ: 長さが24でない鍵、検査コードが合わない鍵
        // (検査コードは16進の数字だけなので、"ZZZZZZ" はどの本体とも合わない)
        [Theory]
        [InlineData("ABC-123")]
        [InlineData("MDA001ABC-XYZ24C012ZZZZZZ")]
        public void Check_RefusesKey(string key)
        {
            // Only isValid in Check's result is asserted; "MDA", 1 and null stay the same for both
            // keys.
            Assert.False(Parser.Check(key, "MDA", 1, null).isValid);
        }
    }
}
