/*
 * Checks the two outgoing report paths against a loopback server. StatusSender posts a JSON status
 * report to /actions.php?mode=status after Init and Uid are set. LogSender queues log lines, and
 * MessageLoop delivers them when stopped. The last test shows that a failed delivery throws
 * nothing and that the line stays queued in the shared LogSender until a later loop with a
 * reachable server sends it.
 */
using System.Linq;
using ClubGGGui.Utils;
using Common.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ClubGGConverter.Tests
{
    [Collection("Loopback")]
    public class ReportsTests
    {
        [Fact]
        public void StatusReportsCarryTheirFields()
        {
            using (LoopbackServer server = new LoopbackServer(200, "ok"))
            using (LoopbackServer.ProxyTo(server.Port))
            {
                // Init and Uid must be set before the reports, because every report carries hwid,
                // soft, version and uid.
                StatusSender.Instance.Init("HWID", 93, "1.0.0.0");
                StatusSender.Instance.Uid = 7;
                StatusSender.Instance.SendReportImpl(StatusSender.Status.OPEN);
                StatusSender.Instance.SendReportImpl(StatusSender.Status.CHECK);
                StatusSender.Instance.SendReportImpl(StatusSender.Status.CLOSE);

                var reports = server.Requests.ToArray();
                // The reports arrive in call order, so each SendReportImpl call has finished its
                // request before returning.
                Assert.Equal(new[] { "OPEN", "CHECK", "CLOSE" }, reports.Select(r => (string)JObject.Parse(r.Body)["status"]));
                JObject report = JObject.Parse(reports[0].Body);
                Assert.Equal("/actions.php?mode=status", reports[0].Path);
                Assert.Equal("HWID", (string)report["hwid"]);
                Assert.Equal(93, (int)report["soft"]);
                Assert.Equal("1.0.0.0", (string)report["version"]);
                Assert.Equal(7, (int)report["uid"]);
            }
        }

        [Fact]
        public void StoppingTheLoopDeliversQueuedLogLines()
        {
            using (LoopbackServer server = new LoopbackServer(200, "ok"))
            using (LoopbackServer.ProxyTo(server.Port))
            {
                MessageLoop.Start();
                LogSender.Instance.AddMessage("log folder is large", "Diagnostics");
                MessageLoop.Stop();
                // The second Stop is expected to do nothing and to throw nothing.
                MessageLoop.Stop();

                var line = server.Requests.Select(r => JObject.Parse(r.Body)).Single(body => (string)body["message"] == "log folder is large");
                Assert.Equal("Diagnostics", (string)line["category"]);
            }
        }

        [Fact]
        public void MissingServerThrowsNothingAndTheLineWaitsForTheNextDelivery()
        {
            using (LoopbackServer.ProxyTo(LoopbackServer.FreePort()))
            {
                // With nothing listening, neither the status report nor the log delivery may
                // throw.
                StatusSender.Instance.SendReportImpl(StatusSender.Status.CLOSE);
                MessageLoop.Start();
                LogSender.Instance.AddMessage("nobody listens", "Diagnostics");
                MessageLoop.Stop();
            }

            using (LoopbackServer server = new LoopbackServer(200, "ok"))
            using (LoopbackServer.ProxyTo(server.Port))
            {
                MessageLoop.Start();
                // Only a start and stop happen here, so the line found below must be the one left
                // over from the failed run.
                MessageLoop.Stop();

                Assert.Contains(server.Requests, r => (string)JObject.Parse(r.Body)["message"] == "nobody listens");
            }
        }
    }
}
