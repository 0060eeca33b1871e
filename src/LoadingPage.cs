namespace SubYab
{
	/// <summary>
	/// Interaction logic for LoadingPage.xaml
	/// </summary>
	public partial class LoadingPage : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Has no logic beyond loading the layout defined in its XAML.
		/// </summary>
		public LoadingPage()
		{
			this.InitializeComponent();
		}
	}
}
