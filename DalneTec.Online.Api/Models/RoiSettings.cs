/*
 * Lists a device's configured regions of interest with a flag to show them; the constructor starts
 * the list empty rather than null.
 */
using System.Collections.Generic;
using DalneTec.Communication.Grpc;

namespace DalneTec.Online.Api.Models
{
    public class RoiSettings
    {
        public RoiSettings()
        {
            this.ListRoiConfiguration = new List<RoiConfiguration>();
        }
        public bool ShowRois { get; set; }
        public List<RoiConfiguration> ListRoiConfiguration { get; set; }
    }
}
