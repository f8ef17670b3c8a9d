/*
 * Fetches the banner list from a JSON endpoint, downloads each listed image through
 * Banner.Download into a local store folder, and sorts the results into one title banner and a
 * list of rotating banners. Init must run before Load, because Download builds its file paths from
 * the static BannersStorePath that Init sets. Load blocks the calling thread until the endpoint
 * answers. After that, GetBanners and GetTitleBanner hand out the collected results.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;

namespace InfoBanners
{
    public class Banners
    {
        /// <summary>
        /// Rotating banners in response order; it stays empty when the status is not ok or when
        /// every download fails.
        /// </summary>
        private List<Banner> m_banners = new List<Banner>();
        /// <summary>
        /// Stays null unless some record has title equal to 1; when several records do, the last
        /// one wins.
        /// </summary>
        private Banner m_title_banner;
        /// <summary>
        /// Static so Banner.Download can reach it without an instance; only Init sets it, so it is
        /// null before the first Init call.
        /// </summary>
        public static string BannersStorePath
        {
            get;
            private set;
        }

        public void Load(string bannersGetApiLink)
        {
            string responseBannersData = "";
            WebRequest request = null;
            WebResponse response = null;
            bool goodResponse = false;
            int attemptCount = 5;

            // Retries without a limit: each failure waits 1 s, and every fifth consecutive failure
            // waits 60 s and restarts the count, so the waits run 1, 1, 1, 1, 60 seconds and then
            // repeat. Each attempt creates a new request, because one that got an error answer
            // only throws that answer again.
            while (!goodResponse)
            {
                request = WebRequest.Create(bannersGetApiLink);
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
                            responseBannersData = sr.ReadToEnd();
                        }
                    }
                }
                response.Close();
            }
            request.Abort();
            GC.Collect();
            try
            {
                // An empty body leaves both collections untouched. Any parse problem, including a
                // missing key (GetValue returns null, so ToString throws), is rethrown below as a
                // plain Exception that carries only the inner message.
                if (!string.IsNullOrEmpty(responseBannersData))
                {
					JObject responseManager = JObject.Parse(responseBannersData);
					string statusGet = responseManager.GetValue("status").ToString();
					if (statusGet == "ok")
					{
					  string jsonData = responseManager.SelectToken("data").ToString();
					  JArray bannersResponseArray = JArray.Parse(jsonData);
					  foreach (var bannerRecord in bannersResponseArray.Children<JObject>())
					  {
						string bannerFileLink = bannerRecord.GetValue("file").ToString();
						if (!string.IsNullOrEmpty(bannerFileLink))
						{
						  Banner banner = Banner.Download(bannerFileLink);
						  if (banner != null)
						  {
							string bannerClickLink = bannerRecord.GetValue("link").ToString();
							if (!string.IsNullOrEmpty(bannerClickLink))
							  banner.SetClickLink(bannerClickLink);
							// Title is compared as text, so only a value that prints as 1 counts;
							// a record with any other value goes into the rotation.
							if (bannerRecord.GetValue("title").ToString() == "1")
							  m_title_banner = banner;
							else
							  m_banners.Add(banner);
						  }
						}
					  }
					}
                }
            }
            catch (Exception exp)
            {
                throw new Exception("Error parsing JSON from banners API with message \"" + exp.Message + "\"");
            }
        }

        public void Init(string storePath)
        {
            BannersStorePath = storePath;

            if (!Directory.Exists(storePath))
                Directory.CreateDirectory(storePath);
        }

        public List<Banner> GetBanners()
        {
            return m_banners;
        }

        public Banner GetTitleBanner()
        {
            return m_title_banner;
        }
    }
}
