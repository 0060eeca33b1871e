namespace SubYab
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        System.ComponentModel.BackgroundWorker bckSearch = new System.ComponentModel.BackgroundWorker();

        public MainWindow()
        {
            this.InitializeComponent();

            bckSearch.DoWork += BckSearch_DoWork;
            bckSearch.RunWorkerCompleted += BckSearch_RunWorkerCompleted;

            frameMain.Navigate(new MainPage_NewItems());
        }

        private void btnSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!bckSearch.IsBusy)
            {
                frameMain.Navigate(new LoadingPage());
                bckSearch.RunWorkerAsync(txtSearch.Text);
            }
        }

        /// <summary>
        /// Reads table 1 of the search page row by row: td 1 the title, td 2 the subtitle page.
        /// A page that can't be loaded leaves the list empty.
        /// </summary>
        private void BckSearch_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var results = new System.Collections.Generic.List<MainPage_NewItems.LatestSubtitle>();
            e.Result = results;
            try
            {
                HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlWeb().Load("http://dalvovio.example/subyab/subyab.php?q=" + System.Uri.EscapeDataString((string)e.Argument));
                // No table 1 rows leave SelectNodes null, and the list empty.
                foreach (HtmlAgilityPack.HtmlNode row in doc.DocumentNode.SelectNodes("/html/body/table[1]/tr"))
                    results.Add(new MainPage_NewItems.LatestSubtitle { Alternative = row.SelectSingleNode("td[1]").InnerText, Link = row.SelectSingleNode("td[2]").InnerText });
            }
            catch { }
        }

        private void BckSearch_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                frameMain.Navigate(new MainPage_SubtitleList { DataContext = e.Result });
            });
        }
    }
}
