/*
 * Holds five isotherm color groups and turns any change in one of them into an editor-level
 * IsothermChanged event. The constructor creates each group and subscribes the same handler to it,
 * so a property edit or an up/down shift in any group is passed outward. Dispose removes those
 * subscriptions once. The all-groups commands shift every group by one step. DisplayPalette is an
 * array assigned from outside that only raises a change notification.
 */
using System;
using System.Windows.Input;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels;

public class IsothermPaletteEditorViewModel : BindableBase, IDisposable
{
    private bool _isDisposed;
    private System.Windows.Media.Color[] _displayPalette;

    public IsothermPaletteEditorViewModel()
    {
        AllGroupsUpCommand = new DelegateCommand(AllGroupsUp);
        AllGroupsDownCommand = new DelegateCommand(AllGroupsDown);

        ColorGroup5 = new IsothermColorGroup();
        // Each group gets the shared handler right after it is created; the handler ignores which
        // group sent the event.
        ColorGroup5.IsothermGroupChanged += IsothermGroupChanged;
        ColorGroup4 = new IsothermColorGroup();
        ColorGroup4.IsothermGroupChanged += IsothermGroupChanged;
        ColorGroup3 = new IsothermColorGroup();
        ColorGroup3.IsothermGroupChanged += IsothermGroupChanged;
        ColorGroup2 = new IsothermColorGroup();
        ColorGroup2.IsothermGroupChanged += IsothermGroupChanged;
        ColorGroup1 = new IsothermColorGroup();
        ColorGroup1.IsothermGroupChanged += IsothermGroupChanged;
    }

    /// <summary>
    /// Raised when the isotherm color scheme has been updated.
    /// </summary>
    public event EventHandler IsothermChanged;

    /// <summary>
    /// Command to move the groups up by one
    /// </summary>
    public ICommand AllGroupsUpCommand { get; private set; }

    /// <summary>
    /// Command to move the groups down by one
    /// </summary>
    public ICommand AllGroupsDownCommand { get; private set; }

    /// <summary>
    /// Passes a group event on unchanged, so one AllGroupsUp or AllGroupsDown call can raise
    /// IsothermChanged up to five times, once for each enabled group that moved.
    /// </summary>
    private void IsothermGroupChanged(object sender, EventArgs e)
    {
        OnIsothermChanged();
    }

    private void OnIsothermChanged()
    {
        IsothermChanged?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Move all groups up one
    /// </summary>
    private void AllGroupsUp()
    {
        // Each group shifts only if its own IsEnabled is true, so disabled groups keep their
        // ranges; for example, an enabled group at 20 to 30 becomes 21 to 31.
        ColorGroup5.GroupUp();
        ColorGroup4.GroupUp();
        ColorGroup3.GroupUp();
        ColorGroup2.GroupUp();
        ColorGroup1.GroupUp();
    }

    /// <summary>
    /// Move all groups down one
    /// </summary>
    private void AllGroupsDown()
    {
        ColorGroup5.GroupDown();
        ColorGroup4.GroupDown();
        ColorGroup3.GroupDown();
        ColorGroup2.GroupDown();
        ColorGroup1.GroupDown();
    }

    public void Dispose()
    {
        // The flag makes every Dispose call after the first do nothing.
        if (!_isDisposed)
        {
            if (ColorGroup5 != null)
            {
                ColorGroup5.IsothermGroupChanged -= IsothermGroupChanged;
            }

            if (ColorGroup4 != null)
            {
                ColorGroup4.IsothermGroupChanged -= IsothermGroupChanged;
            }

            if (ColorGroup3 != null)
            {
                ColorGroup3.IsothermGroupChanged -= IsothermGroupChanged;
            }

            if (ColorGroup2 != null)
            {
                ColorGroup2.IsothermGroupChanged -= IsothermGroupChanged;
            }

            if (ColorGroup1 != null)
            {
                ColorGroup1.IsothermGroupChanged -= IsothermGroupChanged;
            }

            _isDisposed = true;
        }
    }
    public IsothermColorGroup ColorGroup5 { get; private set; }
    public IsothermColorGroup ColorGroup4 { get; private set; }
    public IsothermColorGroup ColorGroup3 { get; private set; }
    public IsothermColorGroup ColorGroup2 { get; private set; }
    public IsothermColorGroup ColorGroup1 { get; private set; }

    /// <summary>
    /// Nothing in this class builds the array from the groups; a caller assigns it, and the setter
    /// only notifies bindings.
    /// </summary>
    public System.Windows.Media.Color[] DisplayPalette
    {
        get => _displayPalette;
        set
        {
            _displayPalette = value;
            RaisePropertyChanged(nameof(DisplayPalette));
        }
    }
}
