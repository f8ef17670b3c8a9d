/*
 * Lists the running poker-client instances and starts one more from the client's install folder
 * on each click, the way launcher mode starts the client.
 */
using System;
using System.Windows;
using ClubGG.App;

namespace ClubGGGui
{
    public partial class MultilaunchWindow : Window
    {
        public MultilaunchWindow()
        {
            InitializeComponent();
            RefreshInstances();
        }

        private void RefreshInstances()
        {
            lstInstances.ItemsSource = MultiaccountManager.Instance.GetAllPids();
        }

        private void btnStartInstance_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MultiaccountManager.Instance.StartInstance(ConfigManager.Instance.PokerInstallDir);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to start the client: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            RefreshInstances();
        }
    }
}
