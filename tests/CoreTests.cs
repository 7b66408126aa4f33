using BravatoHelper.Core.Helper;
using Xunit;

namespace BravatoHelper.Tests
{
    public class CoreTests
    {
        [Fact]
        public void EncryptedLineDecryptsToItself()
        {
            var e = new Encrypter("x");
            string s = e.Encrypt("a|60|b\nc");
            Assert.DoesNotContain("\n", s);
            Assert.Equal("a|60|b\nc", e.Decrypt(s));
        }
    }
}
