using BELTETO.License;
using Xunit;

namespace MC7_DB_ASST.Tests.License
{
    // licence: 鍵の形式と検査コードの照合 (正しい鍵はここでも他でも作らない)
    public class ParserTests
    {
        [Theory]
        [InlineData("")]
        [InlineData("ABC-123")]
        [InlineData("ABC123DEF456GHI789JKL0123")]
        public void Check_RefusesMalformedKey(string key)
        {
            Assert.False(Parser.Check(key, "MDA", 1, null).isValid);
        }

        [Fact]
        public void Check_RefusesKeyWhoseCheckCodeWasAltered()
        {
            const string body = "MDA001ABCXYZ24C012";
            const string code = "0A1B2C";
            Assert.NotEqual(code, Parser.GetCheckFlg(body));
            Assert.False(Parser.Check(body.Substring(0, 9) + "-" + body.Substring(9) + code.ToLower(), "MDA", 1, null).isValid);
        }
    }
}
