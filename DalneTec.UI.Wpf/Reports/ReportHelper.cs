/*
 * Builds PDF report pages with the Telerik fixed-document model and writes them to a file. A
 * caller builds a page with one of the two GetRadFixedPage overloads. One lays out a bitmap and an
 * optional note; the other lays out a temperature analysis table for an image frame and its
 * regions of interest. Each page is filled white, gets logos in its top corners, then a title line
 * and a header line, then that body. GetRadFixedDocument wraps a single bitmap page in a document.
 * DisplayPageNumberToDocument stamps a date and page-number footer on every page, and ExportToPdf
 * runs it just before serialising the document.
 */
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Roi;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.Resources;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Telerik.Windows.Documents.Fixed;
using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf;
using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf.Export;
using Telerik.Windows.Documents.Fixed.Model;
using Telerik.Windows.Documents.Fixed.Model.ColorSpaces;
using Telerik.Windows.Documents.Fixed.Model.Editing;
using Telerik.Windows.Documents.Fixed.Model.Editing.Flow;
using Telerik.Windows.Documents.Fixed.Model.Editing.Tables;
using Telerik.Windows.Documents.Fixed.Model.Resources;

namespace DalneTec.UI.Wpf.Reports
{
    /// <summary>
    /// Stateless static helpers. The only shared value is the A4 size, which every page size is
    /// derived from.
    /// </summary>
    public class ReportHelper
    {
        /// <summary>
        /// A4 size as the Telerik paper converter reports it. GetPageSize either uses it as is or
        /// swaps its sides.
        /// </summary>
        private static readonly Size _pageSizeA4 = Telerik.Windows.Documents.Model.PaperTypeConverter.ToSize(Telerik.Windows.Documents.Model.PaperTypes.A4);

        /// <summary>
        /// Writes the given document to filePath as PDF bytes. Before exporting it draws the footer
        /// onto every page the document holds, so the document's pages are changed as a side
        /// effect.
        /// </summary>
        public static void ExportToPdf(string filePath, RadFixedDocument radFixedDocument)
        {
            // Any file already at the path is removed first. An exception from File.Delete or
            // File.WriteAllBytes, such as a locked file, is not caught here and reaches the
            // caller.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            // Footer drawing adds new content on each call and does not look for a footer drawn
            // earlier, so every call stamps all current pages again.
            DisplayPageNumberToDocument(radFixedDocument);

            PdfFormatProvider pdfFormatProvider = new PdfFormatProvider();
            // Asks the exporter to keep embedded images at high quality, which matters for the
            // report bitmap and the logos.
            pdfFormatProvider.ExportSettings.ImageQuality = ImageQuality.High;

            // Export returns the whole PDF as a byte array, which is then written in one step.
            File.WriteAllBytes(filePath, pdfFormatProvider.Export(radFixedDocument));
        }

        /// <summary>
        /// Produces a one-page document around a bitmap. The footer is drawn here with the page
        /// count fixed at 1.
        /// </summary>
        public static RadFixedDocument GetRadFixedDocument(string customerLogoFilePath, BitmapSource bitmapSource, string title, string header, ReportItemSettings reportItem)
        {
            var radFixedDocument = new RadFixedDocument();

            var radFixedPage = GetRadFixedPage(customerLogoFilePath, bitmapSource, title, header, reportItem);
            radFixedDocument.Pages.Add(radFixedPage);

            DisplayPageNumberToDocument(radFixedDocument);

            return radFixedDocument;
        }

        /// <summary>
        /// Page variant whose body is an image plus an optional note. The editor returned by the
        /// layout helper is not needed afterwards, because all drawing has already gone onto
        /// radFixedPage.
        /// </summary>
        public static RadFixedPage GetRadFixedPage(string customerLogoFilePath, BitmapSource bitmapSource, string title, string header, ReportItemSettings reportItem)
        {
            var radFixedPage = new RadFixedPage();
            var fixedContentEditor = GetFixedContentEditor(radFixedPage, customerLogoFilePath, bitmapSource, title, header, reportItem);

            return radFixedPage;
        }

