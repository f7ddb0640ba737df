namespace DalneTec.Common.Licensing;

/// <summary>
/// Base products take 0 to 6. Lips and the later members have explicit codes, so inserting a member
/// does not change them.
/// </summary>
public enum ProductCode
{
    SpotViewer = 0,
    ImageViewer,
    ScanViewer,
    FileBrowser,
    Viralert,
    AssetMonitor,
    ImageProReformer,
    Lips = 99,
    WCA_5 = 100,
    WCA_5GT = 110,
    SpotPro_1 = 200,
    ImagePro_1 = 300,
    ImagePro_2 = 310,
    ScanPro_1 = 400,
    ScanProGT_1 = 480,
    CyclopsPro_1 = 500,
    ImageProSDS_1 = 600,
    Studio_1 = 900,

    // Products the screens tell apart: FSD logs to no database, ITP licences carry ImagePro
    // feature flags, IVisionProbe logs no ROI tags.
    FSD = 700,
    ITP = 800,
    IVisionProbe = 1000,
}
