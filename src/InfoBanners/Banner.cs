/*
 * Represents one banner image already stored on disk, plus the optional link opened on click.
 * Download maps an image link to a file in Banners.BannersStorePath. It reuses that file if it
 * exists or fetches it otherwise, and returns a Banner, or null after repeated download failures.
 */
using System;
using System.IO;
using System.Net;

namespace InfoBanners
{
    public class Banner
    {
        private string m_storedFileName;
        private string m_clickLink;

        /// <summary>
        /// Refuses paths that do not exist, so every Banner instance points at a file that was
        /// present when it was built.
        /// </summary>
        public Banner(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Banner constructor - File not found \"" + fileName + "\"", fileName);
            m_storedFileName = fileName;
        }

        public static Banner Download(string fileLink)
        {
            string fileName;

            try
            {
                Uri uri = new Uri(fileLink);
                // Only the last path segment is kept, e.g. a link whose path is /img/a.png is
                // stored as a.png, so two links ending in the same name share one cached file.
                fileName = Path.GetFileName(uri.LocalPath);
            }
            catch (Exception exp)
            {
                throw new Exception("Error parsing file name from banner \"" + fileLink + "\"", exp);
            }
            
            string fullFilePath = Path.Combine(Banners.BannersStorePath, fileName);
            // An existing file counts as cached and is not downloaded again.
            if (!File.Exists(fullFilePath))
            {
                bool goodDownload = false;
                int attemptCount = 5;
                // Up to five attempts 100 ms apart; after the fifth failure null is returned,
                // which Banners.Load treats as a signal to skip this record.
                while (!goodDownload && attemptCount > 0)
                {
                    try
                    {
                        using (WebClient client = new WebClient())
                        {
                            client.DownloadFile(fileLink, fullFilePath);
                            goodDownload = true;
                        }
                    }
                    catch (Exception)
                    {
                        attemptCount--;
                        if(attemptCount != 0)
                            System.Threading.Thread.Sleep(100);
                        else
                            return null;
                    }
                }			
            }
            return new Banner(fullFilePath);
        }

        public void SetClickLink(string link)
        {
            m_clickLink = link;
        }

        public string GetClickLink()
        {
            return m_clickLink;
        }

        public string GetFileName()
        {
            return m_storedFileName;
        }
    }
}
