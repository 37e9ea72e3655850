/*
 * Starts the application and sets its root visual to a NetworkDiscoveryControl whose layout comes
 * from the host page's mode parameter.
 */
using System;
using System.Windows;

namespace NetworkBrowserControl
{
    public partial class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
            InitializeComponent();
        }

        // The host page's initParams choose the layout: mode=Full or mode=Navigation.
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string mode;
            // When the key is absent, mode stays null; that, or any value other than exactly Full
            // or Navigation, takes the parameterless constructor.
            e.InitParams.TryGetValue("mode", out mode);
            if (mode == "Full")
                this.RootVisual = new NetworkDiscoveryControl(BrowserMode.Full);
            else if (mode == "Navigation")
                this.RootVisual = new NetworkDiscoveryControl(BrowserMode.Navigation);
            else
                this.RootVisual = new NetworkDiscoveryControl();
        }
    }
}
