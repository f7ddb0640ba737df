/*
 * A row of the Recording table: Required and StringLength make Path (up to 250 characters) and
 * DeviceName (up to 50) mandatory and cap Label at 100, while the nullable temperature, frame-rate
 * and duration values may be left empty.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DalneTec.DALTATO.Common.EntityDataModel
{
    [Table("Recording")]
    public class Recording
    {
        public int RecordingId { set; get; }

        public DateTime DateTime { set; get; }

        [Required]
        [StringLength(250)]
        public string Path { set; get; }

        [Required]
        [StringLength(50)]
        public string DeviceName { set; get; }

        public int IsTriggered { set; get; } = 0;

        public byte[] PreviewImage { set; get; }

        public double? MinTemp { set; get; }

        public double? MaxTemp { set; get; }

        public double? FrameRate { set; get; }

        /// <summary>
        /// Length of the recording in seconds.
        /// </summary>
        public long? Duration { set; get; }

        public int CameraType { get; set; }

        [StringLength(100)]
        public string Label { set; get; }
    }
}
