/*
 * Module view model that always reports having sub-modules, pushes SimulateInputs down to each
 * sub-module, and widens itself by one per sub-module.
 */
using DalneTec.Devices.IOModules;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    public class BeckhoffModuleViewModel : ModuleViewModel
    {
        public BeckhoffModuleViewModel(IIOModule module) 
            : base(module)
        {
        }

        public override bool HasSubModules => true;
        public override bool IsSubModule => false;

        public override bool SimulateInputs
        {
            get => base.SimulateInputs;
            set
            {
                base.SimulateInputs = value;
                SubModules.ForEach(sm => sm.SimulateInputs = value);
            }
        }

        /// <summary>
        /// Width counts this module plus each sub-module, so 3 sub-modules give a width of 4.
        /// </summary>
        public override int ModuleWidth => SubModules.Count + 1;
    }
}
