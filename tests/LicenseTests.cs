/*
 * Checks that the license check treats every answer other than a valid grant as a refusal. Each
 * test runs a loopback server, or a port with nothing listening, and routes the process's HTTP
 * through it with ProxyTo. A refusal must return false, fill ErrorInfo and leave the shared
 * validity flag below its compare value. The recorded request shows the wire shape of the check: a
 * POST to /actions.php?mode=check3 whose JSON body has exactly the properties k and d, in that
 * order.
 */
using System.Linq;
using Common.License;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ClubGGConverter.Tests
{
    /// <summary>
    /// Joins the non-parallel collection because the proxy is process-wide and
    /// LicenseResultContainer.Instance is shared.
    /// </summary>
    [Collection("Loopback")]
    public class LicenseTests
    {
        [Theory]
        [InlineData(403, "refused")]
        [InlineData(200, "an answer nobody encrypted")]
        public void AnswerOtherThanAGrantIsARefusal(int status, string body)
        {
            using (LoopbackServer server = new LoopbackServer(status, body))
            using (LoopbackServer.ProxyTo(server.Port))
            {
                CheckLicense check = new CheckLicense("ClubGGConverter", "93");

                Assert.False(check.checkLicense());
                Assert.False(string.IsNullOrEmpty(check.ErrorInfo));
                LicenseResultContainer.LicenseFlag valid = LicenseResultContainer.Instance.IsLicenseValid;
                // The test expects ResultValue to stay below CompareValue after a refusal.
                Assert.True(valid.CompareValue > valid.ResultValue);

                var request = Assert.Single(server.Requests);
                Assert.Equal("POST", request.Method);
                Assert.Equal("/actions.php?mode=check3", request.Path);
                JObject envelope = JObject.Parse(request.Body);
                Assert.Equal(new[] { "k", "d" }, envelope.Properties().Select(p => p.Name));
            }
        }

        [Fact]
        public void UnreachableServerIsARefusal()
        {
            // FreePort releases its port at once, so the proxy points at a port where nothing
            // accepts and the request fails to connect.
            using (LoopbackServer.ProxyTo(LoopbackServer.FreePort()))
            {
                CheckLicense check = new CheckLicense("ClubGGConverter", "93");

                Assert.False(check.checkLicense());
                Assert.False(string.IsNullOrEmpty(check.ErrorInfo));
            }
        }

        [Fact]
        public void EnvelopeDataDecryptsWithTheSameManager()
        {
            EncryptionManager manager = new EncryptionManager();
            JObject envelope = JObject.Parse(manager.EncryptData("{\"soft\":93}"));

            // Only the "d" property is decrypted, which shows that the payload travels there.
            Assert.Equal("{\"soft\":93}", manager.DecryptData((string)envelope["d"]));
        }
    }
}
