/*
 * Entity mapped to the Frame table that describes one captured frame for a named device. It holds
 * the frame's file path, an optional preview image as raw bytes, a camera type, a label and
 * trigger details stored as XML.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DalneTec.DALTATO.Common.EntityDataModel
{
    [Table("Frame")]
    public class Frame
    {
        public int FrameId { set; get; }

        public DateTime DateTime { set; get; }

        [Required]
        [StringLength(250)]
        public string Path { set; get; }

        [Required]
        [StringLength(50)]
        public string DeviceName { set; get; }

        public int IsTriggered { set; get; } = 0;

        public byte[] PreviewImage { set; get; }

        /// <summary>
        /// MinTemp and MaxTemp are nullable, so a frame can be saved without a temperature range.
        /// </summary>
        public double? MinTemp { set; get; }

        public double? MaxTemp { set; get; }

        public int CameraType { get; set; }

        [StringLength(100)]
        public string Label { set; get; }

        [Column(TypeName = "xml")]
        public string TriggerInformation { set; get; }
    }
}
