/*
 * Holds the Bus supplied by MEF for the shell's data binding and disposes that Bus when the view
 * model is disposed.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace BraleDor.UnifiedMessageBus.DemoWpf.ViewModels
{
    [Export]
    public class ShellViewModel : IDisposable
    {
        #region IDisposable Support
        private bool disposedValue = false;
        #endregion
        [ImportingConstructor]
        public ShellViewModel(Bus bus)
        {
            Bus = bus;
        }
        public Bus Bus { get; set; }


        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The window's OnClosed triggers this, so closing the shell disposes the bus;
                    // repeat calls are skipped by the flag.
                    Bus.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
