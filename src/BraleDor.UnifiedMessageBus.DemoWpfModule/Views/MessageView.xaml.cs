/*
 * Hosts the message screen. MEF injects the MessageViewModel, which becomes the DataContext, and
 * the selection in SendScopesListBox is folded into the view model's SendScope.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BraleDor.UnifiedMessageBus.DemoWpfModule.ViewModels;
using BraleDor.UnifiedMessageBus.Models;
using Scope = BraleDor.UnifiedMessageBus.Models.Scope;

namespace BraleDor.UnifiedMessageBus.DemoWpfModule.Views
{
    /// <summary>
    /// Interaction logic for MessageView.xaml
    /// </summary>
    [Export(typeof(MessageView))]
    public partial class MessageView : UserControl
    {
        [ImportingConstructor]
        public MessageView(MessageViewModel vm)
        {
            InitializeComponent();

            DataContext = vm;

            this.SendScopesListBox.SelectionChanged += SendScopesListBox_SelectionChanged;
        }

        /// <summary>
        /// Returns null if DataContext is replaced with something else.
        /// </summary>
        public MessageViewModel MessageViewModel
        {
            get
            {
                return DataContext as MessageViewModel;
            }
        }

        void SendScopesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MessageViewModel.SendScope = CombineScopes(SendScopesListBox.SelectedItems.OfType<Scope>());
        }

        /// <summary>
        /// Combines scopes with bitwise OR, starting from None. For example, selecting Local and
        /// Global yields Local | Global, while clearing the selection yields None, which disables
        /// sending.
        /// </summary>
        private Scope CombineScopes(IEnumerable<Scope> scopes)
        {
            var scope = Scope.None;

            if (scopes != null) scopes.ToList().ForEach(s => scope |= s);

            return scope;
        }
    }
}
