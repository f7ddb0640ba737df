/*
 * Entity mapped to the DataTag table that holds one timestamped tag reading for a named device.
 * Each row can carry an optional numeric value, a label and trigger details stored as XML.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DalneTec.DALTATO.Common.EntityDataModel
{
    ///<summary>Specifies data tags.</summary>
    [Table("DataTag")]
    public class DataTag
    {
        public int DataTagId { set; get; }

        public DateTime DateTime { set; get; }

        [Required]
        [StringLength(50)]
        public string DeviceName { set; get; }

        [Required]
        [StringLength(50)]
        public string TagName { set; get; }

        /// <summary>
        /// Starts at 0 on each newly built instance.
        /// </summary>
        public int IsTriggered { set; get; } = 0;

        [StringLength(100)]
        public string Label { set; get; }

        public double? Value { set; get; }

        [Column(TypeName = "xml")]
        public string TriggerInformation { set; get; }

        public Int16? DataContext { set; get; }

        /// <summary>
        /// Built on each read by joining the device and tag names with an underscore, e.g.
        /// DeviceName "Pump1" and TagName "Flow" give "Pump1_Flow".
        /// </summary>
        public string TagId => DeviceName + "_" + TagName;
    }
}
