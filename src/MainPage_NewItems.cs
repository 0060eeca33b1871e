/*
 * Shows three lists of recent items read from one web page, and lets the user switch each list on
 * or off. A BackgroundWorker downloads the page and fills three shared lists of string arrays, one
 * per HTML table. Its completion handler then rebuilds the three list views from those lists on
 * the UI thread. Each section's on/off state is held in a Cancel field, stored as text in the
 * current user's registry and restored by the constructor. A timer calls FetchLatest again until a
 * page load succeeds, every five seconds after a failed load.
 */
using System;

namespace SubYab
{
	/// <summary>
	/// Interaction logic for MainPage_NewItems.xaml
	/// </summary>
	public partial class MainPage_NewItems : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector
	{
		System.ComponentModel.BackgroundWorker bckwrkrLatest = new System.ComponentModel.BackgroundWorker();
		/// <summary>
		/// True means the section is off. All three start true, so FetchLatest does nothing until
		/// the constructor has applied the stored states.
		/// </summary>
		public bool Cancel_0 = true, Cancel_1 = true, Cancel_2 = true;
		int count = 0;
		/// <summary>
		/// Filled on the worker thread and read by the completion handler. Each row holds the first
		/// and second table cells, and movie rows also hold the third cell, an image address.
		/// </summary>
		System.Collections.Generic.List<string[]> newTvShow = new System.Collections.Generic.List<string[]>(),
														newSubtitle = new System.Collections.Generic.List<string[]>(),
														newMovie = new System.Collections.Generic.List<string[]>();


		/// <summary>
		/// Starts running on construction; its ticks retry the fetch through FetchLatest.
		/// </summary>
		System.Timers.Timer retryTimer = new System.Timers.Timer()
		{
			Enabled = true
		};


		internal class LatestSubtitle
		{
			public string Number { get; set; }
			public string Alternative { get; set; }
			public string Link { get; set; }
		}
		private class LatestMovie
		{
			public System.Windows.Media.ImageSource ImageSource { get; set; }
			public string Alternative { get; set; }
			public string Link { get; set; }
		}

