/*
 * Reports the converter's life to the vendor's server: OPEN when the main window is built, CHECK
 * after the licence check and CLOSE when the window closes. Each report is one POST of a JSON object
 * with the status, hardware id, program id, version and uid to the licence server's host. A failed
 * report is dropped without an error, because CLOSE is sent just before the process exits.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace ClubGGGui.Utils
{
    public class StatusSender
    {
        public enum Status
        {
            OPEN,
            CHECK,
            CLOSE
        }

        private const string STATUS_URL = "http://license-server.example/actions.php?mode=status";

        private string _hwid = "";
        private int _softId;
        private string _version = "";

        public static StatusSender Instance { get; } = new StatusSender();

        public int Uid { get; set; }

        public void Init(string hwid, int softId, string version)
        {
            _hwid = hwid;
            _softId = softId;
            _version = version;
        }

        public void SendReportImpl(Status status)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.UploadString(STATUS_URL, JsonConvert.SerializeObject(new { type = "status_report", status = status.ToString(), hwid = _hwid, soft = _softId, version = _version, uid = Uid }));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
