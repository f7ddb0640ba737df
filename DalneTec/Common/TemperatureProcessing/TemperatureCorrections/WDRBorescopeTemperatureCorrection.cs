/*
 * Provides a fixed brightness curve for converting raw tenth-of-a-degree-Celsius readings into
 * blackbody brightness. It plugs into the table-based scale-shape base class by handing it a
 * lookup table and its Celsius span. The constructor converts that span with
 * TemperatureConverter.ConvertCelsiusToDeciKelvin and passes the step scaled by ten.
 * RawToBrightness shifts each raw reading from Celsius tenths to Kelvin tenths by adding 2731.5,
 * then defers to the inherited TemperaturedKToBrightness. For example, a raw 3000 (300.0 °C)
 * becomes 5731.5 before the lookup.
 */
namespace DalneTec.Common.TemperatureProcessing.TemperatureCorrections;

/// <summary>
/// WDR Borescope temperature correction.
/// </summary>
internal class WDRBorescopeTemperatureCorrection :
    ScaleShapeTableBasedTemperatureCorrection {

    #region Constants

    /// <summary>
    /// Lower end of the table in whole degrees Celsius; the first table entry belongs to this
    /// temperature. It is converted before reaching the base constructor.
    /// </summary>
    private const int MASTER_SCALE_SHAPE_MIN_C = 300;
    /// <summary>
    /// Upper end of the table in whole degrees Celsius. Together with the lower end and the step,
    /// it fixes the table length: (2650 - 300) / 10 + 1 = 236 entries.
    /// </summary>
    private const int MASTER_SCALE_SHAPE_MAX_C = 2650;
    /// <summary>
    /// Spacing between adjacent table entries in whole degrees. The constructor multiplies it by
    /// ten, giving 100, so it is in the same tenth-of-a-degree units as the converted range ends.
    /// </summary>
    private const int MasterScaleShapeStepC = 10;

    #endregion

    #region Static

    /// <summary>
    /// Brightness values, one per 10 °C step from 300 °C through 2650 °C, 236 in all. If the range
    /// constants or the step change, this table must change length to match. The ScaleshapeTable
    /// override returns this shared static array rather than a copy.
    /// </summary>
    private static readonly double[] MASTER_SCALE_SHAPE =
            {0,0,1,1,2,2,3,5,7,10,14,19,26,35,47,62,82,108,141,183,236,
             302,384,487,613,768,957,1187,1464,1799,2200,2679,3249,3924,
             4720,5657,6754,8035,9527,11257,13257,15564,18216,21255,24730,
             28691,33195,38303,44082,50605,57949,66199,75447,85792,97338,
             110199,124496,140358,157925,177343,198769,222368,248318,276804,
             308024,342186,379510,420226,464578,512820,565220,622058,683628,
             750237,822203,899862,983560,1073660,1170538,1274584,1386204,
             1505819,1633863,1770788,1917059,2073156,2239578,2416834,2605455,
             2805982,3018975,3245008,3484671,3738572,4007331,4291585,4591988,
             4909208,5243929,5596850,5968685,6360164,6772032,7205047,7659985,
             8137633,8638794,9164286,9714941,10291602,10895129,11526394,12186281,
             12875690,13595529,14346723,15130206,15946927,16797842,17683922,
             18606149,19565513,20563016,21599672,22676502,23794537,24954819,
             26158396,27406327,28699678,30039524,31426946,32863033,34348881,
             35885593,37474277,39116049,40812028,42563340,44371115,46236488,
             48160599,50144590,52189609,54296805,56467330,58702341,61002996,
             63370453,65805875,68310423,70885263,73531557,76250472,79043171,
             81910821,84854584,87875624,90975104,94154185,97414027,100755786,
             104180618,107689677,111284111,114965070,118733695,122591130,126538509,
             130576966,134707630,138931626,143250072,147664084,152174773,156783241,
             161490589,166297911,171206292,176216816,181330558,186548586,191871962,
             197301742,202838976,208484703,214239959,220105771,226083157,232173130,
             238376693,244694842,251128565,257678841,264346642,271132931,278038662,
             285064781,292212224,299481920,306874788,314391737,322033670,329801478,
             337696043,345718238,353868929,362148968,370559201,379100463,387773580,
             396579368,405518633,414592172,423800771,433145207,442626247,452244649,
             462001158,471896514,481931442,492106661,502422877,512880788,523481081,
             534224433,545111511,556142974,567319467,578641628,590110084,601725453,
             613488341,625399347,637459056,649668047};

    #endregion

    #region Overrides of TemperatureCorrection

    /// <summary>
    /// <see cref="TemperatureCorrection.RawDataType" />
    /// </summary>
    public override RawDataTypes RawDataType => RawDataTypes.DeciC;

    /// <summary>
    /// <see cref="ScaleShapeTableBasedTemperatureCorrection.ScaleshapeTable" />
    /// </summary>
    protected override double[] ScaleshapeTable => MASTER_SCALE_SHAPE;

    #endregion

    #region .Ctor

    /// <summary>
    /// <see cref="ScaleShapeTableBasedTemperatureCorrection.
    /// ScaleShapeTableBasedTemperatureCorrection" />
    /// </summary>
    public WDRBorescopeTemperatureCorrection() :
        base(TemperatureConverter.ConvertCelsiusToDeciKelvin(MASTER_SCALE_SHAPE_MIN_C),
             TemperatureConverter.ConvertCelsiusToDeciKelvin(MASTER_SCALE_SHAPE_MAX_C),
             MasterScaleShapeStepC * 10) {
    }

    #endregion

    #region Overrides of TemperatureCorrection

    /// <summary>
    /// Calculates blackbody brightness matching the specified raw value.
    /// </summary>
    /// <param name="rawValue">A value that represents the object temperature
    /// as measured by instrument's detector and related electronics</param>
    /// <returns>Brightness level in the instrument-defined format</returns>
    internal override double RawToBrightness(int rawValue) =>
        TemperaturedKToBrightness(rawValue + 2731.5);

    #endregion
}
