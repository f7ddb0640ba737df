/*
 * Module view model that always reports having no sub-modules; everything else comes from
 * ModuleViewModel.
 */
using DalneTec.Devices.IOModules;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    public class MoxaModuleViewModel : ModuleViewModel
    {
        public MoxaModuleViewModel(IIOModule module)
            : base(module)
        {
        }

        public override bool HasSubModules => false;
    }
}
