/*
 * Shows the web manual for one program id in an embedded WebView2. When the window was opened at
 * startup, it asks on close whether it should keep appearing. The answer goes out through
 * webManualShownStatusToMainWind, so only handlers attached by the time the window closes receive
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using System.Threading.Tasks;

namespace InfoBanners
{
    /// <summary>
    /// Логика взаимодействия для UserWebManualWindow.xaml
    /// </summary>
    public partial class UserWebManualWindow : Window
    {
        public delegate void WebManualShownStatusToMainWind(bool webmanual_shown_status);
        public event WebManualShownStatusToMainWind webManualShownStatusToMainWind;

        /// <summary>
        /// The constructor appends the program id, e.g. soft_id 42 ends the query with cnv_id=42.
        /// </summary>
        private string m_link_to_webmanual = "https://raldador.com/soft_mini_man/connective/index.php?len=en&cnv_id=";
        private bool m_on_startup = true;

        public UserWebManualWindow(int soft_id, bool on_startup)
        {
            InitializeComponent();

            m_link_to_webmanual += soft_id.ToString();
            m_on_startup = on_startup;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await WebBrowserStartLink(m_link_to_webmanual);
        }

        /// <summary>
        /// Failures while creating the browser core or navigating are swallowed, which leaves an
        /// empty window instead of an error.
        /// </summary>
        private async Task WebBrowserStartLink(string link_to_webmanual)
        {
            try
            {
                await webBrowser1.EnsureCoreWebView2Async(null);
               
                webBrowser1.CoreWebView2.Navigate(link_to_webmanual);
            }
            catch (Exception)
            { }
        }


        private void WebManualWindClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs before the question, so the page is already unloaded while the dialog waits.
            CleanupWebView();

            // Only windows opened at startup ask the question; No reports false and Yes reports
            // true.
            if (m_on_startup)
            {
                if (System.Windows.MessageBox.Show(Common.App.MultilanguageApp.GetCommonResourceString("WEBMANUAL_MESSAGEBOX_SHOWONSTARTUP"), Common.App.MultilanguageApp.GetCommonResourceString("NOTICE_MESSAGEBOX"), MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    WebManualShownStatusToMainWindInvoker(false);
                }
                else
                    WebManualShownStatusToMainWindInvoker(true);
            }
        }

        private void WebManualShownStatusToMainWindInvoker(bool webmanual_shown_status)
        {
            try
            {
                // Handler exceptions are swallowed, so a subscriber cannot stop the window from
                // closing.
                webManualShownStatusToMainWind?.Invoke(webmanual_shown_status);
            }
            catch (Exception)
            { }
        }

        void CleanupWebView()
        {
            try
            {
                // Skipped when the core never initialised; in that case the control is not
                // disposed here.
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
