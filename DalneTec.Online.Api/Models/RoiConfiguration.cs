/*
 * Describes one configured region of interest on a device: its ids and names, type and geometry,
 * position, size and rotation, its temperature parameter choice, and connection start, end and
 * extra points. ConnectionPoints holds protobuf gRPC Point values directly rather than a plain
 * list.
 */
using System.ComponentModel;
using Google.Protobuf.Collections;
using DalneTec.Communication.Grpc;

namespace DalneTec.Online.Api.Models
{
    public class RoiConfiguration
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DeviceName { get; set; }
        public string DisplayName { get; set; }
        public string RoiType { get; set; }
        public string Geometry { get; set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public double RotationAngle { get; set; }
        public bool IsRoiTemperatureSelected { get; set; }
        public string RoiTempParameter { get; set; }
        public double ConnectionStartPointX { get; set; }
        public double ConnectionStartPointY { get; set; }
        public double ConnectionEndPointX { get; set; }
        public double ConnectionEndPointY { get; set; }
        /// <summary>
        /// Stays null unless a caller assigns it; no instance is created here.
        /// </summary>
        public RepeatedField<Point> ConnectionPoints { get; set; }
        public string RoiTempAlarm { get; set; }
    }
}
