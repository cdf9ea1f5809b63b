/*
 * Tests DigestAuthenticationHelper and IonDigestAuthenticationModule without any network traffic.
 * Requests are only created, never sent. The tests cover the RFC 2617 example response, how Decode
 * picks among several challenges, parsing and printing algorithm names, and hashes of known
 * inputs. They also cover the realm check, and the path in which Authenticate answers a challenge
 * and PreAuthenticate later reuses it with a higher nonce count.
 */
using System.Collections.Specialized;
using System.Net;
using IonConfigTool.Authentication;
using Xunit;

namespace IonConfigTool.Tests
{
    public class DigestTests
    {
        // The example of RFC 2617, section 3.5.
        private const string Realm = "testrealm@host.com";
        private const string Nonce = "dcd98b7102dd2f0e8b11d0f600bfb0c093";
        /// <summary>
        /// The challenge offers both auth and auth-int; the module is expected to answer with auth.
        /// </summary>
        private const string Challenge = "Digest realm=\"" + Realm + "\", qop=\"auth,auth-int\", nonce=\"" + Nonce + "\", opaque=\"5ccc069c403ebaf9f0171e9517f40e41\"";

        [Fact]
        public void EncryptGivesTheRfc2617Response()
        {
            // Argument order is realm, user, password, method, uri, qop, nonce, nc, cnonce,
            // algorithm.
            Assert.Equal("6629fae49393a05397450978507c4ef1", DigestAuthenticationHelper.Encrypt(
                Realm, "Mufasa", "Circle Of Life", "GET", "/dir/index.html", "auth", Nonce, "00000001", "0a4f113b", DigestAlgorithm.MD5));
        }

        [Fact]
        public void DecodeSkipsBasicAndTakesTheStrongestDigestChallenge()
        {
            // A Basic challenge is skipped. Among the Digest ones, SHA-256 wins over MD5, and the
            // one with the unknown algorithm FOO is not chosen at all.
            NameValueCollection fields = DigestAuthenticationHelper.Decode(
                "Basic realm=\"basic\", Digest realm=\"r\", nonce=\"md5\", algorithm=MD5, " +
                "Digest realm=\"r\", nonce=\"sha\", qop=\"auth\", algorithm=SHA-256, Digest realm=\"r\", nonce=\"odd\", algorithm=FOO");

            Assert.Equal("sha", fields["nonce"]);
            Assert.Equal("auth", fields["qop"]);
            // With no Digest challenge at all, Decode gives null instead of an empty collection.
            Assert.Null(DigestAuthenticationHelper.Decode("Basic realm=\"basic\""));
        }

        [Fact]
        public void AlgorithmNamesParseAndPrint()
        {
            // Case and a -sess suffix are ignored. A blank name gives MD5 even when another
            // default is passed, while an unknown name gives that default. SHA-512/256 prints with
            // a hyphen, and Invalid prints as an empty string.
            Assert.Equal(DigestAlgorithm.SHA256, DigestAuthenticationHelper.ParseAlgorithm("sha-256-sess"));
            Assert.Equal(DigestAlgorithm.SHA512_256, DigestAuthenticationHelper.ParseAlgorithm("SHA-512/256"));
            Assert.Equal(DigestAlgorithm.MD5, DigestAuthenticationHelper.ParseAlgorithm(" ", DigestAlgorithm.SHA1));
            Assert.Equal(DigestAlgorithm.SHA1, DigestAuthenticationHelper.ParseAlgorithm("FOO", DigestAlgorithm.SHA1));
            Assert.Equal("SHA-512-256", DigestAuthenticationHelper.AlgorithmToString(DigestAlgorithm.SHA512_256));
            Assert.Equal(string.Empty, DigestAuthenticationHelper.AlgorithmToString(DigestAlgorithm.Invalid));
        }

