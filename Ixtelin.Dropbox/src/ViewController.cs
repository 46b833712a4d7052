/*
 * Builds, on construction, a fixed-size WPF window centered on screen. Its content is a Grid
 * holding a WindowsFormsHost that wraps a WinForms WebBrowser, and both the window and the browser
 * are exposed for the OAuth flow to drive. The window is created here but not shown.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Controls;

namespace Ixtelin.Dropbox
{
    class ViewController
    {   
        /// <summary>
        /// 添加WebBowser的窗体
        /// </summary>
        internal Window OAuthWindow { get; private set; }
        internal System.Windows.Forms.WebBrowser OAuthWebBrowser { get; private set; }

        internal ViewController()
        {
            // Building in the constructor means both properties are non-null on every instance;
            // only this class can set them.
            CreateAOuthWindow();
        }


        /// <summary>
        /// WebBrowser只能添加到Winform的Form中，所以需要生成一个WPF的窗体（Window）然后添加WindowsFormHost再在
        /// WindowsFormHost把WebBrowser添加进去
        /// </summary>
        private void CreateAOuthWindow()
        {
            OAuthWindow = new Window();
            OAuthWindow.SizeToContent = SizeToContent.Manual;
            OAuthWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            OAuthWindow.WindowState = WindowState.Normal;
            OAuthWindow.WindowStyle = WindowStyle.SingleBorderWindow;
            OAuthWindow.ResizeMode = ResizeMode.NoResize;
            OAuthWindow.Title = "Ixtelin Game Booster";

            Grid gr = new Grid();
            WindowsFormsHost wfHost = new WindowsFormsHost();
            OAuthWebBrowser = new System.Windows.Forms.WebBrowser();
            // Stops script error dialogs from appearing over the loaded page.
            OAuthWebBrowser.ScriptErrorsSuppressed = true;
            wfHost.Child = OAuthWebBrowser;
            gr.Children.Add(wfHost);
            OAuthWindow.Content = gr;
        }

        
    }
}
