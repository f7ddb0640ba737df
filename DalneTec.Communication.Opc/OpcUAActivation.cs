/*
 * Sets the OPC UA SDK license key and prints a console notice if the license reports itself
 * expired; any exception raised while doing so is swallowed.
 */
using System;

using Opc.UaFx;

namespace DalneTec.Communication.Opc
{
    public class OpcUAActivation
    {
        public static void Activate()
        {
            try
            {
                Licenser.LicenseKey = "YOUR-OPC-UA-SDK-LICENSE-KEY";
                if (Licenser.LicenseInfo.IsExpired)
                {
                    Console.WriteLine("The OPA UA SDK license is expired!");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