        /// <summary>
        /// Page variant whose body is the analysis table for imageFrame and the regions of interest
        /// in roiConfig. It has no image and no note.
        /// </summary>
        public static RadFixedPage GetRadFixedPage(string customerLogoFilePath, ImageFrame imageFrame, RoiConfiguration roiConfig, string title, string header, ReportItemSettings reportItem)
        {
            var radFixedPage = new RadFixedPage();
            var fixedContentEditor = GetFixedContentEditor(radFixedPage, customerLogoFilePath, imageFrame, roiConfig, title, header, reportItem);

            return radFixedPage;
        }

        /// <summary>
        /// Lays out the bitmap page from top to bottom: white background, logos, title, header,
        /// optional image, optional note. Each block is measured against the content box before it
        /// is drawn, and its height sets the editor position for the next block.
        /// </summary>
        private static FixedContentEditor GetFixedContentEditor(RadFixedPage radFixedPage, string customerLogoFilePath, BitmapSource bitmapSource, string title, string header, ReportItemSettings reportItem)
        {
            // The page size must be set before anything is drawn. The background rectangle and
            // both logo positions read it.
            Size pageSize = GetPageSize(reportItem.Orientation);
            radFixedPage.Size = pageSize;

            // A uniform 10 mm margin, converted to device-independent units (10 × 96 / 25.4 ≈
            // 37.8).
            Thickness padding = new Thickness(Telerik.Windows.Documents.Media.Unit.MmToDip(10));
            // Content box is the page minus the margin on both sides. For example, a page 800 wide
            // gives 800 − 2 × 37.8 ≈ 724.4.
            var contentSize = new Size(pageSize.Width - padding.Left - padding.Right, pageSize.Height - padding.Top - padding.Bottom);

            var fixedContentEditor = new FixedContentEditor(radFixedPage);
            // Stroke is turned off so the background rectangle is only filled white, with no
            // outline around the page.
            fixedContentEditor.GraphicProperties.StrokeThickness = 0;
            fixedContentEditor.GraphicProperties.IsStroked = false;
            fixedContentEditor.GraphicProperties.FillColor = new RgbColor(255, 255, 255);
            // The background is drawn first so that everything drawn afterwards is painted on top
            // of it.
            fixedContentEditor.DrawRectangle(new Rect(0, 0, pageSize.Width, pageSize.Height));

            fixedContentEditor.Position.Translate(padding.Left, padding.Top);
            // The logos are drawn with their own editor, so the position of this editor is not
            // moved by them.
            DisplayLogoToDocument(radFixedPage, customerLogoFilePath);

            var titleText = title;
            var titleBlock = new Block
            {
                HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center,
            };
            // The title and the header both use size 22 text, centred in the content box.
            titleBlock.TextProperties.FontSize = 22;
            titleBlock.InsertText(titleText);
            // Measuring against contentSize gives the wrapped height of the title, which sets
            // where the header starts.
            var titleBlockSize = titleBlock.Measure(contentSize);

            fixedContentEditor.DrawBlock(titleBlock, contentSize);
            // The next offset is the title height plus the top margin plus a 20-unit gap. A title
            // 30 high gives a y of 30 + 37.8 + 20 = 87.8.
            fixedContentEditor.Position.Translate(padding.Left, titleBlockSize.Height + padding.Top + 20);

            string analysisText = header;
            var analysisBlock = new Block
            {
                HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center,
            };
            analysisBlock.TextProperties.FontSize = 22;
            analysisBlock.InsertText(analysisText);
            var analysisBlockSize = analysisBlock.Measure(contentSize);

            fixedContentEditor.DrawBlock(analysisBlock, contentSize);
            // The gap after the header is 60 instead of 20, which leaves more room before the
            // body.
            fixedContentEditor.Position.Translate(padding.Left, analysisBlockSize.Height + padding.Top + 60);

            // With a null bitmap no image block is drawn, and the editor position stays where the
            // header left it.
            if (bitmapSource != null)
            {
                var imageBlock = new Block
                {
                    HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center,
                };

                var imageSource = new ImageSource(bitmapSource);
                imageBlock.InsertImage(imageSource);
                // The image is drawn at its measured size inside the content box. No explicit size
                // is passed, unlike the logos.
                var imageBlockSize = imageBlock.Measure(contentSize);

                fixedContentEditor.DrawBlock(imageBlock, contentSize);
                // A 100-unit gap follows the image. It is added to the image height and the top
                // margin, as with the text blocks.
                fixedContentEditor.Position.Translate(padding.Left, imageBlockSize.Height + padding.Top + 100);
            }

            // The note block is only drawn when the report item has a non-empty note. Null and ""
            // both skip it.
            if (!String.IsNullOrEmpty(reportItem.Note))
            {
                // Builds the note as the localised "Note" label, a space and colon, then the note
                // text. It is left-aligned at size 12.
                var noteText = $"{StringResources.ReportManagement_Note} :{reportItem.Note}";
                var noteBlock = new Block
                {
                    HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Left,
                };
                noteBlock.TextProperties.FontSize = 12;
                noteBlock.InsertText(noteText);
                var noteBlockSize = noteBlock.Measure(contentSize);

                fixedContentEditor.DrawBlock(noteBlock, contentSize);
                fixedContentEditor.Position.Translate(padding.Left, noteBlockSize.Height + padding.Top + 60);
            }

            return fixedContentEditor;
        }

