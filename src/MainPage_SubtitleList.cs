/*
 * Downloads a subtitle archive from a link the user clicks and saves it where the user chooses. A
 * click takes the page address from the TextBlock's Tag. A BackgroundWorker then loads that page
 * and reads the real download link from it, choosing the XPath by the site the address starts
 * with. The shared WebClient fetches the file asynchronously and reports progress into the
 * progress bar. Its completion handler keeps the bytes, asks for a file name and writes the file;
 * the folder last saved to is shown in txtSavingAddress and kept in the registry for the next
 * start.
 */
using System;

namespace SubYab
{
    /// <summary>
    /// Interaction logic for MainPage_SubtitleList.xaml
    /// </summary>
    public partial class MainPage_SubtitleList : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Set by the completion handler just before the save dialog and written out by
        /// saveSubtitle.
        /// </summary>
        byte[] bytes;
        string setDefaultAddress = "";

        /// <summary>
        /// Used one-shot: stopped in the constructor, started by each save, and stopped again at
        /// its first tick, so the saved notice stays visible for three seconds.
        /// </summary>
        System.Windows.Threading.DispatcherTimer txtDownloadTimer = new System.Windows.Threading.DispatcherTimer()
        {
            Interval = TimeSpan.FromMilliseconds(3000),
            IsEnabled = true
        };


        System.ComponentModel.BackgroundWorker bckDownload = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// One WebClient serves every download. TextBlock_MouseDown refuses a new click while the
        /// client or the worker is busy, so only one download runs at a time.
        /// </summary>
        System.Net.WebClient client = new System.Net.WebClient();

        string urlDownload = "";

        public MainPage_SubtitleList()
        {
            bckDownload.DoWork += BckDownload_DoWork;

            this.InitializeComponent();

            setDefaultAddress = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Dalvovio\Subyab").GetValue("setDefaultAddress").ToString();
            // A stored folder that no longer exists falls back to the application's base
            // directory.
            if (!System.IO.Directory.Exists(setDefaultAddress))
            {
                setDefaultAddress = AppDomain.CurrentDomain.BaseDirectory;
            }
            txtSavingAddress.Text = setDefaultAddress;

            txtDownloadTimer.Tick += TxtDownloadTimer_Tick;
            txtDownloadTimer.Stop();
        }

