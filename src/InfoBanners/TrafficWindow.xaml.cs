/*
 * Shows a traffic page in an embedded WebView2, taking its address from the localised TRAFFIC_URL
 * resource and keeping browser data in a fixed folder under the user's local application data. As
 * in the web manual window, closing clears the browser. When the window was opened at startup,
 * closing also raises trafficShownStatusToMainWind with the user's answer about showing it again.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;

using System.Threading.Tasks;
using System.Windows.Forms;

namespace InfoBanners
{
    /// <summary>
    /// Логика взаимодействия для TrafficWindow.xaml
    /// </summary>
    public partial class TrafficWindow : Window
    {
        public delegate void TrafficShownStatusToMainWind(bool traffic_shown_status);
        public event TrafficShownStatusToMainWind trafficShownStatusToMainWind;

        /// <summary>
        /// The constructor overwrites this with the TRAFFIC_URL resource, so the initial value is
        /// never navigated to.
        /// </summary>
        private string m_link_to_traffic = "https://ru.wikipedia.org/wiki/";
        private bool m_on_startup = true;

        public TrafficWindow(int soft_id, bool on_startup)
        {
            // Read before InitializeComponent, so the address is ready before any XAML events
            // fire.
            m_link_to_traffic = Common.App.MultilanguageApp.GetCommonResourceString("TRAFFIC_URL");

            InitializeComponent();
            // Must follow InitializeComponent, which creates webBrowser1, and come before
            // Window_Loaded, because WebView2 applies CreationProperties only if they are set
            // before its core is created.
            InitializeWebView2();

            m_on_startup = on_startup;
        }
        private void OnWebViewInitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // Reports initialisation failures to the user; the await in WebBrowserStartLink then
            // fails as well and is swallowed there.
            if (!e.IsSuccess)
            {
                // Fully qualified because both System.Windows and System.Windows.Forms are
                // imported and each one defines MessageBox.
                System.Windows.Forms.MessageBox.Show("Failed to initialize WebView2: " + e.InitializationException.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }
        public void InitializeWebView2()
        {
            var props = new CoreWebView2CreationProperties();
            // A fixed user data folder lets cookies and cache persist between runs instead of
            // using the default location.
            props.UserDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "NorlaVo",
                "WebView2UserData"
            );
            webBrowser1.CreationProperties = props;

            webBrowser1.CoreWebView2InitializationCompleted += OnWebViewInitializationCompleted;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await WebBrowserStartLink(m_link_to_traffic);
        }

        private async Task WebBrowserStartLink(string link_to_traffic)
        {
            try
            {
                await webBrowser1.EnsureCoreWebView2Async(null);

                webBrowser1.CoreWebView2.Navigate(link_to_traffic);
            }
            catch (Exception)
            { }
        }


        private void TrafficWindClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CleanupWebView();

            if (m_on_startup)
            {
                // No reports false and Yes reports true; windows not opened at startup send
                // nothing.
                if (System.Windows.MessageBox.Show(Common.App.MultilanguageApp.GetCommonResourceString("TRAFFIC_MESSAGEBOX_SHOWONSTARTUP"), Common.App.MultilanguageApp.GetCommonResourceString("NOTICE_MESSAGEBOX"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    TrafficShownStatusToMainWindInvoker(false);
                }
                else
                    TrafficShownStatusToMainWindInvoker(true);
            }
        }

        private void TrafficShownStatusToMainWindInvoker(bool traffic_shown_status)
        {
            try
            {
                trafficShownStatusToMainWind?.Invoke(traffic_shown_status);
            }
            catch (Exception)
            { }
        }

        void CleanupWebView()
        {
            try
            {
                if (webBrowser1 != null && webBrowser1.CoreWebView2 != null)
                {
                    webBrowser1.CoreWebView2.Navigate("about:blank");
                    webBrowser1.CoreWebView2.Stop();
                    webBrowser1.Dispose();
                    webBrowser1 = null;
                }
            }
            catch (Exception)
            { }
        }
    }
}
