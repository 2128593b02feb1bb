/*
 * Prism module, loaded by MEF as soon as it is available. It merges the demo's data-template
 * dictionary into the main window's resources, then places the imported MessageView into the
 * region named MainRegion, which must already be registered.
 */
using Prism.Mef.Modularity;
using Prism.Modularity;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using BraleDor.UnifiedMessageBus.DemoWpfModule.Views;
using Prism.Regions;

namespace BraleDor.UnifiedMessageBus.DemoWpfModule
{
    [ModuleExport(typeof(Module), InitializationMode = InitializationMode.WhenAvailable)]
    public class Module : IModule
    {
        [Import]
        private IRegionManager _regionManager;

        [Import]
        private MessageView _messageView;

        public void Initialize()
        {
            var rd = new ResourceDictionary() { Source = new Uri("BraleDor.UnifiedMessageBus.DemoWpfModule;component/Views/DataTemplates.xaml", UriKind.Relative) };

            Application.Current.MainWindow.Resources.MergedDictionaries.Add(rd);

            _regionManager.Regions["MainRegion"].Add(_messageView);
        }
    }
}
