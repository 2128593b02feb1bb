using Prism.Mef;
using System.Windows;

namespace BraleDor.UnifiedMessageBus.DemoWpf
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The base call runs first so the Startup event is raised before bootstrapping.
            base.OnStartup(e);

            // Use Prism's Bootstrapper with the MEF variant
            Bootstrapper bootstrapper = new Bootstrapper();
            // Run composes the MEF container and shows the main window from InitializeShell.
            bootstrapper.Run();
        }
    }
}
