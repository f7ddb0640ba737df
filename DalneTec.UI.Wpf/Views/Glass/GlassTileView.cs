/*
 * Wraps a GlassBatchControl as a bindable tile that carries a title, exposes the maximized state
 * of the control's view model and disposes the control along with the tile. DisplayTitle and
 * IsMaximized raise change notifications so bindings refresh. IsMaximized reads and writes through
 * to the DataContext when it implements ITileView; otherwise it reads as false and ignores writes
 * while still notifying.
 */
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.ViewModels.Glass;
using Prism.Mvvm;
using System;

namespace DalneTec.UI.Wpf.Views.Glass
{
    public class GlassTileView : BindableBase, IDisposable
    {
        #region Fields

        private string _displayTitle;
        private bool _disposed = false;

        #endregion Fields

        #region Ctor

        /// <summary>
        /// The view model is passed on with an as cast, so anything other than a
        /// GlassBatchControlViewModel reaches the control as null.
        /// </summary>
        public GlassTileView(string displayTitle, VideoControlViewModelBase dataContext)
        {
            //Initialize the content
            Content = new GlassBatchControl(dataContext as GlassBatchControlViewModel);

            DisplayTitle = displayTitle;
        }

        #endregion Ctor

        #region Binding Properties

        public GlassBatchControl Content { get; }

        public string DisplayTitle
        {
            get => _displayTitle;
            set
            {
                _displayTitle = value;
                RaisePropertyChanged();
            }
        }

        public bool IsMaximized
        {
            get => (Content.DataContext as ITileView)?.IsMaximized ?? false;
            set
            {
                if (Content.DataContext is ITileView vm)
                    vm.IsMaximized = value;

                RaisePropertyChanged();
            }
        }

        #endregion Binding Properties

        #region IDisposable

        /// <summary>
        /// Releases all resources used by the GlassTileView.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the resources used by the GlassTileView.
        /// </summary>
        /// <param name="disposing">True to release managed resources as well.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag turns repeated Dispose calls into no-ops, so the content is disposed at
            // most once.
            if (_disposed) return;

            if (disposing)
            {
                // Dispose managed resources here
                Content?.Dispose();
            }

            _disposed = true;
        }

        #endregion IDisposable
    }
}