        [Theory]
        [InlineData(DigestAlgorithm.MD5, "900150983cd24fb0d6963f7d28e17f72")]
        [InlineData(DigestAlgorithm.SHA1, "a9993e364706816aba3e25717850c26c9cd0d89d")]
        [InlineData(DigestAlgorithm.SHA256, "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad")]
        [InlineData(DigestAlgorithm.SHA512, "ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f")]
        [InlineData(DigestAlgorithm.SHA512_256, "53048e2681941ef99b2e29b76b4c7dabe4c2d0c634fc6d46e0e2f13107e7af23")]
        public void ComputeHashOfAbc(DigestAlgorithm algorithm, string expected)
        {
            // The expected values are the standard digests of "abc" for each algorithm.
            Assert.Equal(expected, DigestAuthenticationHelper.ComputeHash("abc", algorithm));
        }

        [Fact]
        public void Sha512_256SpansBlocks()
        {
            // FIPS 180-4's two-block example message.
            Assert.Equal("3928e184fb8690f840da3988121d31be65cb9d3ef83ee6146feac861e19b563a", DigestAuthenticationHelper.ComputeHash(
                "abcdefghbcdefghicdefghijdefghijkefghijklfghijklmghijklmnhijklmnoijklmnopjklmnopqklmnopqrlmnopqrsmnopqrstnopqrstu", DigestAlgorithm.SHA512_256));
        }

        [Fact]
        public void CheckChallengeMatchesTheRealm()
        {
            // The realm compares without case, an empty domain accepts any realm, and a challenge
            // without a realm is refused even with an empty domain.
            Assert.True(IonDigestAuthenticationModule.CheckChallenge(Challenge, "TESTREALM@HOST.COM"));
            Assert.True(IonDigestAuthenticationModule.CheckChallenge(Challenge, ""));
            Assert.False(IonDigestAuthenticationModule.CheckChallenge(Challenge, "other"));
            Assert.False(IonDigestAuthenticationModule.CheckChallenge("Digest nonce=\"n\"", ""));
        }

        [Fact]
        public void AuthenticateAnswersTheChallengeAndCachesItForPreAuthentication()
        {
            IonDigestAuthenticationModule module = new IonDigestAuthenticationModule();
            WebRequest request = WebRequest.Create("http://device.invalid/dir/index.html");
            NetworkCredential credential = new NetworkCredential("Mufasa", "Circle Of Life", Realm);
            // A new module has no cached challenge, so PreAuthenticate has nothing to answer with.
            Assert.Null(module.PreAuthenticate(request, credential));

            // The Authorization message is read back with the same Decode used for challenges.
            NameValueCollection answer = DigestAuthenticationHelper.Decode(module.Authenticate(Challenge, request, credential).Message);

            Assert.Equal("00000001", answer["nc"]);
            // The response is recomputed with the cnonce the module chose. It can only match if
            // the module used qop auth and nc 00000001.
            Assert.Equal(DigestAuthenticationHelper.Encrypt(Realm, "Mufasa", "Circle Of Life", "GET", "/dir/index.html", "auth", Nonce, "00000001", answer["cnonce"], DigestAlgorithm.MD5),
                answer["response"]);
            // PreAuthenticate reuses the challenge cached by Authenticate and raises the nonce
            // count by one, from 00000001 to 00000002.
            Assert.Equal("00000002", DigestAuthenticationHelper.Decode(module.PreAuthenticate(request, credential).Message)["nc"]);
        }

        [Theory]
        [InlineData("Digest realm=\"r\", nonce=\"n\", algorithm=FOO", "")]
        [InlineData("Digest realm=\"r\", nonce=\"n\", qop=\"auth-int\"", "")]
        [InlineData("Digest realm=\"r\", nonce=\"n\"", "other")]
        public void AuthenticateGivesNoAuthorizationItCannotMake(string challenge, string domain)
        {
            WebRequest request = WebRequest.Create("http://device.invalid/");
            // Each case gives null: an unknown algorithm, a qop offering only auth-int, and a
            // credential domain that differs from the realm.
            Assert.Null(new IonDigestAuthenticationModule().Authenticate(challenge, request, new NetworkCredential("user", "password", domain)));
        }
    }
}
