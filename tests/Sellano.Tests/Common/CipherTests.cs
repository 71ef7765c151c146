/*
 * Checks that SimpleCipher from CipherFactory decrypts what it encrypted, including non-ASCII
 * text, ';' and '='. A cipher for a different user name encrypts the same text differently.
 */
using Sellano.Common;
using Xunit;

namespace Sellano.Tests.Common
{
    public class CipherTests
    {
        [Fact]
        public void SimpleCipherRoundTripsAndDependsOnTheUserName()
        {
            string secret = "pässword;=1";
            string encrypted = CipherFactory.Create("SimpleCipher", "alice").Encrypt(secret);
            Assert.NotEqual(secret, encrypted);
            Assert.Equal(secret, CipherFactory.Create("SimpleCipher", "alice").Decrypt(encrypted));
            Assert.NotEqual(encrypted, CipherFactory.Create("SimpleCipher", "bob").Encrypt(secret));
        }
    }
}
