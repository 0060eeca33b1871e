using System;
using System.Windows;

namespace SubYab
{
    /// <summary>
    /// Interaction logic for WPFMessageBox.xaml
    /// </summary>
    public partial class WPFMessageBox : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        public WPFMessageBox()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Blocks until the user closes the window. The style is loaded from
        /// WPFMessageBoxStyle.xaml on every call.
        /// </summary>
        public static void Show(string msg, int height = 200, int width = 350)
        {
            WPFMessageBox st1 = new WPFMessageBox();
            ResourceDictionary _dict = (ResourceDictionary)System.Windows.Application.LoadComponent(new Uri("WPFMessageBoxStyle.xaml", UriKind.Relative));
            Style st2 = (Style)(_dict)["MyBoxStyle"];

            st1.MessageText.TextAlignment = System.Windows.TextAlignment.Center;
            st1.MessageText.TextWrapping = System.Windows.TextWrapping.Wrap;
            st1.MessageText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            st1.MessageText.Text = msg;
            // Leaves room for the window frame and button: the defaults 200 x 350 give a 40 x 230
            // text area. A height below 160 gives a negative size, which WPF rejects.
            st1.MessageText.Height = height - 160;
            st1.MessageText.Width = width - 120;


            Window window = new Window
            {
                Content = st1,
                Width = width,
                Height = height,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                WindowState = WindowState.Normal,
                WindowStyle = WindowStyle.SingleBorderWindow
            };

            Window w = window;
            w.Style = st2;

            w.ShowDialog();
        }

        /// <summary>
        /// The control is the window's Content, so Parent is the hosting window.
        /// </summary>
        private void Button_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (this.Parent as System.Windows.Window).Close();
        }
    }
}
