using System.Collections.ObjectModel;
using System.Windows.Input;
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Presentation model for a displayed menu item within a menu hierarchy.
    /// Encapsulates metadata for rendering and command binding in the navigation UI.
    /// </summary>
    public class DisplayViewMenuItem
    {
        /// <param name="text">Menu text to be shown on the UI</param>
        /// <param name="viewId">Tab identifier to be shown in logging activities</param>
        /// <param name="displayView">Display View for accessing the window view</param>
        /// <param name="command">Command object for attaching to the corresponding UI menu</param>
        public DisplayViewMenuItem(string text, string viewId, DisplayView displayView, ICommand command)
        {
            // Items start enabled; device capability checks can disable them later through the
            // internal setter.
            IsEnabled = true;
            Text = text;
            ViewId = viewId;
            DisplayView = displayView;
            Command = command;
            // Sub items start empty so callers can add nested entries without a null check.
            SubItems = new ObservableCollection<DisplayViewMenuItem>();
        }

        #region Properties

        /// <summary>
        /// Represents the device capability status for enabling or disabling the menu.
        /// </summary>
        public bool IsEnabled { get; internal set; }
        /// <summary>
        /// Represents the text of the item as to be shown on the screen.
        /// </summary>
        public string Text { get; }
        /// <summary>
        /// Represents the tab item id
        /// </summary>
        public string ViewId { get; }
        /// <summary>
        /// Represents the tab item for accessing its view
        /// </summary>
        public DisplayView DisplayView { get; }
        /// <summary>
        /// Represents the command attached to the corresponding UI menu
        /// </summary>
        public ICommand Command { get; }
        /// <summary>
        /// Collection of sub-items representing hierarchical menu structure.
        /// Allows recursive nesting for submenu support.
        /// </summary>
        public ObservableCollection<DisplayViewMenuItem> SubItems { get; internal set; }

        #endregion
    }
}