        /// <summary>
        /// Same page frame as the bitmap variant, from background down to header. The body is a
        /// fixed-width analysis table instead of an image and note.
        /// </summary>
        private static FixedContentEditor GetFixedContentEditor(RadFixedPage radFixedPage, string customerLogoFilePath, ImageFrame imageFrame, RoiConfiguration roiConfig, string title, string header, ReportItemSettings reportItem)
        {
            Size pageSize = GetPageSize(reportItem.Orientation);
            radFixedPage.Size = pageSize;

            Thickness padding = new Thickness(Telerik.Windows.Documents.Media.Unit.MmToDip(10));
            var contentSize = new Size(pageSize.Width - padding.Left - padding.Right, pageSize.Height - padding.Top - padding.Bottom);

            var fixedContentEditor = new FixedContentEditor(radFixedPage);
            fixedContentEditor.GraphicProperties.StrokeThickness = 0;
            fixedContentEditor.GraphicProperties.IsStroked = false;
            fixedContentEditor.GraphicProperties.FillColor = new RgbColor(255, 255, 255);
            fixedContentEditor.DrawRectangle(new Rect(0, 0, pageSize.Width, pageSize.Height));

            fixedContentEditor.Position.Translate(padding.Left, padding.Top);
            DisplayLogoToDocument(radFixedPage, customerLogoFilePath);

            var titleText = title;
            var titleBlock = new Block
            {
                HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center,
            };
            titleBlock.TextProperties.FontSize = 22;
            titleBlock.InsertText(titleText);
            var titleBlockSize = titleBlock.Measure(contentSize);

            fixedContentEditor.DrawBlock(titleBlock, contentSize);
            fixedContentEditor.Position.Translate(padding.Left, titleBlockSize.Height + padding.Top + 20);

            string analysisText = header;
            var analysisBlock = new Block
            {
                HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center,
            };
            analysisBlock.TextProperties.FontSize = 22;
            analysisBlock.InsertText(analysisText);
            var analysisBlockSize = analysisBlock.Measure(contentSize);

            fixedContentEditor.DrawBlock(analysisBlock, contentSize);
            fixedContentEditor.Position.Translate(padding.Left, analysisBlockSize.Height + padding.Top + 60);

            // The table builder reads settings through the service locator, so this overload needs
            // a SettingsBase registration.
            Table table = GetAnalysisTable(imageFrame, roiConfig);
            // Fixed-width layout spreads the columns over the width given to DrawTable, here the
            // full content box.
            table.LayoutType = TableLayoutType.FixedWidth;

            fixedContentEditor.DrawTable(table, contentSize);
            // Nothing is drawn after the table. This position change leaves nothing on the page.
            fixedContentEditor.Position.Translate(padding.Left, padding.Top + 100);

            return fixedContentEditor;
        }