		public MainPage_NewItems()
		{
			this.InitializeComponent();

			// The stored text is inverted here because ActiveOrDeactive flips the box again. A
			// stored "True" (off) gives IsChecked false, which ActiveOrDeactive turns into the off
			// state with Cancel true. A value other than the four handled spellings reads as on.
			checkLatestMovies.IsChecked = ConvertStringToBoolean(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Dalvovio\Subyab").GetValue("Cancel_0").ToString());
			checkLatestSubtitles.IsChecked = ConvertStringToBoolean(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Dalvovio\Subyab").GetValue("Cancel_1").ToString());
			checkLatestCanceles.IsChecked = ConvertStringToBoolean(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Dalvovio\Subyab").GetValue("Cancel_2").ToString());


			// Each call runs FetchLatest before its Cancel field is assigned, so the first call
			// still sees all three true and does nothing. The FetchLatest call at the end of the
			// constructor is the one that sees all three states set.
			Cancel_0 = ActiveOrDeactive(checkLatestMovies, txtLatestMovies, listViewFarsiSubtitle);
			Cancel_1 = ActiveOrDeactive(checkLatestSubtitles, txtLatestSubtitles, listViewMovie);
			Cancel_2 = ActiveOrDeactive(checkLatestCanceles, txtLatestCanceles, listViewAddicted);


			bckwrkrLatest.DoWork += BckwrkrLatest_DoWork;
			bckwrkrLatest.RunWorkerCompleted += BckwrkrLatest_RunWorkerCompleted;

			retryTimer.Elapsed += Timer_Tick;
			FetchLatest();
		}


		/// <summary>
		/// Maps "false"/"False" to true and "true"/"True" to false, the inverse of the text; any
		/// other value gives true.
		/// </summary>
		private bool ConvertStringToBoolean(string ValuableString)

		{
			switch (ValuableString)
			{

				case "false":
				case "False":
					return true;
				case "true":
				case "True":
					return false;
				default:
					return true;
			}
		}

		public void FetchLatest()
		{
			// Starts the worker when at least one section is on. With all three off, no request is
			// made and the lists keep their last contents.
			if (!(Cancel_0 && Cancel_1 && Cancel_2))
			{
				if (!bckwrkrLatest.IsBusy) bckwrkrLatest.RunWorkerAsync();
			}
		}



		/// <summary>
		/// Runs after every worker run, including one whose page failed to load. The lists are
		/// cleared only after a successful load, so after a failed load the views are rebuilt from
		/// the previous fetch's rows.
		/// </summary>
		private void BckwrkrLatest_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			this.Dispatcher.Invoke(() =>
			{
				try
				{


					var count = newSubtitle.Count;
					listViewFarsiSubtitle.Items.Clear();
					for (int i = 0; i < count; i++)
					{
						LatestSubtitle newItem = new LatestSubtitle();
						newItem.Number = (i + 1).ToString();
						newItem.Alternative = newSubtitle[i][0];
						newItem.Link = newSubtitle[i][1];
						listViewFarsiSubtitle.Items.Add(newItem);
					}

					count = newTvShow.Count;
					listViewAddicted.Items.Clear();
					for (int i = 0; i < count; i++)
					{
						LatestSubtitle newItem = new LatestSubtitle();
						newItem.Number = (i + 1).ToString();
						newItem.Alternative = newTvShow[i][0];
						newItem.Link = newTvShow[i][1];
						listViewAddicted.Items.Add(newItem);
					}

					count = newMovie.Count;
					listViewMovie.Items.Clear();
					for (int i = 0; i < count; i++)
					{
						// A row whose image cell is not an absolute address is shown without a picture.
						System.Windows.Media.Imaging.BitmapImage ImageSource = null;
						Uri imageUri;
						if (Uri.TryCreate(newMovie[i][2], UriKind.Absolute, out imageUri))
						{
							ImageSource = new System.Windows.Media.Imaging.BitmapImage();
							ImageSource.BeginInit();
							ImageSource.UriSource = imageUri;
							ImageSource.EndInit();
						}
						LatestMovie newItem = new LatestMovie();
						newItem.ImageSource = ImageSource;
						newItem.Alternative = newMovie[i][0];
						newItem.Link = newMovie[i][1];
						listViewMovie.Items.Add(newItem);
					}



				}
				catch
				{

				}
			});
		}

		/// <summary>
		/// Each table's rows are read by index until the XPath finds no row. SelectSingleNode then
		/// returns null, reading InnerText throws, and that section's catch ends its list with the
		/// rows gathered so far. Table 1 also stops at a row whose first cell is empty. Table 1
		/// feeds the subtitle list, table 3 the TV show list and table 2 the movie list.
		/// </summary>
		private void BckwrkrLatest_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			// Download webpage
			HtmlAgilityPack.HtmlWeb web = new HtmlAgilityPack.HtmlWeb();
			var url = "http://dalvovio.example/subyab/subyab.php";
			try
			{
				// Load and parse html
				HtmlAgilityPack.HtmlDocument doc = web.Load(url);
				int numtit = 1;
				string Headline = "";

				// subtitle

				try
				{
					// Each list is cleared just before its own table is read, so a failure in one
					// table leaves the other lists' new rows in place.
					newSubtitle.Clear();
					Headline = "";
					while ((Headline = doc.DocumentNode.SelectSingleNode("/html/body/table[1]/tr[" + numtit.ToString() + "]/td[1]").InnerText) != "")
					{
						string HLink = doc.DocumentNode.SelectSingleNode("/html/body/table[1]/tr[" + numtit.ToString() + "]/td[2]").InnerText;
						newSubtitle.Add(new[] { Headline, HLink });

						numtit++;
					}
				}
				catch { }

				// tv show
				int numtit2 = 1;
				try
				{
					newTvShow.Clear();
					Headline = "";
					while ((Headline = doc.DocumentNode.SelectSingleNode("/html/body/table[3]/tr[" + numtit2.ToString() + "]/td[1]").InnerText) != null)
					{
						string HLink = doc.DocumentNode.SelectSingleNode("/html/body/table[3]/tr[" + numtit2.ToString() + "]/td[2]").InnerText;
						newTvShow.Add(new[] { Headline, HLink });

						numtit2++;
					}
				}
				catch { }



				// movie
				int numtit3 = 1;
				try
				{
					newMovie.Clear();
					Headline = "";
					while ((Headline = doc.DocumentNode.SelectSingleNode("/html/body/table[2]/tr[" + numtit3.ToString() + "]/td[1]").InnerText) != null)
					{
						string HLink = doc.DocumentNode.SelectSingleNode("/html/body/table[2]/tr[" + numtit3.ToString() + "]/td[2]").InnerText;
						string HImage = doc.DocumentNode.SelectSingleNode("/html/body/table[2]/tr[" + numtit3.ToString() + "]/td[3]").InnerText;
						newMovie.Add(new[] { Headline, HLink, HImage });
						numtit3++;
					}
				}
				catch { }

				// Reached whenever the page itself loaded, whatever happened in the three tables,
				// so retries stop.
				retryTimer.Stop();
			}
			catch
			{
				// A failed page load starts the timer with a five-second interval, so FetchLatest
				// is retried until a load succeeds.
				retryTimer.Start();
				retryTimer.Interval = 5000;
			}
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			FetchLatest();
		}

		/// <summary>
		/// Flips one section's state. An unchecked box becomes the off state (IndianRed label, box
		/// checked, list hidden) and returns true; otherwise the section becomes on and the method
		/// returns false. It also sets the retry interval to one second.
		/// </summary>
		public bool ActiveOrDeactive(System.Windows.Controls.CheckBox checkBox, System.Windows.Controls.TextBlock txtBlock, System.Windows.Controls.ListView lstViw)
		{
			retryTimer.Interval = 1000;
			if (checkBox.IsChecked == false)
			{
				txtBlock.Text = "غیرفعال";
				txtBlock.Foreground = System.Windows.Media.Brushes.IndianRed;
				checkBox.IsChecked = true;
				lstViw.Visibility = System.Windows.Visibility.Hidden;
				count++;
				FetchLatest();
				return true;
			}
			txtBlock.Text = "فعال";
			txtBlock.Foreground = System.Windows.Media.Brushes.LawnGreen;
			checkBox.IsChecked = false;
			lstViw.Visibility = System.Windows.Visibility.Visible;
			count++;
			FetchLatest();
			return false;



		}

		private void txtLatestMovies_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Cancel_0 = ActiveOrDeactive(checkLatestMovies, txtLatestMovies, listViewFarsiSubtitle);
			// Stored as "True" or "False", the text the constructor reads back through
			// ConvertStringToBoolean.
			Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Dalvovio\Subyab", true).SetValue("Cancel_0", Cancel_0.ToString());
		}

		private void txtLatestSubtitles_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Cancel_1 = ActiveOrDeactive(checkLatestSubtitles, txtLatestSubtitles, listViewMovie);
			Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Dalvovio\Subyab", true).SetValue("Cancel_1", Cancel_1.ToString());
		}

		private void txtLatestCanceles_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Cancel_2 = ActiveOrDeactive(checkLatestCanceles, txtLatestCanceles, listViewAddicted);
			Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Dalvovio\Subyab", true).SetValue("Cancel_2", Cancel_2.ToString());
		}

		private void checkLatestCanceles_Checked(object sender, System.Windows.RoutedEventArgs e)
		{

		}

		private void checkLatestSubtitles_Checked(object sender, System.Windows.RoutedEventArgs e)
		{

		}

		private void checkLatestMovies_Checked(object sender, System.Windows.RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Only http and https addresses are passed to Process.Start. The event is marked handled
		/// in every case.
		/// </summary>
		private void downloadLink_Click(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			if (e.Uri.Scheme == Uri.UriSchemeHttp || e.Uri.Scheme == Uri.UriSchemeHttps)
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}
	}
}
