/*
 * Shows a modal, centred message window whose content is this control and whose look comes from
 * the MyBoxStyle resource. Show builds a fresh control and window on each call and returns only
 * after the window is closed. Button_MouseUp closes that window by reaching it through the
 * control's Parent.
 */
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

        public static void Show(string msg, int height = 200, int width = 350)
        {
            WPFMessageBox messageBox = new WPFMessageBox();
            ResourceDictionary dictionary = (ResourceDictionary)System.Windows.Application.LoadComponent(new Uri("WPFMessageBoxStyle.xaml", UriKind.Relative));
            Style style = (Style)dictionary["MyBoxStyle"];

            messageBox.MessageText.TextAlignment = System.Windows.TextAlignment.Center;
            messageBox.MessageText.TextWrapping = System.Windows.TextWrapping.Wrap;
            messageBox.MessageText.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            messageBox.MessageText.Text = msg;
            // The text area is the window size minus 160 in height and 120 in width; with the
            // defaults of 200 by 350 it is 40 by 230.
            messageBox.MessageText.Height = height - 160;
            messageBox.MessageText.Width = width - 120;


            Window window = new Window
            {
                Content = messageBox,
                Width = width,
                Height = height,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                WindowState = WindowState.Normal,
                WindowStyle = WindowStyle.SingleBorderWindow
            };

            window.Style = style;

            window.ShowDialog();
        }

        private void Button_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (this.Parent as System.Windows.Window).Close();
        }
    }
}
