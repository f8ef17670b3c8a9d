/*
 * Holds the support contact links (telegram, mail, online chat) fetched from an info endpoint.
 * Callers reach the single, lazily created instance through Instance, call Init to download and
 * parse the JSON, and then read the links through the getters. Init blocks until the endpoint
 * answers, using the same retry pattern as the banner loader. Until Init finishes, every getter
 * returns an empty string.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace InfoBanners
{
    public class LinkLoader
    {
        private string m_telegram_link = "";
        private string m_mail_link = "";
        private string m_online_chat_link = "";

        /// <summary>
        /// Created on the first access to Instance and kept for the life of the process.
        /// </summary>
        private static LinkLoader instance = null;

        private static LinkLoader GetInstance()
        {
            if (instance == null)
                instance = new LinkLoader();
            return instance;
        }

        public static LinkLoader Instance
        {
            get
            {
                return GetInstance();
            }
        }

        private void SetTelegramLink(string telegramLink)
        {
            m_telegram_link = telegramLink;
        }

        private void SetMailLink(string mailLink)
        {
            m_mail_link = mailLink;
        }

        private void SetOnlineChatLink(string onlineChatLink)
        {
            m_online_chat_link = onlineChatLink;
        }

        public string GetTelegramLink()
        {
            return m_telegram_link;
        }

        public string GetMailLink()
        {
            return m_mail_link;
        }

        public string GetOnlineChatLink()
        {
            return m_online_chat_link;
        }

        private const string INFO_API_LINK = "https://old.raldador.com/api.php?mode=info_crm_ui&do=getInfo&key=YOUR_API_KEY";

        public void Init()
        {
            string responseInfoData = string.Empty;
            WebRequest request = null;
            WebResponse response = null;
            bool goodResponse = false;
            int attemptCount = 5;

            // No attempt limit: each failure waits 1 s, and every fifth consecutive failure waits
            // 60 s before the count restarts. Each attempt creates a new request, because one that
            // got an error answer only throws that answer again.
            while (!goodResponse)
            {
                request = WebRequest.Create(INFO_API_LINK);
                try
                {
                    response = request.GetResponse();
                    goodResponse = true;
                }
                catch (Exception)
                {
                    attemptCount = attemptCount - 1;
                    if (attemptCount == 0)
                    {
                        Thread.Sleep(60000);
                        attemptCount = 5;
                    }
                    else
                        Thread.Sleep(1000);
                }
            }

            if (response != null)
            {
                using (Stream stream = response.GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            responseInfoData = sr.ReadToEnd();
                        }
                    }
                }
                response.Close();
            }
            request.Abort();
            GC.Collect();
            try
            {
                // Unlike the banner loader, no status field is checked; only the data array is
                // read.
                if (!string.IsNullOrEmpty(responseInfoData))
                {
                    JObject responseManager = JObject.Parse(responseInfoData);
                    string jsonData = responseManager.SelectToken("data").ToString();
                    JArray infoResponseArray = JArray.Parse(jsonData);
                    // Each object in data may carry any mix of keys, and recognised keys overwrite
                    // the stored link, so if two records both have mail, the later one wins.
                    foreach (var infoRecord in infoResponseArray.Children<JObject>())
                    {
                        foreach (JProperty property in infoRecord.Properties())
                        {
                            string name = property.Name;
                            string value = property.Value.ToString();

                            // Unknown property names are ignored, and a value is stored as its
                            // JSON text even when it is empty.
                            if (name == "telegram")
                            {
                                SetTelegramLink(value);
                            }
                            else if (name == "mail")
                            {
                                SetMailLink(value);
                            }
                            else if (name == "online_chat")
                            {
                                SetOnlineChatLink(value);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Any parse failure, including a missing data token, is rethrown as a plain
                // Exception with only the inner message; links set before the failure keep their
                // values.
                throw new Exception("Error parsing JSON from banners API with message \"" + exp.Message + "\"");
            }
        }
    }
}
