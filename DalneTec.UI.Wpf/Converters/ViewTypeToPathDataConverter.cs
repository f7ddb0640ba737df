/*
 * Turns a bound view-type value into a small vector icon. Convert reads the value as a DisplayView
 * and builds a new Canvas, sized for that case, holding one drawn element or a few stacked ones.
 * Most cases parse one of the path-markup constants below into a Path. Some draw several constants
 * into a DrawingGroup that fills a 16 by 16 Rectangle, and others place text from application
 * resources inside a Viewbox. The two private helpers build the 100 by 100 text and path variants
 * that several cases share, and ConvertBack refuses to run, so the conversion works one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using DalneTec.Common;
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.Converters
{
    /// <summary>
    /// Implements IValueConverter so it can be named in a binding. It keeps no state between calls:
    /// every field is a constant and each call builds new elements, so one instance can serve many
    /// bindings at the same time.
    /// </summary>
    public class ViewTypeToPathDataConverter : IValueConverter
    {
        /// <summary>
        /// Geometry for both the Inspection and InspectionDuplex cases. It is parsed again on every
        /// such conversion, and nothing caches the resulting Geometry.
        /// </summary>
        private const string SpotPathData = "M39.45974,63.951893 L39.796852,64.201797 C41.972027,65.751114 44.516689,66.815308 47.272949,67.236458 L47.438023,67.257431 47.438023,99.875999 47.365032,99.873222 C35.56197,99.274918 24.838779,94.583519 16.586546,87.190125 L16.396145,87.015724 z M60.416317,63.951851 L83.480026,87.015564 83.289452,87.190125 C75.037224,94.583519 64.314034,99.274918 52.510967,99.873222 L52.437973,99.875999 52.437973,67.257431 52.60305,67.236458 C55.359306,66.815308 57.903973,65.751114 60.079147,64.201797 z M67.258934,52.438004 L99.875999,52.438004 99.800613,53.66597 C98.964806,65.006035 94.346825,75.294472 87.203217,83.274704 L87.015434,83.479897 63.952694,60.41716 64.283165,59.963776 C65.687607,57.957924 66.682068,55.643932 67.144928,53.143425 z M0,52.437996 L32.617062,52.437996 32.731071,53.143425 C33.193932,55.643932 34.188393,57.957924 35.592838,59.963776 L35.923367,60.417244 12.860746,83.480087 12.672782,83.274704 C5.5291748,75.294472 0.91118759,65.006035 0.075380795,53.66597 z M49.938,37.437927 C56.841492,37.437927 62.437874,43.034397 62.437874,49.938 62.437874,56.841606 56.841492,62.438076 49.938,62.438076 43.034504,62.438076 37.438126,56.841606 37.438126,49.938 37.438126,43.034397 43.034504,37.437927 49.938,37.437927 z M12.860574,16.396107 L35.923306,39.458839 35.592838,39.912228 C34.188393,41.918083 33.193932,44.232075 32.731071,46.732578 L32.617062,47.437996 0,47.437996 0.075380795,46.21003 C0.91118759,34.869965 5.5291753,24.581526 12.672784,16.601295 z M87.015251,16.395906 L87.203224,16.601295 C94.346825,24.581526 98.964806,34.869961 99.800613,46.210026 L99.875999,47.438 67.258934,47.438 67.144928,46.732574 C66.682068,44.232071 65.687607,41.918079 64.283165,39.912228 L63.952633,39.458755 z M52.437973,0 L52.510967,0.0027741322 C64.314034,0.60108197 75.037224,5.2924838 83.289459,12.685875 L83.479851,12.860274 60.416252,35.924103 60.079147,35.674202 C57.903973,34.124878 55.35931,33.060688 52.60305,32.639534 L52.437973,32.618561 z M47.438023,0 L47.438023,32.618561 47.272949,32.639534 C44.516689,33.060688 41.972027,34.124878 39.796852,35.674202 L39.459686,35.924149 16.395971,12.860438 16.586548,12.685875 C24.838779,5.2924838 35.56197,0.60108191 47.365032,0.0027741322 Z";
        /// <summary>
        /// The three Scan strings are drawn together into one DrawingGroup for ScanView. In path
        /// markup a leading F1 selects the Nonzero fill rule, and strings without it fill with
        /// EvenOdd.
        /// </summary>
        private const string ScanPathData1 = "F1M2.9997,5.0002L-0.000300000000000189,8.0002 2.9997,10.9992 5.0007,10.9992 2.9997,9.0002 6.0007,9.0002 6.0007,7.0002 2.9997,7.0002 5.0007,5.0002z";
        private const string ScanPathData2 = "F1M13,5L11,5 13,7 10,7 10,9 13,9 11,11 13,11 16,8z";
        private const string ScanPathData3 = "F1M7,15L9,15 9,1 7,1z";
        /// <summary>
        /// Shared by LiveView and LiveDuplex. The two cases differ only in fill colour.
        /// </summary>
        private const string LiveCameraPathData = "F1 M 48,3L 48,39L 0,39L 0,3L 12.87,3L 15.87,0L 32.13,0L 35.13,3L 48,3 Z M 45,6L 33.87,6L 30.87,3L 17.13,3L 14.13,6L 3,6L 3,36L 45,36L 45,6 Z M 24,9C 25.655,9 27.2137,9.3125 28.6763,9.9375C 30.1388,10.5625 31.4125,11.4175 32.4975,12.5025C 33.5825,13.5875 34.4375,14.8613 35.0625,16.3238C 35.6875,17.7863 36,19.345 36,21C 36,22.655 35.6875,24.2137 35.0625,25.6763C 34.4375,27.1387 33.5825,28.4125 32.4975,29.4975C 31.4125,30.5825 30.1388,31.4375 28.6763,32.0625C 27.2137,32.6875 25.655,33 24,33C 22.345,33 20.7863,32.6875 19.3237,32.0625C 17.8612,31.4375 16.5875,30.5825 15.5025,29.4975C 14.4175,28.4125 13.5625,27.1387 12.9375,25.6763C 12.3125,24.2137 12,22.655 12,21C 12,19.345 12.3125,17.7863 12.9375,16.3238C 13.5625,14.8613 14.4175,13.5875 15.5025,12.5025C 16.5875,11.4175 17.8612,10.5625 19.3237,9.9375C 20.7863,9.3125 22.345,9 24,9 Z M 24,30C 25.235,30 26.3988,29.7612 27.4913,29.2838C 28.5838,28.8062 29.5363,28.1613 30.3488,27.3488C 31.1613,26.5363 31.8062,25.5837 32.2837,24.4913C 32.7612,23.3987 33,22.235 33,21C 33,19.765 32.7612,18.6013 32.2837,17.5087C 31.8062,16.4163 31.1613,15.4637 30.3488,14.6512C 29.5363,13.8387 28.5838,13.1938 27.4913,12.7162C 26.3988,12.2388 25.235,12 24,12C 22.765,12 21.6013,12.2388 20.5088,12.7162C 19.4162,13.1938 18.4637,13.8387 17.6512,14.6512C 16.8387,15.4637 16.1938,16.4163 15.7163,17.5087C 15.2388,18.6013 15,19.765 15,21C 15,22.235 15.2388,23.3987 15.7163,24.4913C 16.1938,25.5837 16.8387,26.5363 17.6512,27.3488C 18.4637,28.1613 19.4162,28.8062 20.5088,29.2838C 21.6013,29.7612 22.765,30 24,30 Z M 7.5,9C 7.905,9 8.25625,9.14874 8.55375,9.44623C 8.85125,9.74371 9,10.095 9,10.5C 9,10.905 8.85125,11.2563 8.55375,11.5538C 8.25625,11.8513 7.905,12 7.5,12C 7.095,12 6.74375,11.8513 6.44625,11.5538C 6.14875,11.2563 6,10.905 6,10.5C 6,10.095 6.14875,9.74371 6.44625,9.44623C 6.74375,9.14874 7.095,9 7.5,9 Z ";
        /// <summary>
        /// The three Playback strings make the CollectionView icon. The first two are filled black
        /// and the third green, all within one DrawingGroup.
        /// </summary>
        private const string PlaybackPathData1 = "F1M8.5,7C7.672,7 7,7.672 7,8.5 7,9.328 7.672,10 8.5,10 9.328,10 10,9.328 10,8.5 10,7.672 9.328,7 8.5,7";
        private const string PlaybackPathData2 = "F1M13,7L12,7 12,6 13,6z M8.5,11C7.12,11 6,9.881 6,8.5 6,7.119 7.12,6 8.5,6 9.881,6 11,7.119 11,8.5 11,9.881 9.881,11 8.5,11 M13,5L11,5 10,4 7.944,4 3,6.966 3,11 4,12 13,12 14,11 14,6z";
        private const string PlaybackPathData3 = "F1M1,1L6,4 1,7z";
        /// <summary>
        /// Used by both LogView and NamlogView. This string uses lowercase relative commands, which
        /// Geometry.Parse reads just as it reads the absolute ones in the other constants.
        /// </summary>
        private const string TrendPathData = "M1 1v13h14v-13h-14zm1 1h11.199l-4.162 3.33-3-3-4.037 3.229v-3.559zm12 11h-12v-1.293l3.037-3.037 5.033 4.026 3.93-4.715v5.019zm0-6.581l-4.07 4.885-4.967-3.974-2.963 2.963v-3.452l3.963-3.171 3 3 5.037-4.029v3.778z";
        /// <summary>
        /// Reused by three cases: DataView, NumericEditor and SensorView.
        /// </summary>
        private const string DataPathData = "F1 M 0,21L 0,18L 3,18L 3,21L 0,21 Z M 0,12L 0,9L 3,9L 3,12L 0,12 Z M 9,12L 9,9L 48,9L 48,12L 9,12 Z M 0,3L 0,0L 3,0L 3,3L 0,3 Z M 9,0L 48,0L 48,3L 9,3L 9,0 Z M 9,21L 9,18L 48,18L 48,21L 9,21 Z M 0,30L 0,27L 3,27L 3,30L 0,30 Z M 9,30L 9,27L 48,27L 48,30L 9,30 Z";
        /// <summary>
        /// Used only by the Gauge case.
        /// </summary>
        private const string GaugePathData = "F1 M 11.8125,33.255C 12.2675,33.415 12.6787,33.635 13.0463,33.915C 13.4138,34.195 13.73,34.5225 13.995,34.8975C 14.26,35.2725 14.4625,35.6825 14.6025,36.1275C 14.7425,36.5725 14.8125,37.03 14.8125,37.5C 14.8125,38.125 14.695,38.7113 14.46,39.2588C 14.225,39.8062 13.905,40.2825 13.5,40.6875C 13.095,41.0925 12.6187,41.4125 12.0712,41.6475C 11.5238,41.8825 10.9375,42 10.3125,42C 9.6875,42 9.10126,41.8825 8.55374,41.6475C 8.00626,41.4125 7.53,41.0925 7.125,40.6875C 6.72,40.2825 6.39999,39.8062 6.16499,39.2588C 5.93001,38.7113 5.8125,38.125 5.8125,37.5C 5.8125,37.03 5.88251,36.5725 6.02249,36.1275C 6.16251,35.6825 6.36624,35.2725 6.63376,34.8975C 6.90126,34.5225 7.2175,34.195 7.58249,33.915C 7.94751,33.635 8.3575,33.415 8.8125,33.255L 8.8125,24L 11.8125,24L 11.8125,33.255 Z M 17.8125,30.915C 18.7025,31.9 19.3938,33.0013 19.8862,34.2188C 20.3788,35.4362 20.625,36.71 20.625,38.04C 20.625,39.445 20.3475,40.7525 19.7925,41.9625C 19.2375,43.1725 18.4875,44.2238 17.5425,45.1163C 16.5975,46.0088 15.5,46.7125 14.25,47.2275C 13,47.7425 11.6875,48 10.3125,48C 8.9375,48 7.625,47.7425 6.375,47.2275C 5.125,46.7125 4.0275,46.0088 3.0825,45.1163C 2.13751,44.2238 1.38751,43.1725 0.832504,41.9625C 0.277496,40.7525 0,39.445 0,38.04C 0,36.71 0.246246,35.4362 0.738754,34.2188C 1.23126,33.0013 1.9225,31.9 2.8125,30.915L 2.8125,7.5C 2.8125,6.47003 3.00751,5.50128 3.39751,4.59375C 3.78751,3.68625 4.32251,2.89252 5.0025,2.21249C 5.68251,1.53253 6.48,0.993744 7.39499,0.596283C 8.31001,0.198792 9.2825,0 10.3125,0C 11.3425,0 12.3112,0.198792 13.2188,0.596283C 14.1263,0.993744 14.92,1.53253 15.6,2.21249C 16.28,2.89252 16.8188,3.68625 17.2163,4.59375C 17.6137,5.50128 17.8125,6.47003 17.8125,7.5L 17.8125,30.915 Z M 10.3125,45C 11.2825,45 12.2088,44.82 13.0913,44.46C 13.9738,44.1 14.7513,43.6075 15.4238,42.9825C 16.0963,42.3575 16.6313,41.615 17.0288,40.755C 17.4262,39.895 17.625,38.975 17.625,37.995C 17.625,36.82 17.3675,35.745 16.8525,34.77C 16.3375,33.795 15.6575,32.915 14.8125,32.13L 14.8125,7.5C 14.8125,6.875 14.695,6.28876 14.46,5.74127C 14.225,5.19379 13.905,4.7175 13.5,4.3125C 13.095,3.90753 12.6187,3.58749 12.0712,3.35251C 11.5238,3.11752 10.9375,3 10.3125,3C 9.6875,3 9.10126,3.11752 8.55374,3.35251C 8.00626,3.58749 7.53,3.90753 7.125,4.3125C 6.72,4.7175 6.39999,5.19379 6.16499,5.74127C 5.93001,6.28876 5.8125,6.875 5.8125,7.5L 5.8125,32.13C 4.9675,32.915 4.28751,33.795 3.77249,34.77C 3.25751,35.745 3,36.82 3,37.995C 3,38.975 3.19876,39.895 3.59625,40.755C 3.99374,41.615 4.52876,42.3575 5.20125,42.9825C 5.87375,43.6075 6.65126,44.1 7.53375,44.46C 8.41626,44.82 9.3425,45 10.3125,45L 10.3125,46.5L 10.3125,45 Z ";
        private const string HistogramPathData = "F1M7,10L3,10 3,13 7,13z M10,6L3,6 3,9 10,9z M13,5L3,5 3,2 13,2z";
        private const string ProfilePathData = "F1M14,3L9,9 5,5 2,8.223 2,2 14,2z M14,13L2,13 2,10 5,7 9,11 14,5z M1,14L15,14 15,1 1,1z";
        /// <summary>
        /// Used by both SimpleValue and Value, each stretched into a 20.625 by 48 slot.
        /// </summary>
        private const string SimpleValuePathData = "F1 M 33,42L 33,45L 0,45L 0,42L 33,42 Z M 5.08502,39L 1.92001,39L 14.9325,0L 18.0675,0L 31.08,39L 27.915,39L 23.9325,27L 9.0675,27L 5.08502,39 Z M 10.08,24L 22.92,24L 16.5,4.755L 10.08,24 Z ";
        /// <summary>
        /// Used by IOModules, the only case that stretches its Path with Uniform rather than Fill.
        /// </summary>
        private const string IOModulesPathData = "M6,21.800018C3.3999939,21.800018 1.2999878,23.800018 1.2999878,26.300018 1.2999878,28.800018 3.3999939,30.800018 6,30.800018 8.6000061,30.800018 10.700012,28.800018 10.700012,26.300018 10.600006,23.800018 8.6000061,21.800018 6,21.800018z M6,11.5C3.3999939,11.5 1.2999878,13.5 1.2999878,16 1.2999878,18.5 3.3999939,20.5 6,20.5 8.6000061,20.5 10.700012,18.5 10.700012,16 10.600006,13.5 8.6000061,11.5 6,11.5z M6,1.3000183C3.3999939,1.3000183 1.2999878,3.3000183 1.2999878,5.8000183 1.2999878,8.3000183 3.3999939,10.300018 6,10.300018 8.6000061,10.300018 10.700012,8.3000183 10.700012,5.8000183 10.600006,3.3000183 8.6000061,1.3000183 6,1.3000183z M0,0L12,0 12,32 0,32z";
        /// <summary>
        /// Passed to GetGlassIconFromSvgVector for the GlassChart case.
        /// </summary>
        private const string GlassPathData = "M15.515997,17C15.647997,20.516,16.600997,24,18.522997,24L18.580997,24C20.568997,24,21.373997,20.4,21.485997,17z M14.499997,15L22.499997,15C23.052997,15,23.499997,15.448,23.499997,16L23.499997,16.152C23.499997,18.881672,23.092917,24.947869,19.550754,25.879051L19.5,25.890955 19.5,30 22,30C22.552002,30 23,30.447998 23,31 23,31.552002 22.552002,32 22,32L15,32C14.447998,32 14,31.552002 14,31 14,30.447998 14.447998,30 15,30L17.5,30 17.5,25.865748 17.32243,25.811763C13.798125,24.632574,13.499997,18.245438,13.499997,16.152L13.499997,16C13.499997,15.448,13.947997,15,14.499997,15z M5,9L5,12.916 4.25,13.110001C2.9250002,13.452999,2,14.641,2,16L2,30 10,30 10,16C10,14.641,9.0749998,13.452999,7.75,13.110001L7,12.916 7,9z M5,2L5,7 7,7 7,2z M3,0L9,0 9,7 9,9 9,11.431999C10.799,12.215,12,13.997,12,16L12,32 0,32 0,16C0,13.997,1.2010002,12.215,3,11.431999L3,9 3,7z";
        /// <summary>
        /// Used by the SlagChart case at 32 by 32.
        /// </summary>
        private const string SlagPathData = "M22.093003,16L24.093003,16 24.093003,23.523982 27.243993,20.372992 28.65799,21.786989 23.031003,27.413977 17.529017,21.911988 18.943014,20.497992 22.093003,23.647983z M23.093003,15C19.233018,15 16.093003,18.140991 16.093003,22 16.093003,25.859009 19.233018,29 23.093003,29 26.952989,29 30.093003,25.859009 30.093003,22 30.093003,18.140991 26.952989,15 23.093003,15z M23.093003,13C28.055009,13 32.093003,17.036987 32.093003,22 32.093003,26.963013 28.055009,31 23.093003,31 18.130998,31 14.093003,26.963013 14.093003,22 14.093003,17.036987 18.130998,13 23.093003,13z M2.8934402,2L10.403549,13 14.784612,13 22.29472,2z M1.0004139,0L24.187747,0C24.558753,0 24.898758,0.20499992 25.07176,0.53299999 25.245763,0.86100006 25.222762,1.2580004 25.01376,1.5629997L16.138631,14.563 16.093003,14.622032 16.093003,14.871C15.273003,15.676001,14.598003,16.624001,14.093003,17.670002L14.093003,15.000001 11.093003,15.000001 11.093003,24.780005 14.093003,26.412004 14.093003,26.330005C14.533003,27.242005 15.106003,28.075006 15.789003,28.808005 15.733003,28.862006 15.673003,28.913006 15.604003,28.953006 15.447003,29.047007 15.270003,29.094006 15.093003,29.094006 14.929003,29.094006 14.764003,29.054007 14.615003,28.973006L9.6150031,26.254004C9.2930031,26.078005,9.0930033,25.741005,9.0930033,25.375005L9.0930033,14.619245 9.0495296,14.563 0.17440128,1.5629997C-0.034601212,1.2580004 -0.057601929,0.86100006 0.11540031,0.53299999 0.28940296,0.20499992 0.62940788,0 1.0004139,0z";
        /// <summary>
        /// Passed to GetGlassIconFromSvgVector for the MultiChart case.
        /// </summary>
        private const string MultiChartPathData = "M5.11413 8.35688C4.75894 8.56999 4.64377 9.03069 4.85688 9.38587C5.06999 9.74106 5.53069 9.85623 5.88587 9.64312L5.11413 8.35688ZM10.5 6L10.95 5.4C10.7061 5.21704 10.3756 5.19999 10.1141 5.35688L10.5 6ZM14.5 9L14.05 9.6C14.3236 9.80522 14.7014 9.79932 14.9685 9.58565L14.5 9ZM19.9685 5.58565C20.292 5.32689 20.3444 4.85493 20.0857 4.53148C19.8269 4.20803 19.3549 4.15559 19.0315 4.41435L19.9685 5.58565ZM17.75 19C17.75 19.4142 18.0858 19.75 18.5 19.75C18.9142 19.75 19.25 19.4142 19.25 19H17.75ZM19.25 11C19.25 10.5858 18.9142 10.25 18.5 10.25C18.0858 10.25 17.75 10.5858 17.75 11H19.25ZM9.75 19C9.75 19.4142 10.0858 19.75 10.5 19.75C10.9142 19.75 11.25 19.4142 11.25 19H9.75ZM11.25 11C11.25 10.5858 10.9142 10.25 10.5 10.25C10.0858 10.25 9.75 10.5858 9.75 11H11.25ZM13.75 19C13.75 19.4142 14.0858 19.75 14.5 19.75C14.9142 19.75 15.25 19.4142 15.25 19H13.75ZM15.25 14C15.25 13.5858 14.9142 13.25 14.5 13.25C14.0858 13.25 13.75 13.5858 13.75 14H15.25ZM5.75 19C5.75 19.4142 6.08579 19.75 6.5 19.75C6.91421 19.75 7.25 19.4142 7.25 19H5.75ZM7.25 14C7.25 13.5858 6.91421 13.25 6.5 13.25C6.08579 13.25 5.75 13.5858 5.75 14H7.25ZM5.88587 9.64312L10.8859 6.64312L10.1141 5.35688L5.11413 8.35688L5.88587 9.64312ZM10.05 6.6L14.05 9.6L14.95 8.4L10.95 5.4L10.05 6.6ZM14.9685 9.58565L19.9685 5.58565L19.0315 4.41435L14.0315 8.41435L14.9685 9.58565ZM19.25 19V11H17.75V19H19.25ZM11.25 19V11H9.75V19H11.25ZM15.25 19V14H13.75V19H15.25ZM7.25 19V14H5.75V19H7.25Z";
        private const string HistoryViewerPathData = "M28 8v16c0 1.104-0.896 2-2 2h-21c0 1.104 0.896 2 2 2h21c1.104 0 2-0.896 2-2v-16c0-1.104-0.896-2-2-2zM27 23v-16c0-1.104-0.896-2-2-2h-21c-1.104 0-2 0.896-2 2v16c0 1.104 0.896 2 2 2h21c1.104 0 2-0.896 2-2zM4 7h21v16h-21v-16zM15.627 17.311l-2.988-3.181-2.989 5.104-2.242-2.343-2.429 5.129h19.055l-4.297-11.245-4.11 6.536zM8 14c1.104 0 2-0.896 2-2s-0.896-2-2-2-2 0.896-2 2 0.896 2 2 2z";
        private const string BatchAnalysisTablePathData = "M21,2H3C2.4,2,2,2.4,2,3v18c0,0.6,0.4,1,1,1h18c0.6,0,1-0.4,1-1V3C22,2.4,21.6,2,21,2z M10,20v-4h4v4H10z M10,14v-4h4v4H10z M4,10h4v4H4V10z M10,8V4h4v4H10z M16,10h4v4h-4V10z M20,8h-4V4h4V8z M8,4v4H4V4H8z M4,16h4v4H4V16z M16,20v-4h4v4H16z";

        // Converter to convert view type to path.

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A new Canvas is built on every call because a WPF element can have only one visual
            // parent, so a shared instance could not be shown by two bindings at once. For null
            // input this Canvas is returned empty, with no Width or Height set, so it takes no
            // space in layout.
            Canvas canvas = new Canvas();
            if (value == null)
            {
                return canvas;
            }

            // Only the bound value chooses the icon; the parameter, targetType and culture
            // arguments are never read.
            DisplayView viewType = Helper.ConverterToEnumFromObject<DisplayView>(value);
            // There is no default branch, so a DisplayView value without a case falls out of the
            // switch and returns the empty, unsized Canvas, just as null input does.
            switch (viewType)
            {
                // Stacks three copies of the same resource text, each moved 15 units left and 15
                // down from the one before. Trace: item 0 sits at Right 0, Top 0; item 1 at Right
                // 15, Top 15; item 2 at Right 30, Top 30. Later children render above earlier
                // ones, so the third copy is drawn on top.
                case DisplayView.Calibration: //Calibration icon:
                    {
                        canvas.Width = 100;
                        canvas.Height = 100;
                        int rightMargin = 0;
                        int topMargin = 0;
                        // The loop count sets how many copies are stacked; each extra copy moves
                        // another 15 units toward the lower left.
                        int iconNumber = 3;
                        for (int item = 0; item < iconNumber; item++)
                        {
                            // FindResource on a Canvas that has no parent yet searches only
                            // application and theme resources, so these keys must be defined
                            // there. FindResource throws when a key is not found. The "as" casts
                            // give null when a resource exists but has another type, and a null
                            // brush leaves that property unset.
                            Viewbox icon = new Viewbox()
                            {
                                Child = new TextBlock()
                                {
                                    Style = canvas.FindResource("PathMenuTextBlockGlyphStyle") as Style,
                                    Text = canvas.FindResource("GlyphImage") as string,
                                    Foreground = canvas.FindResource("DeepBlueBrush") as SolidColorBrush,
                                    Background = canvas.FindResource("WhiteClr") as SolidColorBrush
                                },
                                Margin = new Thickness(5)
                            };
                            // Each Viewbox is 80 by 80, and its 5-unit margin on every side gives
                            // a 90 by 90 layout box. Canvas does not clip its children by default,
                            // so boxes that run past the 100 by 100 canvas stay visible.
                            icon.Width = 80;
                            icon.Height = 80;
                            // Right is measured from the canvas's right edge, so the result
                            // depends on the canvas.Width set above. Trace: x = 100 - Right - 90,
                            // so item 0's box spans x 10 to 100 and item 2's spans -20 to 70. Item
                            // 2's Top of 30 puts its box from y 30 to 120.
                            Canvas.SetRight(icon, rightMargin);
                            Canvas.SetTop(icon, topMargin);
                            canvas.Children.Add(icon);
                            // Both offsets grow together, so each copy moves diagonally by the
                            // same 15 units on both axes.
                            rightMargin += 15;
                            topMargin += 15;
                        }
                        break;
                    }
                case DisplayView.Report:
                {
                    // Report uses the text helper with the GlyphTable and GreenClr resource keys,
                    // which gives a 100 by 100 canvas.
                    GetIconsFromGlyph(canvas, "GlyphTable", "GreenClr");
                    break;
                }
                case DisplayView.MultiChart:
                {
                    // MultiChart shares the 100 by 100 path helper with GlassChart, filled dark
                    // orange.
                    GetGlassIconFromSvgVector(canvas, Colors.DarkOrange, MultiChartPathData);
                    break;
                }
                case DisplayView.Inspection: //Inspection icon:
                case DisplayView.InspectionDuplex:
                    {
                        // The rotation is a RenderTransform, applied after layout and turned about
                        // the centre because the origin is (0.5, 0.5). The Path therefore keeps
                        // its 100 by 100 layout slot while the drawn shape turns 67.5 degrees in
                        // place.
                        Path inspectionSpot = new Path()
                        {
                            Width = 100,
                            Height = 100,
                            Stretch = Stretch.Fill,
                            Fill = new SolidColorBrush(Colors.LimeGreen),
                            Data = Geometry.Parse(SpotPathData),
                            RenderTransform = new RotateTransform(67.5),
                            RenderTransformOrigin = new Point(0.5, 0.5)
                        };
                        // The canvas is sized to match the Path, so the icon's layout size is the
                        // Path's unrotated 100 by 100.
                        canvas.Width = 100;
                        canvas.Height = 100;
                        canvas.Children.Add(inspectionSpot);
                        break;
                    }
                case DisplayView.ScanView:
                    {
                        // Append opens a DrawingContext whose drawing is committed to the group
                        // when it is disposed. The using block must close before the group is
                        // wrapped in a brush below, or the brush would show nothing yet.
                        DrawingGroup drawingGroup = new DrawingGroup();
                        using (DrawingContext dc = drawingGroup.Append())
                        {
                            // Each new Pen has no Brush, so no outline is drawn and the icon
                            // consists of fills only. All three pieces share one solid colour.
                            dc.DrawGeometry(new SolidColorBrush(Colors.DarkBlue), new Pen(), Geometry.Parse(ScanPathData1));
                            dc.DrawGeometry(new SolidColorBrush(Colors.DarkBlue), new Pen(), Geometry.Parse(ScanPathData2));
                            dc.DrawGeometry(new SolidColorBrush(Colors.DarkBlue), new Pen(), Geometry.Parse(ScanPathData3));
                        }
                        // A DrawingBrush stretches with Fill by default. It maps the combined
                        // bounds of the three geometries onto the 16 by 16 Rectangle, so the
                        // pieces keep their positions relative to one another.
                        Rectangle icon = new Rectangle()
                        {
                            Width = 16,
                            Height = 16,
                            Fill = new DrawingBrush(drawingGroup)
                        };
                        // The canvas is given the Rectangle's size so the icon's layout slot
                        // matches what is drawn.
                        canvas.Width = 16;
                        canvas.Height = 16;
                        canvas.Children.Add(icon);
                        break;
                    }
                case DisplayView.CollectionView:
                    {
                        DrawingGroup drawingGroup = new DrawingGroup();
                        using (DrawingContext dc = drawingGroup.Append())
                        {
                            // The same DrawingGroup pattern as ScanView. The first two pieces are
                            // black and the last is green, so one brush carries two colours.
                            dc.DrawGeometry(new SolidColorBrush(Colors.Black), new Pen(), Geometry.Parse(PlaybackPathData1));
                            dc.DrawGeometry(new SolidColorBrush(Colors.Black), new Pen(), Geometry.Parse(PlaybackPathData2));
                            dc.DrawGeometry(new SolidColorBrush(Colors.Green), new Pen(), Geometry.Parse(PlaybackPathData3));
                        }
                        Rectangle icon = new Rectangle()
                        {
                            Width = 16,
                            Height = 16,
                            Fill = new DrawingBrush(drawingGroup)
                        };
                        canvas.Width = 16;
                        canvas.Height = 16;
                        canvas.Children.Add(icon);
                        break;
                    }
                case DisplayView.LiveView:
                    {
                        // LiveView and LiveDuplex build the same 48 by 39 Path from
                        // LiveCameraPathData. Only the fill differs, crimson here.
                        Path inspectionSpot = new Path()
                        {
                            Width = 48,
                            Height = 39,
                            Stretch = Stretch.Fill,
                            Fill = new SolidColorBrush(Colors.Crimson),
                            Data = Geometry.Parse(LiveCameraPathData)
                        };
                        canvas.Width = 48;
                        canvas.Height = 39;
                        canvas.Children.Add(inspectionSpot);
                        break;
                    }
                case DisplayView.LogView:
                    {
                        // LogView and NamlogView share TrendPathData at 16 by 16. Only the fill
                        // colour tells them apart: dark orange here, dark blue below.
                        Path inspectionSpot = new Path()
                        {
                            Width = 16,
                            Height = 16,
                            Stretch = Stretch.Fill,
                            Fill = new SolidColorBrush(Colors.DarkOrange),
                            Data = Geometry.Parse(TrendPathData)
                        };
                        canvas.Width = 16;
                        canvas.Height = 16;
                        canvas.Children.Add(inspectionSpot);
                        break;
                    }
                case DisplayView.NamlogView:
                    {
                        Path inspectionSpot = new Path()
                        {
                            Width = 16,
                            Height = 16,
                            Stretch = Stretch.Fill,
                            Fill = new SolidColorBrush(Colors.DarkBlue),
                            Data = Geometry.Parse(TrendPathData)
                        };
                        canvas.Width = 16;
                        canvas.Height = 16;
                        canvas.Children.Add(inspectionSpot);
                        break;
                    }
                case DisplayView.DataView:
                    {
                        // DataView and NumericEditor build identical icons: DataPathData filled
                        // royal blue at 48 by 30.
                        Path inspectionSpot = new Path()
                        {
                            Width = 48,
                            Height = 30,
                            Stretch = Stretch.Fill,
                            Fill = new SolidColorBrush(Colors.RoyalBlue),
                            Data = Geometry.Parse(DataPathData)
                        };
                        canvas.Width = 48;
                        canvas.Height = 30;
                        canvas.Children.Add(inspectionSpot);
                        break;
                    }
                case DisplayView.Gauge:
                    {
                        // Gauge uses a 20.625 by 48 slot with a fractional width. Stretch.Fill
                        // maps the geometry's bounds onto exactly that width and height, scaling
                        // each axis on its own.
                        Path inspectionSpot = new Path()
                        {
                            Width = 20.625,
                            Height = 48,
                            Stretch = Stretch.Fill,
                            Fill = new SolidColorBrush(Colors.Green),
                            Data = Geometry.Parse(GaugePathData)
                        };
                        canvas.Width = 20.625;
                        canvas.Height = 48;
                        canvas.Children.Add(inspectionSpot);
                        break;
                    }
                case DisplayView.SimpleValue:
                    {
                        // SimpleValue and Value produce the same icon, sharing the 20.625 by 48
                        // size and green fill of the Gauge case but drawing SimpleValuePathData.
                        Path inspectionSpot = new Path()
                        {
                            Width = 20.625,
                            Height = 48,
                            Stretch = Stretch.Fill,
                            Fill = new SolidColorBrush(Colors.Green),
                            Data = Geometry.Parse(SimpleValuePathData)
                        };
                        canvas.Width = 20.625;
                        canvas.Height = 48;
                        canvas.Children.Add(inspectionSpot);
                        break;
                    }
                case DisplayView.Value:
                    {
                        Path inspectionSpot = new Path()
                        {
                            Width = 20.625,
                            Height = 48,
                            Stretch = Stretch.Fill,
                            Fill = new SolidColorBrush(Colors.Green),
                            Data = Geometry.Parse(SimpleValuePathData)
                        };
                        canvas.Width = 20.625;
                        canvas.Height = 48;
                        canvas.Children.Add(inspectionSpot);
                        break;
                    }
                case DisplayView.NumericEditor:
                    {
                        Path inspectionSpot = new Path()
                        {
                            Width = 48,
                            Height = 30,
                            Stretch = Stretch.Fill,
                            Fill = new SolidColorBrush(Colors.RoyalBlue),
                            Data = Geometry.Parse(DataPathData)
                        };
                        canvas.Width = 48;
                        canvas.Height = 30;
                        canvas.Children.Add(inspectionSpot);
                        break;
                    }
                case DisplayView.HistogramChart:
                    {
                        // HistogramChart draws one geometry through a DrawingGroup in blue violet,
                        // using the same 16 by 16 Rectangle pattern as ScanView.
                        DrawingGroup drawingGroup = new DrawingGroup();
                        using (DrawingContext dc = drawingGroup.Append())
                        {
                            dc.DrawGeometry(new SolidColorBrush(Colors.BlueViolet), new Pen(), Geometry.Parse(HistogramPathData));
                        }
                        Rectangle icon = new Rectangle()
                        {
                            Width = 16,
                            Height = 16,
                            Fill = new DrawingBrush(drawingGroup)
                        };
                        canvas.Width = 16;
                        canvas.Height = 16;
                        canvas.Children.Add(icon);
                        break;
                    }
                case DisplayView.ProfileChart:
                    {

                        // ProfileChart repeats the single-geometry DrawingGroup pattern, filled
                        // dark cyan.
                        DrawingGroup drawingGroup = new DrawingGroup();
                        using (DrawingContext dc = drawingGroup.Append())
                        {
                            dc.DrawGeometry(new SolidColorBrush(Colors.DarkCyan), new Pen(), Geometry.Parse(ProfilePathData));
                        }
                        Rectangle icon = new Rectangle()
                        {
                            Width = 16,
                            Height = 16,
                            Fill = new DrawingBrush(drawingGroup)
                        };
                        canvas.Width = 16;
                        canvas.Height = 16;
                        canvas.Children.Add(icon);
                        break;
                    }
                case DisplayView.IOModules:
                    {
                        // Uniform scales the geometry to fit inside 48 by 48 while keeping its
                        // aspect ratio, so when the geometry is not square one axis is left partly
                        // empty instead of being stretched.
                        Path inspectionSpot = new Path()
                        {
                            Width = 48,
                            Height = 48,
                            Stretch = Stretch.Uniform,
                            Fill = new SolidColorBrush(Colors.SandyBrown),
                            Data = Geometry.Parse(IOModulesPathData)
                        };
                        canvas.Width = 48;
                        canvas.Height = 48;
                        canvas.Children.Add(inspectionSpot);
                        break;
                    } 
                case DisplayView.GlassChart:
                    {
                        // GlassChart goes through the shared path helper and gets a 100 by 100
                        // blue-violet icon.
                        GetGlassIconFromSvgVector(canvas, Colors.BlueViolet, GlassPathData);
                        break;
                    }
                case DisplayView.SlagChart:
                    {
                        // SlagChart fills a 32 by 32 Path with Stretch.Fill, so the geometry's
                        // bounds are scaled on each axis to 32.
                        Path melfaSlag = new Path()
                        {
                            Width = 32,
                            Height = 32,
                            Stretch = Stretch.Fill,
                            Fill = new SolidColorBrush(Colors.BlueViolet),
                            Data = Geometry.Parse(SlagPathData)
                        };
                        canvas.Width = 32;
                        canvas.Height = 32;
                        canvas.Children.Add(melfaSlag);
                        break;
                    }
                case DisplayView.LiveDuplex:
                {
                        // This is the same geometry and size as LiveView, filled dark green
                        // instead of crimson.
                        Path inspectionSpot = new Path()
                        {
                            Width = 48,
                            Height = 39,
                            Stretch = Stretch.Fill,
                            Fill = new SolidColorBrush(Colors.DarkGreen),
                            Data = Geometry.Parse(LiveCameraPathData)
                        };
                        canvas.Width = 48;
                        canvas.Height = 39;
                        canvas.Children.Add(inspectionSpot);
                        break;
                    }
                case DisplayView.SensorView:
                    {
                        // SensorView reuses DataPathData in a 48 by 39 slot instead of DataView's
                        // 48 by 30. Stretch.Fill therefore scales it 39/30 = 1.3 times taller than
                        // in DataView, and the width stays the same.
                        Path inspectionSpot = new Path()
                        {
                            Width = 48,
                            Height = 39,
                            Stretch = Stretch.Fill,
                            Fill = new SolidColorBrush(Colors.DeepSkyBlue),
                            Data = Geometry.Parse(DataPathData)
                        };
                        canvas.Width = 48;
                        canvas.Height = 39;
                        canvas.Children.Add(inspectionSpot);
                        break;
                    }
            }
            // Every case breaks out of the switch rather than returning, so this single return
            // hands back whichever canvas was filled, or the empty one.
            return canvas;
        }

        //add icons to the canvas from the fond "Glyph"
        private void GetIconsFromGlyph(Canvas canvas, string glyphString, string colorBrush)
        {
            // Builds a 100 by 100 icon from resource text. glyphString and colorBrush are resource
            // keys, not literal text or colours, and they are looked up from the parentless canvas
            // just as in the Calibration case. Unlike that case, no Background is set, so the area
            // behind the text stays transparent.
            Viewbox icon = new Viewbox()
            {
                Child = new TextBlock()
                {
                    Style = canvas.FindResource("PathMenuTextBlockGlyphStyle") as Style,
                    Text = canvas.FindResource(glyphString) as string,
                    Foreground = canvas.FindResource(colorBrush) as SolidColorBrush,
                },
                Margin = new Thickness(5)
            };

            // The Viewbox's 5-unit margin sits outside its 100 by 100 size. At the canvas's
            // default position of 0,0 it is drawn from 5 to 105 on each axis, which runs past the
            // 100 by 100 canvas.
            icon.Width = 100;
            icon.Height = 100;
            // The helper sizes the canvas itself, so callers such as the Report case only pass the
            // two resource keys.
            canvas.Width = 100;
            canvas.Height = 100;

            canvas.Children.Add(icon);
        }

        //add icons to the canvas from the Svg Path Geometry
        private void GetGlassIconFromSvgVector(Canvas canvas, Color color, string svgPathData) 
        {
            // Shared by MultiChart and GlassChart. It fills the given path markup with the given
            // colour, stretched to 100 by 100, and also sets the canvas size. Geometry.Parse
            // throws a FormatException when the markup is malformed, and that exception would
            // escape Convert.
            Path glass = new Path()
            {
                Width = 100,
                Height = 100,
                Stretch = Stretch.Fill,
                Fill = new SolidColorBrush(color),
                Data = Geometry.Parse(svgPathData)
            };
            canvas.Width = 100;
            canvas.Height = 100;
            canvas.Children.Add(glass);
        }
        /// <summary>
        /// Only source-to-target conversion is supported. A TwoWay or OneWayToSource binding that
        /// uses this converter gets a NotSupportedException as soon as it tries to write a value
        /// back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