        /// <summary>
        /// Draws the footer on pages 1..count in order, passing the total so each page can show its
        /// number out of the total. An empty document draws nothing.
        /// </summary>
        public static void DisplayPageNumberToDocument(RadFixedDocument radFixedDocument)
        {
            var pageCount = radFixedDocument.Pages.Count;

            // The time is read once, so every page of one call shows the same timestamp.
            var datetime = DateTime.Now;

            for (int i = 0; i < pageCount; i++)
            {
                var pageNumber = i + 1;
                DisplayPageNumber(radFixedDocument.Pages[i], pageNumber, pageCount, datetime);
            }
        }

        /// <summary>
        /// Draws two footer blocks, each placed 50 units above the bottom edge plus its own
        /// measured height. The timestamp goes on the left and the page number is centred.
        /// </summary>
        private static void DisplayPageNumber(RadFixedPage radFixedPage, int pageNumber, int numberOfPages, DateTime datetime)
        {
            // A fresh editor starts at the page origin, so the translations below are offsets from
            // the top-left of the page.
            var fixedContentEditor = new FixedContentEditor(radFixedPage);

            var dateTimeBlock = new Block();
            // The timestamp uses the default DateTime string for the current culture.
            dateTimeBlock.InsertText($"{datetime}");
            dateTimeBlock.Measure();
            // Puts the timestamp 10 units from the left. The block's bottom sits 50 units above
            // the page bottom: on a page 1100 high with a block 15 high, y = 1100 − 50 − 15 =
            // 1035.
            fixedContentEditor.Position.Translate(10, radFixedPage.Size.Height - 50 - dateTimeBlock.DesiredSize.Height);
            fixedContentEditor.DrawBlock(dateTimeBlock);

            var pageNumberBlock = new Block();
            // The page text comes from a localised format string that gets the page number as
            // argument 0 and the page count as argument 1.
            pageNumberBlock.InsertText(string.Format(StringResources.ReportManagement_Page, pageNumber, numberOfPages));
            pageNumberBlock.Measure();

            // Centres the block horizontally. With a page 800 wide and a block 60 wide, x = 400 −
            // 30 = 370.
            var x = (radFixedPage.Size.Width / 2) - (pageNumberBlock.DesiredSize.Width / 2);
            var y = radFixedPage.Size.Height - 50 - pageNumberBlock.DesiredSize.Height;
            fixedContentEditor.Position.Translate(x, y);
            fixedContentEditor.DrawBlock(pageNumberBlock);
        }

        /// <summary>
        /// Draws the customer logo at the top-left and the bundled application logo at the
        /// top-right. Both are scaled into a 168 × 50 box and placed 10 units from the top edge.
        /// </summary>
        private static void DisplayLogoToDocument(RadFixedPage radFixedPage, string customerLogoFilePath)
        {
            var fixedContentEditor = new FixedContentEditor(radFixedPage);

            // If the customer logo file cannot be read, ImportImage returns null and only the
            // right-hand logo is drawn.
            var customerLogoSource = ImportImage(customerLogoFilePath);
            if (customerLogoSource != null)
            {
                var customerLogoBlock = new Block()
                {
                    HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Left,
                };

                var customerLogoSize = new Size(168, 50);
                customerLogoBlock.InsertImage(customerLogoSource, customerLogoSize);
                customerLogoBlock.Measure();

                // The customer logo is offset 10 units from the top-left corner of the page,
                // inside the 10 mm margin used by the body.
                fixedContentEditor.Position.Translate(10, 10);
                fixedContentEditor.DrawBlock(customerLogoBlock);
            }

            // The right-hand logo is loaded from a pack URI, so the image must be built into the
            // application as a resource. A missing resource fails here and is not caught.
            var bitmapImage = new BitmapImage(new Uri("pack://application:,,,/Resources/CYRIVIKLandLogoStrap.png"));
            var companyLogoBlock = new Block()
            {
                HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Right,
            };
            var companyLogoSource = new ImageSource(bitmapImage);

            var companyLogoSize = new Size(168, 50);
            companyLogoBlock.InsertImage(companyLogoSource, companyLogoSize);
            companyLogoBlock.Measure();

            // Right-aligns the logo box with a 10-unit gap. On a page 800 wide, x = 800 − (168 +
            // 10) = 622.
            fixedContentEditor.Position.Translate(radFixedPage.Size.Width - (companyLogoSize.Width + 10), 10);
            fixedContentEditor.DrawBlock(companyLogoBlock);
        }

