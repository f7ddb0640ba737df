/*
 * Applications an ROI can belong to: ImagePro, SDS or Spot.
 */
namespace DalneTec.Common.Enumerations;

public enum RoiApplicationType
{
    ImagePro,
    SDS,
    Spot
}
