/*
 * Runs Banners against a LoopbackServer that answers /banners with the given JSON and any other
 * path with "image " plus that path. A stored file therefore shows which URL it came from.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using InfoBanners;
using Xunit;

namespace ClubGGConverter.Tests
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel with each other.
    /// </summary>
    [Collection("Loopback")]
    public class BannersTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test starts with an empty store.
        /// </summary>
        private readonly string _store = Path.Combine(Path.GetTempPath(), "banners-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_store))
                Directory.Delete(_store, true);
        }

        /// <summary>
        /// The first unavailable requests for the list get 503.
        /// </summary>
        private static LoopbackServer ServeBanners(string answer, int unavailable = 0)
        {
            // Declared first so the handler can read server.BaseUrl and turn BASE/ into links back
            // to this server.
            LoopbackServer server = null;
            // The captured counter drops on each list request: with unavailable 1, the first gets
            // 503 and the second the JSON.
            server = new LoopbackServer(path => path != "/banners"
                ? (200, Encoding.UTF8.GetBytes("image " + path))
                : unavailable-- > 0 ? (503, new byte[0])
                : (200, Encoding.UTF8.GetBytes(answer.Replace("BASE/", server.BaseUrl))));
            return server;
        }

        private Banners Load(LoopbackServer server)
        {
            Banners banners = new Banners();
            banners.Init(_store);
            banners.Load(server.BaseUrl + "banners");
            return banners;
        }

        [Fact]
        public void OkAnswerGivesRotatingBannersInOrderAndTheTitleBanner()
        {
            const string answer = "{\"status\":\"ok\",\"data\":["
                + "{\"file\":\"BASE/img/first.png\",\"link\":\"https://one.example/\",\"title\":0},"
                + "{\"file\":\"BASE/img/title.png\",\"link\":\"https://title.example/\",\"title\":1},"
                + "{\"file\":\"BASE/img/second.png\",\"link\":\"https://two.example/\",\"title\":0}]}";
            using (LoopbackServer server = ServeBanners(answer))
            {
                Banners banners = Load(server);

                // The title:1 entry stays out of the rotating list; the other two keep their
                // order.
                Assert.Equal(new[] { "first.png", "second.png" }, banners.GetBanners().Select(b => Path.GetFileName(b.GetFileName())));
                Assert.Equal(new[] { "https://one.example/", "https://two.example/" }, banners.GetBanners().Select(b => b.GetClickLink()));
                Assert.Equal("https://title.example/", banners.GetTitleBanner().GetClickLink());
                Assert.Equal("image /img/title.png", File.ReadAllText(banners.GetTitleBanner().GetFileName()));
                // One list request plus three image downloads.
                Assert.Equal(4, server.Requests.Count);

                // A second load into the same store makes only the list request, since the images
                // are already there.
                Load(server);
                Assert.Equal(5, server.Requests.Count);
            }
        }

        [Fact]
        public void ErrorAnswerIsAskedForAgain()
        {
            using (LoopbackServer server = ServeBanners("{\"status\":\"ok\",\"data\":[{\"file\":\"BASE/img/a.png\",\"link\":\"\",\"title\":0}]}", 1))
            {
                // Run on a task so a retry that never succeeds fails after ten seconds instead of
                // hanging.
                Task<Banners> load = Task.Run(() => Load(server));

                Assert.True(load.Wait(TimeSpan.FromSeconds(10)));
                Assert.Single(load.Result.GetBanners());
            }
        }

        [Fact]
        public void StatusOtherThanOkGivesNoBanners()
        {
            using (LoopbackServer server = ServeBanners("{\"status\":\"error\",\"data\":[{\"file\":\"BASE/img/a.png\",\"link\":\"\",\"title\":1}]}"))
            {
                Banners banners = Load(server);

                Assert.Empty(banners.GetBanners());
                Assert.Null(banners.GetTitleBanner());
            }
        }

        [Fact]
        public void MalformedAnswerThrows()
        {
            // A cut-off JSON answer must throw out of Load.
            using (LoopbackServer server = ServeBanners("{\"status\":"))
            {
                Assert.ThrowsAny<Exception>(() => Load(server));
            }
        }
    }
}
