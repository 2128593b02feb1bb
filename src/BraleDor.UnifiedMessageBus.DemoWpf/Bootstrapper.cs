/*
 * Starts the demo through Prism's MEF bootstrapper. Parts are gathered from this assembly and from
 * BraleDor.*.dll files, and a RegionManager is added as the IRegionManager export. The container
 * then builds ShellView, and through its importing constructor the view model, which is shown as
 * the main window.
 */
using BraleDor.UnifiedMessageBus.DemoWpf.Providers;
using BraleDor.UnifiedMessageBus.DemoWpf.ViewModels;
using BraleDor.UnifiedMessageBus.DemoWpf.Views;
using Prism.Mef;
using Prism.Modularity;
using Prism.Regions;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;

namespace BraleDor.UnifiedMessageBus.DemoWpf
{
    public class Bootstrapper : MefBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            return Container.GetExportedValue<ShellView>();
        }

        protected override void InitializeShell()
        {
            // Builds a WpfApplicationProvider outside the container before the base shell setup
            // runs; the instance itself is discarded.
            var _ = new Providers.WpfApplicationProvider(); //force load provider's instance

            base.InitializeShell();

            Application.Current.MainWindow = CreateShell() as Window;
            Application.Current.MainWindow.Show();
        }

        protected override IModuleCatalog CreateModuleCatalog()
        {
            return new ConfigurationModuleCatalog();
        }

        protected override void ConfigureContainer()
        {
            base.ConfigureContainer();
            // Runs after the base setup so the container exists; IRegionManager imports then
            // receive this single instance.
            AttributedModelServices.ComposeExportedValue<IRegionManager>(Container, new RegionManager());
        }

        protected override void ConfigureAggregateCatalog()
        {
            base.ConfigureAggregateCatalog();

            //Add this view model from current assembly
            var viewModelAssemblyCatalog = new AssemblyCatalog(typeof(ShellView).Assembly);
            AggregateCatalog.Catalogs.Add(viewModelAssemblyCatalog);

            //Add view models from BraleDor.*.dll
            var directoryCatalog = new DirectoryCatalog(".\\", "BraleDor.*.dll");
            AggregateCatalog.Catalogs.Add(directoryCatalog);
        }
    }
}
