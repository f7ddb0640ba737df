/*
 * Base model types numbered from 1, so a default 0 matches no member.
 */
namespace DalneTec.Common.Settings.Glass;

public enum BaseModelType
{
    GlassFlameClassification = 1,
    GlassBatchSegmentation,
}