        string FileName = "";
        int down_subs_name = 1;
        /// <summary>
        /// Runs on a worker thread, so every message box goes through the Dispatcher. For addresses
        /// under URL, the view page is turned into the download page and the link is the href of
        /// the first anchor in the element with id container. Any other address is loaded as is;
        /// the link is the href of the downloadButton element, prefixed with URL2. A missing href
        /// yields "error" and the not-found message. A missing element makes SelectSingleNode
        /// return null, so the call on it throws and the failure message is shown instead.
        /// </summary>
        private void BckDownload_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Download webpage
            HtmlAgilityPack.HtmlWeb web = new HtmlAgilityPack.HtmlWeb();
            var URL = "http://www.farsisubtitle2.com";
            if (urlDownload.StartsWith(URL))
            {
                try
                {

                    // Load and parse html
                    HtmlAgilityPack.HtmlDocument doc = web.Load(urlDownload.Replace("index.php?act=view", "index.php?act=download"));
                    string HLink = doc.DocumentNode.SelectSingleNode("//*[@id=\"container\"]/a[1]").GetAttributeValue("href", "error");

                    if (HLink != "error")
                    {
                        client.Encoding = System.Text.Encoding.UTF8;
                        client.BaseAddress = URL + HLink;
                        // Returns at once; the bytes arrive later in Client_DownloadDataCompleted.
                        client.DownloadDataAsync(new Uri(URL + HLink));
                        // Removing each handler before adding it keeps one of each however many
                        // downloads run.
                        client.DownloadDataCompleted -= Client_DownloadDataCompleted;
                        client.DownloadDataCompleted += Client_DownloadDataCompleted;
                        client.DownloadProgressChanged -= Client_DownloadProgressChanged;
                        client.DownloadProgressChanged += Client_DownloadProgressChanged;
                    }
                    else
                        this.Dispatcher.Invoke(() => WPFMessageBox.Show("پیدا نشد!", 200, 350));
                }
                catch
                {
                    this.Dispatcher.Invoke(() => WPFMessageBox.Show("دانلود نشد!", 200, 350));
                    //Every error here, it's going to be catched.
                }
            }
            else
            {
                try
                {
                    var URL2 = "http://sub.dalvovio.example";
                    // Load and parse html
                    HtmlAgilityPack.HtmlDocument doc = web.Load(urlDownload);
                    string HLink = doc.DocumentNode.SelectSingleNode("//*[@id=\"downloadButton\"]").GetAttributeValue("href", "error");

                    if (HLink != "error")
                    {
                        client.Encoding = System.Text.Encoding.UTF8;
                        client.BaseAddress = URL2 + HLink;
                        client.DownloadDataAsync(new Uri(URL2 + HLink));
                        client.DownloadDataCompleted -= Client_DownloadDataCompleted;
                        client.DownloadDataCompleted += Client_DownloadDataCompleted;
                        client.DownloadProgressChanged -= Client_DownloadProgressChanged;
                        client.DownloadProgressChanged += Client_DownloadProgressChanged;
                    }
                    else
                        this.Dispatcher.Invoke(() => WPFMessageBox.Show("پیدا نشد!", 200, 350));
                }
                catch
                {
                    this.Dispatcher.Invoke(() => WPFMessageBox.Show("دانلود نشد!", 200, 350));
                    //Every error here, it's going to be catched.
                }
            }
        }


        /// <summary>
        /// May be raised off the UI thread, so the bar is set through the Dispatcher; the value is
        /// a 0 to 100 percentage.
        /// </summary>
        private void Client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                progressBarDownload.Value = e.ProgressPercentage;
            });
        }

        /// <summary>
        /// A download that failed or was cancelled has no e.Result, so it is told and nothing is saved.
        /// </summary>
        private void Client_DownloadDataCompleted(object sender, System.Net.DownloadDataCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled)
            {
                this.Dispatcher.Invoke(() => WPFMessageBox.Show("دانلود نشد!", 200, 350));
                return;
            }
            bytes = e.Result;
            this.Dispatcher.Invoke(() =>
            {
                // Opens at the folder last chosen or saved to, which txtSavingAddress shows.
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = "ذخیره زیرنویس",
                    Filter = "Compressed Files |*.zip",
                    InitialDirectory = txtSavingAddress.Text,
                    FileName = "SubYab_Download_" + down_subs_name.ToString(),
                    FilterIndex = 2,
                    OverwritePrompt = true,
                    DefaultExt = "zip"
                };

                // Everything below runs only if a file name was confirmed. A cancelled dialog
                // saves nothing and leaves the name counter unchanged.
                if (saveFileDialog.ShowDialog() == true)
                {
                    // Numbers the next suggested name, e.g. SubYab_Download_1 then
                    // SubYab_Download_2.
                    down_subs_name++;
                    // start saving after chosing
                    txtSavingAddress.Text = saveFileDialog.FileName;
                    saveSubtitle(txtSavingAddress.Text);
                    try
                    {
                        // Cuts the saved file path back to its folder. The first attempt searches
                        // the path for FileName's part before its first '-'. When that throws, for
                        // instance because FileName has no '-' and Substring gets a length of -1,
                        // the catch keeps everything before the last backslash, so
                        // C:\Subs\SubYab_Download_1.zip becomes C:\Subs.
                        int i = txtSavingAddress.Text.IndexOf(FileName.Substring(0, FileName.IndexOf('-')));
                        string s = txtSavingAddress.Text.Substring(0, i);
                        txtSavingAddress.Text = s;
                    }
                    catch
                    {
                        string s = txtSavingAddress.Text.Substring(0, txtSavingAddress.Text.LastIndexOf("\\"));
                        txtSavingAddress.Text = s;
                    }

                    // The trimmed folder is stored so the constructor shows it at the next start.
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Dalvovio\Subyab", true).SetValue("setDefaultAddress", txtSavingAddress.Text);
                }
            });
        }

        private void TextBlock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a left click starts a download, and only while neither the worker nor the
            // WebClient is busy; otherwise a wait message is shown.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                if (!bckDownload.IsBusy && !client.IsBusy)
                {
                    // taking link
                    urlDownload = ((System.Windows.Controls.TextBlock)sender).Tag.ToString();

                    // The checked prefix is 19 characters long, so Remove keeps only the path and
                    // puts the other host in front of it.
                    if (urlDownload.StartsWith("http://subscene.com"))
                        urlDownload = "http://sub.dalvovio.example" + urlDownload.Remove(0, 19);

                    // Reset before each download so the bar starts from zero.
                    progressBarDownload.Value = 0.0;
                    bckDownload.RunWorkerAsync(100);
                }
                else
                    WPFMessageBox.Show("درحال دانلود زیرنویس قبلی...", 200, 350);
        }

        private void downloadLink_Click(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Only http and https addresses are passed to Process.Start. The event is marked
            // handled in every case.
            if (e.Uri.Scheme == Uri.UriSchemeHttp || e.Uri.Scheme == Uri.UriSchemeHttps)
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file. A write error is shown to the user, but the
        /// saved notice and its timer still start afterwards.
        /// </summary>
        private void saveSubtitle(string Address)
        {
            try
            {
                using (System.IO.FileStream stream = new System.IO.FileStream(Address, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                    using (System.IO.BinaryWriter write = new System.IO.BinaryWriter(stream))
                        write.Write(bytes);
            }
            catch (System.Exception ex)
            {
                WPFMessageBox.Show(ex.Message, 200, 350);
            }
            txtDownloadTimer.Start();
            txtDownloading.Visibility = System.Windows.Visibility.Visible;
        }

        private void TxtDownloadTimer_Tick(object sender, EventArgs e)
        {
            txtDownloadTimer.Stop();
            txtDownloading.Visibility = System.Windows.Visibility.Hidden;
        }

        private void txtSavingAddress_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                // Opens at the folder shown, the saved one from the start.
                folderBrowserDialog.SelectedPath = txtSavingAddress.Text ?? setDefaultAddress;
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The chosen folder gets a trailing backslash.
                    txtSavingAddress.Text = folderBrowserDialog.SelectedPath + "\\";
                    // Saved only when a folder was chosen, so cancelling keeps the saved one.
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Dalvovio\Subyab", true).SetValue("setDefaultAddress", txtSavingAddress.Text);
                }
            }
        }
    }
}
