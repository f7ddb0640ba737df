/*
 * Builds single-page report documents with the Telerik fixed-document model and writes them out as
 * PDF files. A page is built in one of two ways. The first uses a bitmap and lays out a title, a
 * header, the image and an optional note. The second uses an image frame and a region
 * configuration, and puts an analysis table under the title and header. Both page builders size
 * the page from A4 by orientation, paint it white, draw two logos in the top corners, and then
 * stack blocks down the page by setting offsets on one content editor. Footers showing the time
 * and the page number are added afterwards to every page of a document, and ExportToPdf adds them
 * again before serialising.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings;
using DalneTec.Common.Roi;
using DalneTec.DALTATO.Common;
using DalneTec.UI.Wpf.Converters;
using CommonServiceLocator;
using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf;
using Telerik.Windows.Documents.Fixed.Model;
using Telerik.Windows.Documents.Fixed.Model.ColorSpaces;
using Telerik.Windows.Documents.Fixed.Model.Editing;
using Telerik.Windows.Documents.Fixed.Model.Editing.Flow;
using Telerik.Windows.Documents.Fixed.Model.Editing.Tables;
using Telerik.Windows.Documents.Fixed.Model.Resources;
using Telerik.Windows.Documents.Media;
using Telerik.Windows.Documents.Model;
using FlowBorder = Telerik.Windows.Documents.Fixed.Model.Editing.Border;
using HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// Stateless static helpers; the only shared value is the cached A4 size, which every page
    /// layout starts from.
    /// </summary>
    public class ReportHelper
    {
        /// <summary>
        /// A4 size in device-independent pixels (1/96 inch), about 793.7 by 1122.5. It is used as
        /// is for portrait pages and with its sides swapped for any other orientation.
        /// </summary>
        private static readonly Size _pageSizeA4 = PaperTypeConverter.ToSize(PaperTypes.A4);
        /// <summary>
        /// Writes the document to filePath. It first stamps footers onto every page, then
        /// serialises the document to a PDF byte array with high image quality, and writes that
        /// array to the file.
        /// </summary>
        public static void ExportToPdf(string filePath, RadFixedDocument radFixedDocument)
        {
            // Any existing file is removed before the export runs, so if the export throws, no
            // file is left at the path.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            // The footer shows the page count at this moment, so every page must already be in the
            // document. Each call draws further footer text and does not replace earlier text.
            DisplayPageNumberToDocument(radFixedDocument);

            var pdfFormatProvider = new PdfFormatProvider();
            pdfFormatProvider.ExportSettings.ImageQuality = Telerik.Windows.Documents.Fixed.FormatProviders.Pdf.Export.ImageQuality.High;
            // The whole PDF is built in memory as one byte array before anything is written to
            // disk.
            File.WriteAllBytes(filePath, pdfFormatProvider.Export(radFixedDocument));
        }

        /// <summary>
        /// Wraps one bitmap-based page in a new document and stamps its footer, which reads as page
        /// 1 of 1.
        /// </summary>
        public static RadFixedDocument GetRadFixedDocument(string customerLogoFilePath,
            BitmapSource bitmapSource, string title, string header, ReportItemSettings reportItem)
        {
            var retVal = new RadFixedDocument();

            var page = GetRadFixedPage(customerLogoFilePath, bitmapSource, title, header, reportItem);
            retVal.Pages.Add(page);
            DisplayPageNumberToDocument(retVal);
            
            return retVal;
        }

        /// <summary>
        /// Creates an empty page and lays out the bitmap variant on it. The returned editor is
        /// dropped, because the drawing lives on the page itself.
        /// </summary>
        public static RadFixedPage GetRadFixedPage(string customerLogoFilePath,
            BitmapSource bitmapSource, string title, string header, ReportItemSettings reportItem)
        {
            var radFixedPage = new RadFixedPage();
            GetFixedContentEditor(radFixedPage, customerLogoFilePath, bitmapSource, title, header, reportItem);
            return radFixedPage;
        }

        /// <summary>
        /// Same as the bitmap overload, but the image is replaced by an analysis table built from
        /// the frame's metadata and its regions of interest.
        /// </summary>
        public static RadFixedPage GetRadFixedPage(string customerLogoFilePath,
            ImageFrame imageFrame, RoiConfiguration roiConfig, string title, string header,
            ReportItemSettings reportItem)
        {
            var fixedPage = new RadFixedPage();
            GetFixedContentEditor(fixedPage, customerLogoFilePath, imageFrame, roiConfig, title, header,
                reportItem);
            return fixedPage;
        }

        /// <summary>
        /// Lays out a bitmap report on the page from top to bottom: white background, logos, title,
        /// header, the image if given, and the note if it has text. After each block is measured
        /// and drawn, the editor offset is set from that block's height, the top margin and a fixed
        /// gap (20, 60, 100 and 60).
        /// </summary>
        private static FixedContentEditor GetFixedContentEditor(RadFixedPage radFixedPage,
            string customerLogoFilePath, BitmapSource bitmapSource, string title, string header,
            ReportItemSettings reportItem)
        {
            // Example: portrait gives 793.7 by 1122.5. With a 37.8 margin on each side, the block
            // area is about 718.1 wide and 1046.9 high.
            var pageSize = GetPageSize(reportItem.Orientation);

            radFixedPage.Size = pageSize;

            // 10 mm converts to about 37.8 device-independent pixels, applied equally on all four
            // sides.
            var margin = new Thickness(Unit.MmToDip(10));

            var width = pageSize.Width - margin.Left - margin.Right;
            var height = pageSize.Height - margin.Top - margin.Bottom;
            
            // Every block is measured and drawn within this area, so text that is wider than the
            // page width minus the margins wraps.
            var maxBlockSize = new Size(width, height);

            var radFixedPage1 = new FixedContentEditor(radFixedPage);
            // The white rectangle has no outline and covers the whole page. It is drawn before the
            // margin offset is set, so it starts at the page origin.
            radFixedPage1.GraphicProperties.StrokeThickness = 0;
            radFixedPage1.GraphicProperties.IsStroked = false;
            radFixedPage1.GraphicProperties.FillColor = new RgbColor(255, 255, 255);
            radFixedPage1.DrawRectangle(new Rect(0, 0, pageSize.Width, pageSize.Height));
            // From here on, drawing starts inside the top-left margin.
            radFixedPage1.Position.Translate(margin.Left, margin.Top);

            // The logos use their own editor, so drawing them does not change this editor's
            // position.
            DisplayLogoToDocument(radFixedPage,customerLogoFilePath);

            string titleSpotMeterText = title;
            var spotmeterTitleBlock = new Block();
            spotmeterTitleBlock.HorizontalAlignment = HorizontalAlignment.Center;
            spotmeterTitleBlock.TextProperties.FontSize = 22;
            spotmeterTitleBlock.InsertText(titleSpotMeterText);

            // The block is measured before it is drawn, because its height sets the offset for the
            // next block.
            var sizeTitleSpotmeter = spotmeterTitleBlock.Measure(maxBlockSize);
            radFixedPage1.DrawBlock(spotmeterTitleBlock, maxBlockSize);
            // Example: a title 30 high gives an offset height of 30 + 37.8 + 20 = 87.8.
            radFixedPage1.Position.Translate(margin.Left,
               sizeTitleSpotmeter.Height + margin.Top +20); 

            string spotmeterValuestext = header;
            var spotmeterValuesBlock = new Block();
            spotmeterValuesBlock.HorizontalAlignment = HorizontalAlignment.Center;
            spotmeterValuesBlock.TextProperties.FontSize = 22;
            spotmeterValuesBlock.InsertText(spotmeterValuestext);

            var sizeSpotmeterValuesBlock = spotmeterValuesBlock.Measure(maxBlockSize);
            radFixedPage1.DrawBlock(spotmeterValuesBlock, maxBlockSize);
            radFixedPage1.Position.Translate(margin.Left,
                sizeSpotmeterValuesBlock.Height + margin.Top+60);

            // With a null bitmap, no image is drawn, and the note, if there is one, follows
            // straight after the header offset.
            if (bitmapSource != null)
            {
                var inputImageBlock = new Block();
                inputImageBlock.HorizontalAlignment = HorizontalAlignment.Center;

                var inputImageSource = new ImageSource(bitmapSource);
                inputImageBlock.InsertImage(inputImageSource);

                // The image block is measured against the same maximum area, and its measured
                // height gives the offset for the note.
                var sizeInputImage = inputImageBlock.Measure(maxBlockSize);
                radFixedPage1.DrawBlock(inputImageBlock, maxBlockSize);
                radFixedPage1.Position.Translate(margin.Left,
                    sizeInputImage.Height + margin.Top+100);
            }

            // A null or empty note draws nothing. Otherwise the note gets the localised label and
            // " :" in front, and is left-aligned at a smaller size.
            if (!string.IsNullOrEmpty(reportItem.Note))
            {
                var noteString = DalneTec.UI.Wpf.Resources.StringResources.ReportManagement_Note
                    + " :" + reportItem.Note;
                var noteBlock = new Block();
                noteBlock.HorizontalAlignment = HorizontalAlignment.Left;
                noteBlock.TextProperties.FontSize = 12;
                noteBlock.InsertText(noteString);
                
                var noteBlockSize = noteBlock.Measure(maxBlockSize);
                radFixedPage1.DrawBlock(noteBlock, maxBlockSize);
                // No further drawing follows in this method, so this offset only affects anything
                // a caller draws later with the returned editor.
                radFixedPage1.Position.Translate(margin.Left,
                    noteBlockSize.Height + margin.Top + 60);
            }


            return radFixedPage1;
        }

        /// <summary>
        /// Frame and region variant: the same background, logos, title and header steps as the
        /// bitmap layout, followed by the analysis table.
        /// </summary>
        private static FixedContentEditor GetFixedContentEditor(RadFixedPage radFixedPage,
	        string customerLogoFilePath, ImageFrame imageFrame, RoiConfiguration roiConfig, string title, string header, ReportItemSettings reportItem)
        {
            var pageSize = GetPageSize(reportItem.Orientation);

            radFixedPage.Size = pageSize;

            var margin = new Thickness(Unit.MmToDip(10));

            var width = pageSize.Width - margin.Left - margin.Right;
            var height = pageSize.Height - margin.Top - margin.Bottom;
            
            var maxBlockSize = new Size(width, height);

            var radFixedPage1 = new FixedContentEditor(radFixedPage);
            radFixedPage1.GraphicProperties.StrokeThickness = 0;
            radFixedPage1.GraphicProperties.IsStroked = false;
            radFixedPage1.GraphicProperties.FillColor = new RgbColor(255, 255, 255);
            radFixedPage1.DrawRectangle(new Rect(0, 0, pageSize.Width, pageSize.Height));
            radFixedPage1.Position.Translate(margin.Left, margin.Top);

            DisplayLogoToDocument(radFixedPage, customerLogoFilePath);

            string titleSpotMeterText = title;
            var spotmeterTitleBlock = new Block();
            spotmeterTitleBlock.HorizontalAlignment = HorizontalAlignment.Center;
            spotmeterTitleBlock.TextProperties.FontSize = 22;
            spotmeterTitleBlock.InsertText(titleSpotMeterText);

            var sizeTitleSpotmeter = spotmeterTitleBlock.Measure(maxBlockSize);
            radFixedPage1.DrawBlock(spotmeterTitleBlock, maxBlockSize);
            radFixedPage1.Position.Translate(margin.Left,
               sizeTitleSpotmeter.Height + margin.Top + 20);

            string spotmeterValuestext = header;
            var spotmeterValuesBlock = new Block();
            spotmeterValuesBlock.HorizontalAlignment = HorizontalAlignment.Center;
            spotmeterValuesBlock.TextProperties.FontSize = 22;
            spotmeterValuesBlock.InsertText(spotmeterValuestext);

            var sizeSpotmeterValuesBlock = spotmeterValuesBlock.Measure(maxBlockSize);
            radFixedPage1.DrawBlock(spotmeterValuesBlock, maxBlockSize);
            radFixedPage1.Position.Translate(margin.Left,
                sizeSpotmeterValuesBlock.Height + margin.Top + 60);

            // The table is given fixed-width layout before drawing and is drawn within the same
            // margin-bounded area as the text blocks.
            var table = GetAnalysisTable(imageFrame, roiConfig);
            table.LayoutType = TableLayoutType.FixedWidth;
            radFixedPage1.DrawTable(table, maxBlockSize);
            

            // The editor keeps this offset when it is returned. Nothing else is drawn here.
            radFixedPage1.Position.Translate(margin.Left, margin.Top + 100);


            return radFixedPage1;
        }

        /// <summary>
        /// Stamps a footer on each page. Page numbers start at 1, and all pages share one
        /// timestamp, taken once before the loop.
        /// </summary>
        public static void DisplayPageNumberToDocument(RadFixedDocument radFixedDocument)
        {
            var count = radFixedDocument.Pages.Count;
            // Local time. It is formatted with DateTime's default string, which follows the
            // current culture.
            var datetime = DateTime.Now;
            for (int i = 0; i < count; i++)
            {
                var page = i + 1;
                DisplayPageNumber(radFixedDocument.Pages[i], page, count, datetime);
            }
        }
        /// <summary>
        /// Draws the timestamp at the bottom left and the page number centred at the bottom, each
        /// with its lower edge 50 pixels above the bottom of the page. A fresh editor is used, so
        /// page content drawn earlier is not moved.
        /// </summary>
        private static void DisplayPageNumber(RadFixedPage radFixedPage, int pageNumber, int numberOfPages, DateTime datetime)
        {
            var radFixedContentEditor = new FixedContentEditor(radFixedPage);

            var datatimeBlock = new Block();
            datatimeBlock.InsertText($"{datetime}");

            // Measure with no size argument fills in DesiredSize, which the y offset below relies
            // on.
            datatimeBlock.Measure();
            radFixedContentEditor.Position.Translate(10,
                radFixedPage.Size.Height - 50 - datatimeBlock.DesiredSize.Height);
            radFixedContentEditor.DrawBlock(datatimeBlock);

            var pageNumberBlock = new Block();
            // The page number and page total are passed as the two format arguments of the
            // localised page string.
            pageNumberBlock.InsertText(string.Format(DalneTec.UI.Wpf.Resources.StringResources.ReportManagement_Page, 
                pageNumber, numberOfPages));

            pageNumberBlock.Measure();
            // Centring example: portrait width 793.7 with a block 60 wide gives x = 396.85 - 30 =
            // 366.85.
            double x = radFixedPage.Size.Width / 2 - pageNumberBlock.DesiredSize.Width / 2;
            double y = radFixedPage.Size.Height - 50 - pageNumberBlock.DesiredSize.Height;
            radFixedContentEditor.Position.Translate(x, y);
            radFixedContentEditor.DrawBlock(pageNumberBlock);
        }

        /// <summary>
        /// Draws the customer logo at the top left, but only if the file loads as an image. The
        /// logo from the application's resources is always drawn at the top right. Both are drawn
        /// in a 168 by 50 box, 10 pixels in from the page edges.
        /// </summary>
        private static void DisplayLogoToDocument(RadFixedPage radFixedPage, string customerLogoFilePath)
        {
            var radFixedContentEditor = new FixedContentEditor(radFixedPage);

            //Logo 1
            var logo1source = ImportImage(customerLogoFilePath);

            // A null result means the file could not be opened or read, and the left logo is then
            // skipped without an error.
            if (logo1source != null)
            {
                var logo1Block = new Block();
                logo1Block.HorizontalAlignment = HorizontalAlignment.Left;
                Size size = new Size(168, 50);
                logo1Block.InsertImage(logo1source,size);

                logo1Block.Measure();
                radFixedContentEditor.Position.Translate(10, 10);
                radFixedContentEditor.DrawBlock(logo1Block);
            }

            //Logo 2
            var bitmapImage = new BitmapImage(new Uri("pack://application:,,,/Resources/CYRIVIKLandLogoStrap.png"));

            var logo2Block = new Block();
            var logo2source = new ImageSource(bitmapImage);


            logo2Block.HorizontalAlignment = HorizontalAlignment.Right;
            var size1 = new Size(168, 50);
            logo2Block.InsertImage(logo2source, size1);

            logo2Block.Measure();

            // The right logo ends 10 pixels from the right edge. Example: portrait 793.7 - (168 +
            // 10) = 615.7, and landscape 1122.5 - 178 = 944.5.
            radFixedContentEditor.Position.Translate(radFixedPage.Size.Width - (size1.Width + 10), 10);
            radFixedContentEditor.DrawBlock(logo2Block);
        }

        /// <summary>
        /// Opens the file read-only while letting other processes keep reading or writing it. Any
        /// exception, including one for a null or empty path, a missing file or unreadable data, is
        /// swallowed and gives null.
        /// </summary>
        private static ImageSource ImportImage(string inputLogoFile)
        {
            ImageSource imageSource = null;
            try
            {
                using (var fs = System.IO.File.Open(inputLogoFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    imageSource = new ImageSource(fs);
                }
            }
            catch
            {

            }
            return imageSource;
        }


        /// <summary>
        /// Portrait returns A4 unchanged. Every other orientation value swaps width and height, so
        /// 793.7 by 1122.5 becomes 1122.5 by 793.7.
        /// </summary>
        private static Size GetPageSize(DalneTec.DALTATO.Common.Orientation orientation)
        {
            Size pageSize;

            if (orientation == DalneTec.DALTATO.Common.Orientation.Portrait)
            {
                pageSize = _pageSizeA4;
            }
            else
            {
                pageSize = new Size(_pageSizeA4.Height, _pageSizeA4.Width);
            }

            return pageSize;
        }

        /// <summary>
        /// Builds a seven-column table. It has two borderless title rows that span all columns, a
        /// coloured header row, one row for the whole frame, and one row per region in list order.
        /// Temperatures pass through the unit converter with one shared settings context. The unit
        /// label itself is read from the display settings.
        /// </summary>
        private static Table GetAnalysisTable(ImageFrame imageFrame, RoiConfiguration roiConfig)
        {
            var tempDataContext = TagDataContext.Settings;

            var table = new Table();

            var headerBackgroundColor = new RgbColor(79, 129, 189);
            // One blue serves as the colour of every border. The pale colour fills alternate
            // region rows.
            var orEvenBorderColor = new RgbColor(149, 179, 215);
            var orEvelBackgroundColor = new RgbColor(219, 229, 241);

            // One single-line border of width 1 is applied to the table and to all four sides of
            // every cell by default.
            var headerBottonBoardColor = new FlowBorder(1, Telerik.Windows.Documents.Fixed.Model.Editing.BorderStyle.Single, orEvenBorderColor);
            table.Borders = new TableBorders(headerBottonBoardColor);
            table.DefaultCellProperties.Borders = new TableCellBorders(headerBottonBoardColor, headerBottonBoardColor, headerBottonBoardColor, headerBottonBoardColor);
            table.DefaultCellProperties.Padding = new Thickness(2);
           

            var headerRow1 = table.Rows.AddTableRow();
            
            var headerCell1 = headerRow1.Cells.AddTableCell();
            // The title cells override the default with no border, so they sit above the grid as
            // plain centred text.
            headerCell1.Borders = new TableCellBorders(new FlowBorder(BorderStyle.None));
            // The span of 7 matches the seven cells that each header and data row adds. Changing
            // the column count means changing both spans and every row.
            headerCell1.ColumnSpan = 7;
            
           


            var headerBlockRow1 = headerCell1.Blocks.AddBlock();
            headerBlockRow1.HorizontalAlignment = HorizontalAlignment.Center;
            headerBlockRow1.InsertText(Resources.DALTATOVideoDisplayControlStrings.Analysis);

            // SettingsBase is resolved from the service locator, so an instance must be registered
            // before a table is built.
            var settingsBase = ServiceLocator.Current.GetInstance<SettingsBase>();
            var displaySetting = settingsBase.DisplaySettings;

            var temperatureUnit = displaySetting.TemperatureUnits;

            var headerRow2 = table.Rows.AddTableRow();
            
            var headerCell2 = headerRow2.Cells.AddTableCell();
            headerCell2.Borders = new TableCellBorders(new FlowBorder(BorderStyle.None));
            headerCell2.ColumnSpan = 7;

            var headerBlockRow2 = headerCell2.Blocks.AddBlock();
            headerBlockRow2.HorizontalAlignment = HorizontalAlignment.Center;
            headerBlockRow2.InsertText($"{Resources.StringResources.Analysis_Unit_Label} {temperatureUnit}");

            // The column order here (Data, Max, Mean, Min, Alarm, Emissivity, Background) must
            // match the order in which every data row below adds its cells.
            var headerRow3 = table.Rows.AddTableRow();
            var headerRow31 = headerRow3.Cells.AddTableCell();
            headerRow31.Background = headerBackgroundColor;
            var headerRow31Block = headerRow31.Blocks.AddBlock();
            // The block fill colour sets the text colour, giving white text on the blue header
            // cells.
            headerRow31Block.GraphicProperties.FillColor = RgbColors.White;
            headerRow31Block.HorizontalAlignment = HorizontalAlignment.Center;
            headerRow31Block.InsertText(Resources.DALTATOVideoDisplayControlStrings.Data);

            var headerRow32 = headerRow3.Cells.AddTableCell();
            headerRow32.Background = headerBackgroundColor;
            var headerRow32Block = headerRow32.Blocks.AddBlock();
            headerRow32Block.GraphicProperties.FillColor = RgbColors.White;
            headerRow32Block.HorizontalAlignment = HorizontalAlignment.Center;
            headerRow32Block.InsertText(Resources.DALTATOVideoDisplayControlStrings.Max);

            var headerRow33 = headerRow3.Cells.AddTableCell();
            headerRow33.Background = headerBackgroundColor;
            var headerRow33Block = headerRow33.Blocks.AddBlock();
            headerRow33Block.GraphicProperties.FillColor = RgbColors.White;
            headerRow33Block.HorizontalAlignment = HorizontalAlignment.Center;
            headerRow33Block.InsertText(Resources.DALTATOVideoDisplayControlStrings.Mean);

            var headerRow34 = headerRow3.Cells.AddTableCell();
            headerRow34.Background = headerBackgroundColor;
            var headerRow34Block = headerRow34.Blocks.AddBlock();
            headerRow34Block.GraphicProperties.FillColor = RgbColors.White;
            headerRow34Block.HorizontalAlignment = HorizontalAlignment.Center;
            headerRow34Block.InsertText(Resources.DALTATOVideoDisplayControlStrings.Min);

            var headerRow35 = headerRow3.Cells.AddTableCell();
            headerRow35.Background = headerBackgroundColor;
            var headerRow35Block = headerRow35.Blocks.AddBlock();
            headerRow35Block.GraphicProperties.FillColor = RgbColors.White;
            headerRow35Block.HorizontalAlignment = HorizontalAlignment.Center;
            headerRow35Block.InsertText(Resources.DALTATOVideoDisplayControlStrings.Alarm);

            var headerRow36 = headerRow3.Cells.AddTableCell();
            headerRow36.Background = headerBackgroundColor;
            var headerRow36Block = headerRow36.Blocks.AddBlock();
            headerRow36Block.GraphicProperties.FillColor = RgbColors.White;
            headerRow36Block.HorizontalAlignment = HorizontalAlignment.Center;
            headerRow36Block.InsertText(Resources.DALTATOVideoDisplayControlStrings.Emissivity);

            var headerRow37 = headerRow3.Cells.AddTableCell();
            headerRow37.Background = headerBackgroundColor;
            var headerRow37Block = headerRow37.Blocks.AddBlock();
            headerRow37Block.GraphicProperties.FillColor = RgbColors.White;
            headerRow37Block.HorizontalAlignment = HorizontalAlignment.Center;
            headerRow37Block.InsertText(Resources.DALTATOVideoDisplayControlStrings.BackgroundTemperature);

            // The frame row is always present, has a white background and takes its values from
            // the frame's own metadata.
            var wholeImageRow = table.Rows.AddTableRow();

            var wholeImageRow3 = wholeImageRow.Cells.AddTableCell();
            wholeImageRow3.Background = RgbColors.White;
            var wholeImageRow3Block = wholeImageRow3.Blocks.AddBlock();
            wholeImageRow3Block.HorizontalAlignment = HorizontalAlignment.Left;
            wholeImageRow3Block.InsertText(Resources.DALTATOVideoDisplayControlStrings.Frame);

            var wholeImageRow4 = wholeImageRow.Cells.AddTableCell();
            wholeImageRow4.Background = RgbColors.White;
            var wholeImageRow4Block = wholeImageRow4.Blocks.AddBlock();
            wholeImageRow4Block.HorizontalAlignment = HorizontalAlignment.Center;
            // Max, Mean, Min and background temperature pass through the unit converter.
            // Emissivity is printed exactly as stored.
            wholeImageRow4Block.InsertText($"{MetricToDisplayUnitConverter.Convert(imageFrame.MetaData.MaxTemp, tempDataContext)}");

            var wholeImageRow5 = wholeImageRow.Cells.AddTableCell();
            wholeImageRow5.Background = RgbColors.White;
            var wholeImageRow5Block = wholeImageRow5.Blocks.AddBlock();
            wholeImageRow5Block.HorizontalAlignment = HorizontalAlignment.Center;
            wholeImageRow5Block.InsertText($"{MetricToDisplayUnitConverter.Convert(imageFrame.MetaData.MeanTemp, tempDataContext)}");

            var wholeImageRow6 = wholeImageRow.Cells.AddTableCell();
            wholeImageRow6.Background = RgbColors.White;
            var wholeImageRow6Block = wholeImageRow6.Blocks.AddBlock();
            wholeImageRow6Block.HorizontalAlignment = HorizontalAlignment.Center;
            wholeImageRow6Block.InsertText($"{MetricToDisplayUnitConverter.Convert(imageFrame.MetaData.MinTemp, tempDataContext)}");

            var wholeImageRow7 = wholeImageRow.Cells.AddTableCell();
            wholeImageRow7.Background = RgbColors.White;
            var wholeImageRow7Block = wholeImageRow7.Blocks.AddBlock();
            wholeImageRow7Block.HorizontalAlignment = HorizontalAlignment.Center;
            // The alarm status is printed with its ToString text.
            wholeImageRow7Block.InsertText($"{imageFrame.MetaData.AlarmStatus.ToString()}");

            var wholeImageRow8 = wholeImageRow.Cells.AddTableCell();
            wholeImageRow8.Background = RgbColors.White;
            var wholeImageRow8Block = wholeImageRow8.Blocks.AddBlock();
            wholeImageRow8Block.HorizontalAlignment = HorizontalAlignment.Center;
            wholeImageRow8Block.InsertText($"{imageFrame.MetaData.Emissivity}");

            var wholeImageRow9 = wholeImageRow.Cells.AddTableCell();
            wholeImageRow9.Background = RgbColors.White;
            var wholeImageRow9Block = wholeImageRow9.Blocks.AddBlock();
            wholeImageRow9Block.HorizontalAlignment = HorizontalAlignment.Center;
            wholeImageRow9Block.InsertText($"{MetricToDisplayUnitConverter.Convert(imageFrame.MetaData.BgTemp, tempDataContext)}");

            // Rois is listed once. With no regions, the table ends after the frame row. roiConfig
            // and its Rois must not be null here.
            var roiList = roiConfig.Rois.ToList(); 
            for (var i=0; i<roiList.Count();i++)
            {
                // Even indices get the pale band, so the first region row is tinted, the second
                // white, the third tinted, and so on.
                var backgroundColor = (i % 2 == 0) ? orEvelBackgroundColor : RgbColors.White;
                var region = roiList[i];
                var roiRow = table.Rows.AddTableRow();
                var roiRow3 = roiRow.Cells.AddTableCell();
                roiRow3.Background = backgroundColor;
                var roiRow3Block = roiRow3.Blocks.AddBlock();
                roiRow3Block.HorizontalAlignment = HorizontalAlignment.Left;
                // The region name goes in the first column, left-aligned like the frame row's
                // label.
                roiRow3Block.InsertText(region.Name);

                var roiRow4 = roiRow.Cells.AddTableCell();
                roiRow4.Background = backgroundColor;
                var roiRow4Block = roiRow4.Blocks.AddBlock();
                roiRow4Block.HorizontalAlignment = HorizontalAlignment.Center;
                roiRow4Block.InsertText($"{MetricToDisplayUnitConverter.Convert(region.MetaData.MaxTemp, tempDataContext)}");

                var roiRow5 = roiRow.Cells.AddTableCell();
                roiRow5.Background = backgroundColor;
                var roiRow5Block = roiRow5.Blocks.AddBlock();
                roiRow5Block.HorizontalAlignment = HorizontalAlignment.Center;
                roiRow5Block.InsertText($"{MetricToDisplayUnitConverter.Convert(region.MetaData.MeanTemp, tempDataContext)}");

                var roiRow6 = roiRow.Cells.AddTableCell();
                roiRow6.Background = backgroundColor;
                var roiRow6Block = roiRow6.Blocks.AddBlock();
                roiRow6Block.HorizontalAlignment = HorizontalAlignment.Center;
                roiRow6Block.InsertText($"{MetricToDisplayUnitConverter.Convert(region.MetaData.MinTemp, tempDataContext)}");

                var roiRow7 = roiRow.Cells.AddTableCell();
                roiRow7.Background = backgroundColor;
                var roiRow7Block = roiRow7.Blocks.AddBlock();
                roiRow7Block.HorizontalAlignment = HorizontalAlignment.Center;
                roiRow7Block.InsertText($"{region.MetaData.AlarmStatus.ToString()}");

                var roiRow8 = roiRow.Cells.AddTableCell();
                roiRow8.Background = backgroundColor;
                var roiRow8Block = roiRow8.Blocks.AddBlock();
                roiRow8Block.HorizontalAlignment = HorizontalAlignment.Center;
                // Emissivity shows a dash unless the region has its own emissivity set.
                roiRow8Block.InsertText($"{(region.IsEmissivitySet ? region.MetaData.Emissivity.ToString() : "-" )}");

                var roiRow9 = roiRow.Cells.AddTableCell();
                roiRow9.Background = backgroundColor;
                var roiRow9Block = roiRow9.Blocks.AddBlock();
                roiRow9Block.HorizontalAlignment = HorizontalAlignment.Center;
                // The background temperature is shown if either background correction or region
                // correction is applied, and a dash is shown otherwise. Like the temperature
                // columns, this value is converted to display units.
                roiRow9Block.InsertText($"{(region.IsBackgroundCorrected  || region.IsRoiCorrectionApplied ? MetricToDisplayUnitConverter.Convert(region.MetaData.BgTemp, tempDataContext).ToString() : "-")}");
            }

            // The caller sets fixed-width layout on the table and draws it.
            return table;
        }

    }
}
