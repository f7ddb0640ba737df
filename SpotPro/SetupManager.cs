/*
 * Builds a starting layout from discovered devices. It reads the license to cap how many devices
 * get numbered names and passes the discovered list to the device service. It then returns one
 * SpotOverview view for each System5 or LMG device and one ScanGraph view for each Actuator. Any
 * exception is logged and gives an empty list, which MainWindow treats as a cue to open the layout
 * wizard.
 */
using DalneTec.Common;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings;
using DalneTec.Devices.Api;
using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SpotPro
{
    class SetupManager
    {
        public static async Task<List<ViewConfiguration>> RunLayout()
        {
            try
            {
                // Resolved through the service locator the Bootstrapper points at its Unity
                // container, so this must run after bootstrapping.
                SettingsBase settings = ServiceLocator.Current.GetInstance<SettingsBase>();
                DeviceService deviceService = ServiceLocator.Current.GetInstance<DeviceService>();
                ViewService viewService = ServiceLocator.Current.GetInstance<ViewService>();

                LicenseInfo info = ReadLicense(settings);
                // With no readable license, four devices get names, the same as the trial default.
                int deviceCount = info == null ? 4 : info.DeviceCount;

                var devicelist = await deviceService.DiscoverDevices();
                // One number sequence covers all types: with deviceCount 2 and devices System5,
                // Actuator, LMG, they become "Spot1" and "Actuator2", and the LMG keeps its
                // discovered name.
                int i = 1;
                foreach(var device in devicelist)
                {
                    if(i > deviceCount)
                    {
                        break;
                    }

                    device.Name = $"{ FriendlyName(device.Type)}{ i}";
                    i++;
                }

                // Checked after naming, so an empty discovery returns before ChangeDevices is
                // called.
                if (!devicelist.Any())
                {
                    return new List<ViewConfiguration>();
                }

                // Views are built from the devices ChangeDevices returns, and each view uses the
                // device's Name.
                var devices = deviceService.ChangeDevices(devicelist);

                var spots = devices.Where(x => x.Type == "System5" || x.Type == "LMG");
                var actuators = devices.Where(x => x.Type == "Actuator");

                var viewList = new List<ViewConfiguration>();
                
                foreach (var spot in spots)
                {
                    viewList.Add(ViewConfiguration.CreateSystem(DalneTec.Common.Enumerations.DisplayView.SpotOverview, spot.Name));
                }
                
                foreach (var actuator in actuators)
                {
                    viewList.Add(ViewConfiguration.CreateSystem(DalneTec.Common.Enumerations.DisplayView.ScanGraph, actuator.Name));
                }             

                return viewList;
            }
            catch (Exception e)
            {
                ErrorLogService.Error(typeof(SetupManager), "Error initialising auto layout", e, "RunLayout");

                return new List<ViewConfiguration>();
            }


        }

        private static LicenseInfo ReadLicense(SettingsBase settings)
        {
            try
            {
                Unpacker unpacker = new Unpacker(settings.ProductCode);
                // Only InvalidLicenseException becomes null; other errors propagate to RunLayout's
                // catch, which returns an empty list.
                return unpacker.Unpack(settings.MachineSettings.MachineKey, settings.MachineSettings.PublicServerKey, settings.LicenseSettings.LicenseKey);
            }
            catch (InvalidLicenseException)
            {
                return null;
            }
        }

        private static string FriendlyName(string type)
        {
            // Only System5 gets another name; every other type uses its type string as the name
            // prefix.
            if(type == "System5")
            {
                return "Spot";
            }
            return type;
        }

    }
}
