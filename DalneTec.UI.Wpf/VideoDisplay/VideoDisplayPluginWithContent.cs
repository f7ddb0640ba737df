/*
 * Abstract base for video display plugins that show a content control and a toolbar icon. The
 * icon's checked state comes from the panel's visibility: checking it shows the content and calls
 * the ContentActivated hook, and unchecking it collapses the content and calls ContentDeactivated.
 * Subclasses supply the host link, content location, tooltip, frame handling and disposal, and
 * they may override the hooks or the checked property itself.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using DalneTec.Common.Imaging;
using DalneTec.UI.Wpf.Interfaces;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    internal abstract class VideoDisplayPluginWithContent : BindableBase, IVideoDisplayPlugin
    {
        #region Properties

        /// <summary>
        /// The setter is protected, so only derived classes change visibility, and each change
        /// notifies bindings.
        /// </summary>
        public Visibility Visibility
        {
            get => _visibility;
            protected set
            {
                _visibility = value;
                RaisePropertyChanged("Visibility");
            }
        }
        public abstract bool IsIconVisible { get; set; }

        public abstract bool IsIconEnabled { get; set; }

        public Visual ToolbarIcon
        {
            get => _iconVisual;
            protected set
            {
                _iconVisual = value;
                RaisePropertyChanged("ToolbarIcon");
            }
        }
        public Control PluginContent
        {
            get => _pluginContent;
            protected set
            {
                _pluginContent = value;
                RaisePropertyChanged("PluginContent");
            }
        }
        #endregion

        #region IVideoDisplayPlugin

        public abstract PluginContentLocation ContentLocation { get; }

        /// <summary>
        /// This is true only while the content is visible. The setter runs the hook and raises
        /// notifications even when the value does not change, so hooks must cope with repeated
        /// calls.
        /// </summary>
        public virtual bool IsIconChecked
        {
            get => _visibility == Visibility.Visible;
            set
            {
                if (value)
                {
                    Visibility = Visibility.Visible;
                    ContentActivated();
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                    ContentDeactivated();
                }
                RaisePropertyChanged("IsIconChecked");
            }
        }

        public abstract IVideoDisplayPluginHost PluginHost { get; set; }

        public abstract string IconToolTip { get; }

        public abstract void Dispose();
        #endregion
        
        #region Methods

        protected virtual void ContentActivated()
        {
        }

        protected virtual void ContentDeactivated()
        {
        }

        public abstract void OnNewFrame(ImageFrame frame);

        #endregion

        #region Private Fields

        private Visual _iconVisual;
        private Control _pluginContent;
        /// <summary>
        /// Visibility starts as collapsed, so a new plugin reports unchecked until something checks
        /// it.
        /// </summary>
        private Visibility _visibility = Visibility.Collapsed;
        #endregion
    }
}
