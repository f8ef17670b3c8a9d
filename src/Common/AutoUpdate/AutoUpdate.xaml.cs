using Common.Utils;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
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
        private String app_ver = "";
        private String soft_id = "";
        private String ver_path_on_serv = "";
        private String ver_discription = "";
        private String file_name = "";
        private const String check_ver_url = "http://license-server.example/getLastVer.php?id=";
        private const String ver_hist_url = "http://license-server.example/getVerHist.php?id=";

        public AutoUpdate(String app_ver, String soft_id)
        {
            InitializeComponent();
            this.app_ver = app_ver;
            this.soft_id = soft_id;
        }

        public Boolean runAutoUpdate()
        {
            Boolean? result = false;
            if (checkNewVerTh())
            {
                loadVersionsData();
                result = ShowDialog();
            }
            return result == true;
        }
        
        private Boolean checkNewVerTh()
        {
            int ver_on_serv = getVerOnServ();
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
            catch (Exception e)
            {
                e.ToString();
                return false;
            }

            try
            {
                var ver_info = JsonConvert.DeserializeObject<dynamic>(result);
                ver_path_on_serv = ver_info[0].ver_prog_file_path;
                int count = 0;
                foreach (var ver in ver_info)
                {
                    ver_discription += (string)ver.comment;
                    ver_discription += "\r\n";
                    count++;
                    if (count > 4)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                e.ToString();
                return false;
            }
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
            catch (Exception e)
            {
                e.ToString();
                return ver_on_serv;
            }
            ver_on_serv = Convert.ToInt32(result);
            return ver_on_serv;
        }

        private Boolean downloadNewVer()
        {
            try
            {
                file_name = getTempFileName();
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(ver_path_on_serv);
                using (FileStream fileStrem = new FileStream(file_name, FileMode.CreateNew, FileAccess.Write))
                {
                    using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                    {
                        using (Stream responseStream = webResponse.GetResponseStream())
                        {
                            byte[] data = new byte[webResponse.ContentLength];
                            int read = 0, totalRead = 0;
                            while (totalRead < webResponse.ContentLength)
                            {
                                read = responseStream.Read(data, totalRead, (Convert.ToInt32(webResponse.ContentLength) - totalRead));
                                fileStrem.Write(data, totalRead, read);
                                totalRead += read;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.ToString();
                return false;
            }
            return true;
        }

        String getTempFileName()
        {
            String path = System.IO.Path.GetTempPath() + "RaldaDorSetup.exe";
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    e.ToString();
                    return null;
                }
            }
            return path;
        }

        private void installNewVerSoft()
        {
            Process.Start(file_name);
            System.Environment.Exit(0);
        }

        private void updateSoft()
        {
            if (downloadNewVer()==true)
            {
                if (file_name != "" && file_name!=null)
                {
                    if (File.Exists(file_name)==true)
                    {
                        installNewVerSoft();
                    }
                }
            }
        }

        private void btn_update_click(object sender, RoutedEventArgs e)
        {
            lable_wait.Visibility = Visibility.Visible;
            AutoUpdateGui.Cursor = Cursors.Wait;
            AutoUpdateGui.IsEnabled = false;
            System.Threading.Tasks.Task.Run(() => updateSoft());
        }

        private void btn_cancel_update_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
