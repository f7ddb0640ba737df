/*
 * Holds one timestamped reading of a named tag on a named device, with an optional value, label,
 * trigger details and context.
 */
using System;

namespace DalneTec.Common.Model {
    public class DataTag {
        public int DataTagId { get; set; }
        public DateTime DateTime { get; set; }
        public string DeviceName { get; set; }
        public string TagName { get; set; }
        public int IsTriggered { get; set; }
        public string? Label { get; set; }

        public double? Value { get; set; }
        public string? TriggerInformation { get; set; }
        /// <summary>
        /// Joins the two names with an underscore: device "Pump" and tag "Flow" give "Pump_Flow".
        /// </summary>
        public string TagId {
            get {
                return (DeviceName + "_" + TagName);
            }
        }

        public short? DataContext { get; set; }
    }
}
