/*
 * Spot extrusion device choices valued 0 to 4, each with a LocalizableDescription read from
 * CommonStrings. The keys are the bare member names, such as "Exit", without the enum-name prefix
 * that ScannerErrorTypes uses.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;
using DalneTec.DALTATO.Common.Resources;

namespace DalneTec.DALTATO.Common
{
    /// <summary>
    /// An enum describing methods of spot extrusion
    /// </summary>
    public enum SpotExtrusionDeviceEnum
    {
        [LocalizableDescription("Quench", typeof(CommonStrings))]
        Quench = 0,
        [LocalizableDescription("Billet", typeof(CommonStrings))]
        Billet = 1,
        [LocalizableDescription("Die", typeof(CommonStrings))]
        Die = 2,
        [LocalizableDescription("Exit", typeof(CommonStrings))]
        Exit = 3,
        [LocalizableDescription("Actuator", typeof(CommonStrings))]
        Actuator = 4
    }
}