        /// <summary>
        /// Loads an image from a file path, returning null on any failure. A null path, a missing
        /// file, a denied read and a bad image format are all swallowed by the empty catch.
        /// </summary>
        private static ImageSource ImportImage(string inputLogoFile)
        {
            ImageSource retValue = null;

            try
            {
                // Sharing ReadWrite lets the file be opened while another process still has it
                // open for writing. The stream is closed once the ImageSource has been constructed
                // from it.
                using (FileStream fileStream = File.Open(inputLogoFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    retValue = new ImageSource(fileStream);
                }
            }
            catch
            {
            }

            return retValue;
        }

        /// <summary>
        /// Landscape keeps the A4 size exactly as the converter gives it. Every other orientation
        /// value swaps width and height.
        /// </summary>
        private static Size GetPageSize(Orientation orientation)
        {
            Size pageSize;

            if (orientation == Orientation.Landscape)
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
        /// Builds a seven-column table. Two borderless title rows span all columns, then a coloured
        /// header row, one row for the whole frame, and one row per region of interest in
        /// roiConfig.Rois order.
        /// </summary>
        private static Table GetAnalysisTable(ImageFrame imageFrame, RoiConfiguration roiConfig)
        {
            // Every temperature is passed to the converter with the Celsius tag, since all
            // metadata values read here are stored in Celsius.
            var tagDataContext = TagDataContext.TemperatureC;
            // The display unit shown in the unit row is read from settings at call time. Without a
            // registered SettingsBase this line throws.
            var displayUnits = ServiceLocator.Current.GetInstance<SettingsBase>().DisplaySettings.TemperatureUnits;

            var table = new Table();

            // Header cell fill, cell border colour, and the tint used for alternate region rows.
            var tableFill = new RgbColor(79, 129, 189);
            var tableBorderFill = new RgbColor(149, 179, 215);
            var evenFill = new RgbColor(219, 229, 241);

            var tableBorder = new Border(1, BorderStyle.Single, tableBorderFill);
            table.Borders = new TableBorders(tableBorder);
            // Every cell gets the same one-unit border on all four sides, and the title rows
            // override it with no border.
            table.DefaultCellProperties.Borders = new TableCellBorders(tableBorder, tableBorder, tableBorder, tableBorder);
            table.DefaultCellProperties.Padding = new Thickness(2);

            var titleRow = table.Rows.AddTableRow();
            var titleCell = titleRow.Cells.AddTableCell();
            titleCell.Borders = new TableCellBorders(new Border(BorderStyle.None));
            // The span of 7 matches the seven header columns added below, so the title is centred
            // across the whole table. Adding or removing a column means changing this span and the
            // unit row's span.
            titleCell.ColumnSpan = 7;
            var titleBlock = titleCell.Blocks.AddBlock();
            titleBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            titleBlock.InsertText(StringResources.Analysis);

            var unitRow = table.Rows.AddTableRow();
            var unitCell = unitRow.Cells.AddTableCell();
            // The unit row has no borders, like the title row above it.
            unitCell.Borders = new TableCellBorders(new Border(BorderStyle.None));
            unitCell.ColumnSpan = 7;
            var unitBlock = unitCell.Blocks.AddBlock();
            unitBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            unitBlock.InsertText($"{StringResources.Analysis_Unit_Label} {displayUnits}");

            // Header cells have a blue background with white text. The column order set here must
            // match the cell order in the frame row and in every region row.
            var headerRow = table.Rows.AddTableRow();

            var dataHeaderCell = headerRow.Cells.AddTableCell();
            dataHeaderCell.Background = tableFill;
            var dataHeaderBlock = dataHeaderCell.Blocks.AddBlock();
            dataHeaderBlock.GraphicProperties.FillColor = RgbColors.White;
            dataHeaderBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            dataHeaderBlock.InsertText(StringResources.Data);

            var maxHeaderCell = headerRow.Cells.AddTableCell();
            maxHeaderCell.Background = tableFill;
            var maxHeaderBlock = maxHeaderCell.Blocks.AddBlock();
            maxHeaderBlock.GraphicProperties.FillColor = RgbColors.White;
            maxHeaderBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            maxHeaderBlock.InsertText(StringResources.Max);

            var meanHeaderCell = headerRow.Cells.AddTableCell();
            meanHeaderCell.Background = tableFill;
            var meanHeaderBlock = meanHeaderCell.Blocks.AddBlock();
            meanHeaderBlock.GraphicProperties.FillColor = RgbColors.White;
            meanHeaderBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            meanHeaderBlock.InsertText(StringResources.Mean);

            var minHeaderCell = headerRow.Cells.AddTableCell();
            minHeaderCell.Background = tableFill;
            var minHeaderBlock = minHeaderCell.Blocks.AddBlock();
            minHeaderBlock.GraphicProperties.FillColor = RgbColors.White;
            minHeaderBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            minHeaderBlock.InsertText(StringResources.Min);

            var alarmHeaderCell = headerRow.Cells.AddTableCell();
            alarmHeaderCell.Background = tableFill;
            var alarmHeaderBlock = alarmHeaderCell.Blocks.AddBlock();
            alarmHeaderBlock.GraphicProperties.FillColor = RgbColors.White;
            alarmHeaderBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            alarmHeaderBlock.InsertText(StringResources.Alarm);

            var emissivityHeaderCell = headerRow.Cells.AddTableCell();
            emissivityHeaderCell.Background = tableFill;
            var emissivityHeaderBlock = emissivityHeaderCell.Blocks.AddBlock();
            emissivityHeaderBlock.GraphicProperties.FillColor = RgbColors.White;
            emissivityHeaderBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            emissivityHeaderBlock.InsertText(StringResources.Emissivity);

            var backgroundHeaderCell = headerRow.Cells.AddTableCell();
            backgroundHeaderCell.Background = tableFill;
            var backgroundHeaderBlock = backgroundHeaderCell.Blocks.AddBlock();
            backgroundHeaderBlock.GraphicProperties.FillColor = RgbColors.White;
            backgroundHeaderBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            backgroundHeaderBlock.InsertText(StringResources.BackgroundTemperature);

            // Frame-wide values: a localised "Frame" label, then the values taken from
            // imageFrame's metadata.
            var dataRow = table.Rows.AddTableRow();

            var dataCell = dataRow.Cells.AddTableCell();
            dataCell.Background = RgbColors.White;
            var dataBlock = dataCell.Blocks.AddBlock();
            dataBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Left;
            dataBlock.InsertText(StringResources.Frame);

            var maxCell = dataRow.Cells.AddTableCell();
            maxCell.Background = RgbColors.White;
            var maxBlock = maxCell.Blocks.AddBlock();
            maxBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            // Max, mean, min and background are converted from Celsius for display. The alarm and
            // emissivity values are printed as stored.
            maxBlock.InsertText($"{MetricToDisplayUnitConverter.Convert(imageFrame.MetaData.MaxTempC, tagDataContext)}");


            var meanCell = dataRow.Cells.AddTableCell();
            meanCell.Background = RgbColors.White;
            var meanBlock = meanCell.Blocks.AddBlock();
            meanBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            meanBlock.InsertText($"{MetricToDisplayUnitConverter.Convert(imageFrame.MetaData.MeanTempC, tagDataContext)}");

            var minCell = dataRow.Cells.AddTableCell();
            minCell.Background = RgbColors.White;
            var minBlock = minCell.Blocks.AddBlock();
            minBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            minBlock.InsertText($"{MetricToDisplayUnitConverter.Convert(imageFrame.MetaData.MinTempC, tagDataContext)}");

            var alarmCell = dataRow.Cells.AddTableCell();
            alarmCell.Background = RgbColors.White;
            var alarmBlock = alarmCell.Blocks.AddBlock();
            alarmBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            // The frame alarm column prints the Status member of the alarm. Region rows print the
            // alarm object's own ToString instead.
            alarmBlock.InsertText($"{imageFrame.MetaData.Alarm.Status.ToString()}");

            var emissivityCell = dataRow.Cells.AddTableCell();
            emissivityCell.Background = RgbColors.White;
            var emissivityBlock = emissivityCell.Blocks.AddBlock();
            emissivityBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            emissivityBlock.InsertText($"{imageFrame.MetaData.Emissivity}");

            var bgTempCell = dataRow.Cells.AddTableCell();
            bgTempCell.Background = RgbColors.White;
            var bgTempBlock = bgTempCell.Blocks.AddBlock();
            bgTempBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
            bgTempBlock.InsertText($"{MetricToDisplayUnitConverter.Convert(imageFrame.MetaData.BgTempC, tagDataContext)}");

            // No regions gives a table that ends with the frame row.
            var roisList = roiConfig.Rois.ToList();
            for (int i = 0; i < roisList.Count; i++)
            {
                // Even indexes get the tinted fill and odd ones white, so the first region row
                // (index 0) is tinted.
                var bgFill = i % 2 == 0 ? evenFill : RgbColors.White;

                var roi = roisList[i];
                var roiRow = table.Rows.AddTableRow();

                var nameCell = roiRow.Cells.AddTableCell();
                nameCell.Background = bgFill;
                var nameBlock = nameCell.Blocks.AddBlock();
                nameBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Left;
                nameBlock.InsertText(roi.Name);

                var roiMaxCell = roiRow.Cells.AddTableCell();
                roiMaxCell.Background = bgFill;
                var roiMaxBlock = roiMaxCell.Blocks.AddBlock();
                roiMaxBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
                roiMaxBlock.InsertText($"{MetricToDisplayUnitConverter.Convert(roi.MetaData.MaxTempC, tagDataContext)}");


                var roiMeanCell = roiRow.Cells.AddTableCell();
                roiMeanCell.Background = bgFill;
                var roiMeanBlock = roiMeanCell.Blocks.AddBlock();
                roiMeanBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
                roiMeanBlock.InsertText($"{MetricToDisplayUnitConverter.Convert(roi.MetaData.MeanTempC, tagDataContext)}");

                var roiMinCell = roiRow.Cells.AddTableCell();
                roiMinCell.Background = bgFill;
                var roiMinBlock = roiMinCell.Blocks.AddBlock();
                roiMinBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
                roiMinBlock.InsertText($"{MetricToDisplayUnitConverter.Convert(roi.MetaData.MinTempC, tagDataContext)}");

                var roiAlarmCell = roiRow.Cells.AddTableCell();
                roiAlarmCell.Background = bgFill;
                var roiAlarmBlock = roiAlarmCell.Blocks.AddBlock();
                roiAlarmBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
                // Prints the region's alarm value as its ToString gives it, without taking a
                // Status member as the frame row does.
                roiAlarmBlock.InsertText($"{roi.MetaData.Alarm.ToString()}");

                var roiEmissivityCell = roiRow.Cells.AddTableCell();
                roiEmissivityCell.Background = bgFill;
                var roiEmissivityBlock = roiEmissivityCell.Blocks.AddBlock();
                roiEmissivityBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
                // Emissivity is shown only when the region's emissivity mode is not Off. Otherwise
                // the cell shows "-".
                roiEmissivityBlock.InsertText($"{(roi.RoiEmissivityMode != RoiEmissivityMode.Off ? roi.MetaData.Emissivity.ToString() : "-")}");

                var roiBgTempCell = roiRow.Cells.AddTableCell();
                roiBgTempCell.Background = bgFill;
                var roiBgTempBlock = roiBgTempCell.Blocks.AddBlock();
                roiBgTempBlock.HorizontalAlignment = Telerik.Windows.Documents.Fixed.Model.Editing.Flow.HorizontalAlignment.Center;
                // Background temperature is converted and shown only when the region's background
                // mode is not Off. Otherwise the cell shows "-".
                roiBgTempBlock.InsertText($"{(roi.RoiBackgroundMode != RoiBackgroundMode.Off ? MetricToDisplayUnitConverter.Convert(roi.MetaData.BgTempC, tagDataContext).ToString() : "-")}");
            }
            return table;
        }
    }
}
