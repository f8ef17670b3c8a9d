/*
 * Offers an update for a program: runAutoUpdate asks the server for the latest version number, and
 * only when it is higher than the running one does it fetch the version history and show this
 * window modally. The history gives the installer's download URL and up to five change notes for
 * the text box. The update button disables the window and runs the download, the signature check
 * and the launch on a background task. A verified installer is started and the process exits,
 * while any failure re-enables the window through the dispatcher. The fields carry the state these
 * steps hand to one another.
 */
using Common.Utils;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Common.AutoUpdate
{
    /// <summary>
    /// Логика взаимодействия для AutoUpdate.xaml
    /// </summary>
    public partial class AutoUpdate : Window
    {
        /// <summary>
        /// Dotted version of the running program, turned into a number by
        /// VersionUtils.VersionFromDotted for the comparison in checkNewVer.
        /// </summary>
        private String app_ver = "";
        /// <summary>
        /// Appended as the id query value to both server URLs below.
        /// </summary>
        private String soft_id = "";
        /// <summary>
        /// Download URL of the installer, taken from the first entry of the version history in
        /// loadVersionsData and read by downloadNewVer.
        /// </summary>
        private String ver_path_on_serv = "";
        private String ver_discription = "";
        /// <summary>
        /// Local path of the downloaded installer, set by downloadNewVer through getTempFileName,
        /// which gives null when an earlier copy can't be deleted.
        /// </summary>
        private String file_name = "";
        private const String check_ver_url = "http://license-server.example/getLastVer.php?id=";
        private const String ver_hist_url = "http://license-server.example/getVerHist.php?id=";
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Mirrors the native WINTRUST_FILE_INFO; Unicode makes the path marshal as a wide string,
        /// which DestroyStructure frees later.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public int cbStruct;
            public String pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Field order and sizes must match the native WINTRUST_DATA, because the struct is passed
        /// by reference to WinVerifyTrust and its size goes into cbStruct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", ExactSpelling = true)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

        public AutoUpdate(String app_ver, String soft_id)
        {
            InitializeComponent();
            this.app_ver = app_ver;
            this.soft_id = soft_id;
        }

        public Boolean runAutoUpdate()
        {
            // ShowDialog returns a nullable bool, so a null result makes runAutoUpdate return
            // false, the same as false does.
            Boolean? result = false;
            // Without the version history there is no file to download, so no dialog is shown.
            if (checkNewVer())
            {
                if (loadVersionsData())
                    result = ShowDialog();
            }
            return result == true;
        }
        
        private Boolean checkNewVer()
        {
            int ver_on_serv = getVerOnServ();
            // Only a strictly greater server number counts, so an equal version shows nothing.
            if (VersionUtils.VersionFromDotted(app_ver) < ver_on_serv)
            {
                return true; 
            }
            return false; 
        }

        private Boolean loadVersionsData()
        {
            String result = "";
            Uri url = new Uri(ver_hist_url + soft_id);
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)WebRequest.Create(url).GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (System.IO.StreamReader sr = new StreamReader(stream))
                        {
                            result = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                // The answer must be a JSON array whose first entry supplies the download path; an
                // empty array throws on index 0, which the catch turns into false.
                var ver_info = JsonConvert.DeserializeObject<dynamic>(result);
                ver_path_on_serv = ver_info[0].ver_prog_file_path;
                int count = 0;
                foreach (var ver in ver_info)
                {
                    ver_discription += (string)ver.comment;
                    ver_discription += "\r\n";
                    count++;
                    // Stops after the fifth entry, so a history of eight versions gives five
                    // comment lines, each ended by CRLF.
                    if (count > 4)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Set here before ShowDialog, which runAutoUpdate calls only after this method returns
            // true.
            discription.Text = ver_discription;
            return true;
        }

        private int getVerOnServ()
        {
            String result = string.Empty;
            int ver_on_serv = 0;
            Uri url = new Uri(check_ver_url+soft_id);
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)WebRequest.Create(url).GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (System.IO.StreamReader sr = new StreamReader(stream))
                        {
                            result = sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return ver_on_serv;
            }
            // An answer that is not a number counts as no newer version.
            int.TryParse(result, out ver_on_serv);
            return ver_on_serv;
        }

        private Boolean downloadNewVer()
        {
            try
            {
                // A null path from getTempFileName makes the FileStream constructor throw, which
                // the catch below turns into a false result.
                file_name = getTempFileName();
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(ver_path_on_serv);
                // CreateNew fails if the file already exists, which is why getTempFileName deletes
                // any earlier copy first.
                using (FileStream fileStrem = new FileStream(file_name, FileMode.CreateNew, FileAccess.Write))
                {
                    using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                    {
                        using (Stream responseStream = webResponse.GetResponseStream())
                        {
                            // The buffer is sized from Content-Length; when the server sends none,
                            // ContentLength is -1 and this allocation throws into the same catch.
                            byte[] data = new byte[webResponse.ContentLength];
                            int read = 0, totalRead = 0;
                            while (totalRead < webResponse.ContentLength)
                            {
                                // Each read fills the buffer at the current offset and asks for
                                // all that remains, and the same slice is then appended to the
                                // file. Example: 1000 bytes that arrive as 600 and then 400 are
                                // written at offsets 0 and 600.
                                read = responseStream.Read(data, totalRead, (Convert.ToInt32(webResponse.ContentLength) - totalRead));
                                if (read == 0)
                                    throw new EndOfStreamException("The connection closed before the whole file was received");
                                fileStrem.Write(data, totalRead, read);
                                totalRead += read;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.GetLogger("AutoUpdate").WriteError(String.Format("Update download from \"{0}\" failed: {1}", ver_path_on_serv, e));
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only when Windows accepts the file's Authenticode signature, so an installer that
        /// was altered or replaced on its way here is never run.
        /// </summary>
        private static Boolean isSignatureTrusted(String path)
        {
            // cbStruct carries the marshalled size of each struct, so WinVerifyTrust can tell
            // which layout it was given.
            WinTrustFileInfo file_info = new WinTrustFileInfo { cbStruct = Marshal.SizeOf<WinTrustFileInfo>(), pcwszFilePath = path };
            // The file info has to sit in unmanaged memory because WinTrustData holds only a
            // pointer to it.
            IntPtr file_info_ptr = Marshal.AllocHGlobal(file_info.cbStruct);
            try
            {
                // The last argument is false because the block is freshly allocated and holds no
                // earlier marshalled data to free.
                Marshal.StructureToPtr(file_info, file_info_ptr, false);
                // No UI (2), no revocation check (0), and the subject is a file (1).
                WinTrustData trust_data = new WinTrustData { cbStruct = Marshal.SizeOf<WinTrustData>(), dwUIChoice = 2, dwUnionChoice = 1, pFile = file_info_ptr };
                // Zero means the signature verified, and any other code, including the one for an
                // unsigned file, gives false. dwStateAction stays 0, so no state handle is left
                // that would need a second close call.
                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref trust_data) == 0;
            }
            finally
            {
                // Frees the wide string marshalled for pcwszFilePath before the block itself is
                // released.
                Marshal.DestroyStructure<WinTrustFileInfo>(file_info_ptr);
                Marshal.FreeHGlobal(file_info_ptr);
            }
        }

        String getTempFileName()
        {
            // Uses a fixed name in the user's temp folder, so each download replaces the previous
            // one.
            String path = System.IO.Path.GetTempPath() + "RaldaDorSetup.exe";
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception)
                {
                    // null tells downloadNewVer there is no usable path, and the existing file is
                    // left as it was.
                    return null;
                }
            }
            return path;
        }

        private void installNewVerSoft()
        {
            // Environment.Exit ends the whole process right after the installer starts, including
            // this window and the task thread running this code.
            Process.Start(file_name);
            System.Environment.Exit(0);
        }

        private void updateSoft()
        {
            if (downloadNewVer()==true)
            {
                if (file_name != "" && file_name!=null)
                {
                    // The installer runs only when the file exists and passes isSignatureTrusted;
                    // otherwise control falls through to the failure message below.
                    if (File.Exists(file_name)==true && isSignatureTrusted(file_name))
                    {
                        installNewVerSoft();
                    }
                }
            }
            // installNewVerSoft ends the process, so only a failed update gets here: the window is
            // given back to the user with a message.
            Dispatcher.Invoke(() =>
            {
                // Runs on the UI thread through Dispatcher.Invoke, because updateSoft runs on a
                // pool thread; it undoes the wait state set by btn_update_click.
                lable_wait.Visibility = Visibility.Hidden;
                AutoUpdateGui.Cursor = null;
                AutoUpdateGui.IsEnabled = true;
                MessageBox.Show(this, "Не удалось загрузить или проверить обновление.", Title, MessageBoxButton.OK, MessageBoxImage.Error);
            });
        }

        private void btn_update_click(object sender, RoutedEventArgs e)
        {
            // The window is disabled before the task starts, so the button can't start a second
            // download while the first is running.
            lable_wait.Visibility = Visibility.Visible;
            AutoUpdateGui.Cursor = Cursors.Wait;
            AutoUpdateGui.IsEnabled = false;
            // The network work runs off the UI thread, which keeps the window responsive;
            // updateSoft either ends the process or restores the window.
            System.Threading.Tasks.Task.Run(() => updateSoft());
        }

        private void btn_cancel_update_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false, so runAutoUpdate
            // reports false.
            this.Close();
        }
    }
}
