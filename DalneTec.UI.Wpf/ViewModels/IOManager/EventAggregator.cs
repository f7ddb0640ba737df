/*
 * Declares four Prism events that carry no payload, used as signals between view models, and a
 * static helper for classifying I/O modules. Helper sorts modules into hosts and sub-modules by
 * the start of their UniqueId, builds a grouping key from that, and restarts a stopped I/O server
 * without Modbus.
 */
using DalneTec.Common;
using DalneTec.Devices.Api.IO;
using DalneTec.Devices.IOModules;
using Prism.Events;
using System;
using System.Runtime.CompilerServices;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    public class ModuleConfigurationEvent : PubSubEvent
    {
    }

    public class PairConfigurationEvent : PubSubEvent
    {
    }

    public class UpdateChannelTreeEvent : PubSubEvent
    {
    }

    public class RegisterChangedEvent : PubSubEvent
    {
    }

    public static class Helper
    {
        public static bool HasSubModules(IIOModule module)
        {
            // Only a module whose UniqueId starts with CX9001 is treated as a host of sub-modules.
            return module.UniqueId.StartsWith("CX9001");
        }

        public static bool IsSubModule(IIOModule module)
        {
            return
                module.UniqueId.StartsWith("EL1004") ||
                module.UniqueId.StartsWith("EL2624") ||
                module.UniqueId.StartsWith("EL3112") ||
                module.UniqueId.StartsWith("EL4014");
        }

        public static string GroupKey(IIOModule module)
        {
            // Sub-modules are keyed by name and address, so same-named sub-modules on different
            // hosts group apart; name N at address 3 gives "N_3", while other modules use the name
            // alone.
            return IsSubModule(module) ? $"{module.Name}_{module.Address}" : module.Name;
        }

        /// <summary>
        /// Brings a stopped I/O server back up without a Modbus link so it is not left stopped. A
        /// failure to restart is only logged.
        /// </summary>
        public static void RestartWithoutModbus(IOServer server, Type source, [CallerMemberName] string methodName = default)
        {
            // A running server is left as it is.
            if (server.IsRunning)
            {
                return;
            }

            try
            {
                // Modbus is cleared before Start so the server comes back up without a Modbus
                // link.
                server.SetModbus(null);
                server.Start();
            }
            catch (Exception restartEx)
            {
                ErrorLogService.Error(source, "Error restarting io server", restartEx, methodName);
            }
        }
    }
}
