/*
 * User control that exposes SendScope as a dependency property so it can be set by binding. The
 * property is registered without metadata, so its default is the Scope type's default value.
 */
using System.Windows;
using System.Windows.Controls;
using BraleDor.UnifiedMessageBus.Models;

namespace BraleDor.UnifiedMessageBus.DemoWpfModule.Views
{
    /// <summary>
    /// Interaction logic for DemoView.xaml
    /// </summary>
    public partial class DemoView : UserControl
    {
        public static readonly DependencyProperty SendScopeProperty =
        DependencyProperty.Register("SendScope", typeof(Scope), typeof(DemoView));
        public Scope SendScope
        {
            get { return (Scope)GetValue(SendScopeProperty); }
            set { SetValue(SendScopeProperty, value); }
        }
        public DemoView()
        {
            InitializeComponent();
        }
    }
}
