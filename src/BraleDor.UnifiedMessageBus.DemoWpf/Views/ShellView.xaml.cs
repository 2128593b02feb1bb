using BraleDor.UnifiedMessageBus.DemoWpf.ViewModels;
using System.ComponentModel.Composition;
using System.Windows;

namespace BraleDor.UnifiedMessageBus.DemoWpf.Views
{
    /// <summary>
    /// Interaction logic for ShellView.xaml
    /// </summary>
    [Export]
    public partial class ShellView : Window
    {
        [ImportingConstructor]
        public ShellView(ShellViewModel vm)
        {
            InitializeComponent();

            //Since we are using MefBootStrapper, we need to make sure that Exports and Imports are composed. Prism takes tare of everything as we add the attributes [Export] and [Import]
            DataContext = vm;
        }
        /// <summary>
        /// DataContext must still be the ShellViewModel set in the constructor, or this cast
        /// throws. Closing the window disposes the view model and its bus.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            ((ShellViewModel)this.DataContext).Dispose();
        }
    }
}
