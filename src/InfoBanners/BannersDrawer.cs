/*
 * Drives the banner strip of the main window. The constructor builds the banner API link for a
 * program id, prepares the store folder and loads banners synchronously. Init then supplies the
 * image controls and the window. It must run before StartDrawingBanners, because the background
 * thread marshals its updates through that window's Dispatcher. The worker shows each rotating
 * banner for 60 s and records its click link as the current link, while CloseBanners, run on the
 * UI thread, stops the rotation and toggles between the title banner and an empty strip.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace InfoBanners
{
    public class BannersDrawer
    {
        private delegate void CloseBannersDelegate();

        private Banners m_banners;
        private Image m_bannersBox;
        private Image m_closeBanners;
        private Window m_mainWindow;
        private string m_apiLink = "";
        private string apiLinkTemplate = "https://old.raldador.com/api.php?mode=soft_banners_ctl_crm_ui&do=apiSoftBannersGet&soft_id=&key=YOUR_API_KEY";
        private string m_currLink = "https://raldador.com/";
        private bool m_drawingStatus = true;

        public BannersDrawer(int softId)
        {
            // Inserts the id after the empty soft_id parameter, e.g. softId 42 turns &soft_id=
            // into &soft_id=42.
            m_apiLink = apiLinkTemplate.Replace("&soft_id=", "&soft_id=" + softId.ToString());
            string currPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string storePath = Path.Combine(currPath, "BannersStore");
            m_banners = new Banners();
            m_banners.Init(storePath);
            try
            {
                // Blocks until the API responds, since Banners.Load retries without a limit; the
                // rethrow keeps only the message.
                m_banners.Load(m_apiLink);
            }
            catch (Exception exp)
            {
                throw new Exception(exp.Message);
            }
        }

        public void Init(Image bannersBox, Image closeBanners, Window mainWindow)
        {
            m_bannersBox = bannersBox;
            m_closeBanners = closeBanners;
            m_mainWindow = mainWindow;
        }

        public Banners GetBanners()
        {
            return m_banners;
        }

        public void SetCurrLink(string currLink)
        {
            m_currLink = currLink;
        }

        public string GetCurrLink()
        {		
			return m_currLink;
        }
		
        public void StartDrawingBanners()
        {
            Thread worker = new Thread(new ParameterizedThreadStart(DrawingThread));
            worker.IsBackground = true;
            worker.Start(this);
        }

        public void CloseBanners()
        {
            // The worker checks this flag only after its 60 s sleep, so rotation stops at its next
            // wake-up and sets no further image.
            m_drawingStatus = false;

            // Acts as a toggle. With an empty image box and a close control that is not hidden, it
            // shows the title banner and points the current link at it; otherwise it clears the
            // box and hides the control. This branch needs a loaded title banner.
            if (m_bannersBox.Source == null && (m_closeBanners.Visibility != Visibility.Hidden))
            {
                m_closeBanners.Visibility = Visibility.Visible;
                SetCurrLink(m_banners.GetTitleBanner().GetClickLink());
                m_bannersBox.Source = new BitmapImage(new Uri(m_banners.GetTitleBanner().GetFileName()));
            }
            else
            {
                m_bannersBox.Source = null;
                m_closeBanners.Visibility = Visibility.Hidden;
            }
        }

        public bool GetDrawingStatus()
        {
            return m_drawingStatus;
        }

        public Image GetBannersBox()
        {
            return m_bannersBox;
        }

        private void DrawingThread(object obj)
        {
            BannersDrawer bannerDrawer = (BannersDrawer)obj;
            List<Banner> banners = bannerDrawer.GetBanners().GetBanners();
            // With no rotating banners the thread runs CloseBanners once and exits; if the box is
            // still empty, that shows the title banner instead.
            if (banners.Count == 0)
            {
                bannerDrawer.CloseBannersInvoker();
                return;
            }

            int active_banner_index = 0;
            while (bannerDrawer.GetDrawingStatus())
            {
                // Wraps around: with three banners the index runs 0, 1, 2, 0 and so on.
                if (active_banner_index == banners.Count)
                    active_banner_index = 0;
                string bannerFileName = banners[active_banner_index].GetFileName();
                // The BitmapImage is created inside the dispatched lambda so that it belongs to
                // the UI thread that owns the Image control.
                bannerDrawer.m_mainWindow.Dispatcher.Invoke(new Action(() => bannerDrawer.GetBannersBox().Source = new BitmapImage(new Uri(bannerFileName))));
                bannerDrawer.SetCurrLink(banners[active_banner_index].GetClickLink());
                Thread.Sleep(60000);
                active_banner_index++;
            }
        }

        private void CloseBannersInvoker()
        {
            try
            {
                // Exceptions are swallowed, so any failure inside CloseBanners ends the worker
                // quietly.
                m_mainWindow.Dispatcher.Invoke(new CloseBannersDelegate(CloseBanners));
            }
            catch (Exception){ }
        }
    }
}
