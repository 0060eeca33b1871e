namespace SubYab
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Runs before StartupUri makes MainWindow and its pages: creates the settings that the
        /// pages' constructors read, lists on and no save folder, keeping every saved value.
        /// </summary>
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Dalvovio\Subyab"))
                foreach (string name in new[] { "Cancel_0", "Cancel_1", "Cancel_2", "setDefaultAddress" })
                    if (key.GetValue(name) == null)
                        key.SetValue(name, name == "setDefaultAddress" ? "" : "False");
            base.OnStartup(e);
        }
    }
}
