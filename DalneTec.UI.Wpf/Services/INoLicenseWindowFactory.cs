/*
 * Creates a new NoLicenceWindow on each call to Create.
 */
using DalneTec.UI.Wpf.Views;

namespace DalneTec.UI.Wpf.Services;

public interface INoLicenseWindowFactory
{
    NoLicenceWindow Create();
}
