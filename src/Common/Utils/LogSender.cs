/*
 * Queues log lines that Logger marks for sending and delivers them to the vendor's log endpoint.
 * AddMessage only queues, so logging never waits on the network; MessageLoop calls SendQueued
 * from its own thread. A line leaves the queue only after the server took it, so lines that met a
 * failure wait for the next delivery.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace Common.Utils
{
    public class LogSender
    {
        private const string LOG_URL = "http://license-server.example/actions.php?mode=log";

        private readonly ConcurrentQueue<KeyValuePair<string, string>> messages = new ConcurrentQueue<KeyValuePair<string, string>>();
        private readonly object send_lock = new object();

        public static LogSender Instance { get; } = new LogSender();

        public void AddMessage(string message, string category)
        {
            messages.Enqueue(new KeyValuePair<string, string>(category, message));
        }

        /// <summary>
        /// Posts the queued lines one by one and stops at the first failure, which is swallowed.
        /// </summary>
        public void SendQueued()
        {
            lock (send_lock)
            {
                while (messages.TryPeek(out var line))
                {
                    try
                    {
                        using (WebClient client = new WebClient())
                        {
                            client.UploadString(LOG_URL, JsonConvert.SerializeObject(new { type = "log", category = line.Key, message = line.Value }));
                        }
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    messages.TryDequeue(out line);
                }
            }
        }
    }
}
