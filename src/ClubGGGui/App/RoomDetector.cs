/*
 * Finds where the poker client is installed from a running client's executable and keeps that
 * folder in ConfigManager.PokerInstallDir, which the multi-account window starts clients from.
 */
using System;
using System.Diagnostics;
using System.IO;
using ClubGGGui;

namespace ClubGG.App
{
    public static class RoomDetector
    {
        /// <summary>
        /// Takes the folder of the first running client whose executable can be read and saves the
        /// settings when it differs from the stored one. With no client running the setting stays.
        /// </summary>
        public static void UpdateClubggInstallPath()
        {
            foreach (Process client in Process.GetProcessesByName(MultiaccountManager.CLIENT_PROCESS_NAME))
            {
                string installDir;
                try
                {
                    installDir = Path.GetDirectoryName(client.MainModule.FileName);
                }
                catch (Exception)
                {
                    // Another user's or a closing process; try the next one.
                    continue;
                }
                if (ConfigManager.Instance.PokerInstallDir != installDir)
                {
                    ConfigManager.Instance.PokerInstallDir = installDir;
                    ConfigManager.Instance.SaveSettings();
                }
                return;
            }
        }
    }
}
