// Plain stand-in for Telerik Documents (RadPdfProcessing), not the vendor's code.
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Telerik.Windows.Documents.Fixed.Model.ColorSpaces;
using Telerik.Windows.Documents.Fixed.Model.Editing;
using Telerik.Windows.Documents.Fixed.Model.Editing.Tables;
using Telerik.Windows.Documents.Fixed.Model.Resources;

namespace Telerik.Windows.Documents.Model
{
    public enum PaperTypes
    {
        A4
    }

    public static class PaperTypeConverter
    {
        public static Size ToSize(PaperTypes type) => new Size(Media.Unit.MmToDip(210), Media.Unit.MmToDip(297));
    }
}

namespace Telerik.Windows.Documents.Media
{
    public static class Unit
    {
        public static double MmToDip(double value) => value / 25.4 * 96;
    }
}

namespace Telerik.Windows.Documents.Fixed.Model
{
    public class RadFixedDocument
    {
        public List<RadFixedPage> Pages { get; } = new List<RadFixedPage>();
    }

    public class RadFixedPage
    {
        public Size Size { get; set; }

        /// <summary>Texts drawn on the page, at their top left position.</summary>
        internal List<(Point Position, double FontSize, string Text)> Texts { get; } = new();
    }
}

namespace Telerik.Windows.Documents.Fixed.Model.ColorSpaces
{
    public class ColorBase
    {
    }

    public class RgbColor : ColorBase
    {
        public RgbColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }
    }

    public static class RgbColors
    {
        public static RgbColor White { get; } = new RgbColor(255, 255, 255);
    }
}

namespace Telerik.Windows.Documents.Fixed.Model.Resources
{
    public class ImageSource
    {
        /// <summary>
        /// Both constructors drop their argument, so no image data is kept, while RadPdfProcessing
        /// keeps the image for export.
        /// </summary>
        public ImageSource(BitmapSource source)
        {
        }

        public ImageSource(Stream stream)
        {
        }
    }
}

namespace Telerik.Windows.Documents.Fixed.Model.Editing.Flow
{
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }
}

namespace Telerik.Windows.Documents.Fixed.Model.Editing
{
    using Telerik.Windows.Documents.Fixed.Model;

    public class GraphicProperties
    {
        public double StrokeThickness { get; set; }

        public bool IsStroked { get; set; }

        public ColorBase FillColor { get; set; }
    }

    public class TextProperties
    {
        public double FontSize { get; set; } = 10;
    }

    public class Position
    {
        public Point Offset { get; private set; }

        public void Translate(double offsetX, double offsetY) => Offset = new Point(offsetX, offsetY);
    }

    /// <summary>Lines of text; each line is measured as a row of the font size.</summary>
    public class Block
    {
        public Flow.HorizontalAlignment HorizontalAlignment { get; set; }

        public TextProperties TextProperties { get; } = new TextProperties();

        public GraphicProperties GraphicProperties { get; } = new GraphicProperties();

        internal List<(double FontSize, string Text)> Lines { get; } = new();

        public Size DesiredSize { get; private set; }

        public void InsertText(string text) => Lines.Add((TextProperties.FontSize, text));

        /// <summary>
        /// Empty in this stub, like DrawRectangle: images and shapes never reach the page or the
        /// exported PDF, unlike RadPdfProcessing.
        /// </summary>
        public void InsertImage(ImageSource source)
        {
        }

        public void InsertImage(ImageSource source, Size size)
        {
        }

        public Size Measure() => Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

        public Size Measure(Size availableSize)
        {
            // Width is guessed as half the font size per character and height as 1.2 times the
            // font size per line, not taken from font metrics as in RadPdfProcessing. For example,
            // two 10-point lines of 4 and 6 characters measure 30 wide (6 × 10 × 0.5) and 24 high
            // (2 × 12).
            double width = Lines.Select(l => Width(l)).DefaultIfEmpty().Max();
            return DesiredSize = new Size(Math.Min(width, availableSize.Width), Lines.Sum(l => l.FontSize * 1.2));
        }

        internal static double Width((double FontSize, string Text) line) => line.Text.Length * line.FontSize * 0.5;
    }

    public enum BorderStyle
    {
        None,
        Single
    }

    public class Border
    {
        public Border(BorderStyle style)
        {
        }

        public Border(double thickness, BorderStyle style, ColorBase color)
        {
        }
    }

    public class FixedContentEditor
    {
        private readonly RadFixedPage _page;

        public FixedContentEditor(RadFixedPage page)
        {
            _page = page;
        }

        public GraphicProperties GraphicProperties { get; } = new GraphicProperties();

        public Position Position { get; } = new Position();

        public void DrawRectangle(Rect rectangle)
        {
        }

        public void DrawBlock(Block block) => DrawBlock(block, new Size(double.PositiveInfinity, double.PositiveInfinity));

        public void DrawBlock(Block block, Size size)
        {
            double y = Position.Offset.Y;
            foreach (var line in block.Lines)
            {
                double space = double.IsInfinity(size.Width) ? 0 : size.Width - Block.Width(line);
                double x = block.HorizontalAlignment switch
                {
                    Flow.HorizontalAlignment.Center => space / 2,
                    Flow.HorizontalAlignment.Right => space,
                    _ => 0
                };
                _page.Texts.Add((new Point(Position.Offset.X + x, y), line.FontSize, line.Text));
                y += line.FontSize * 1.2;
            }
        }

        public void DrawTable(Table table, Size size)
        {
            // The table is drawn as plain text, one line per row with the cell texts joined by two
            // spaces. Borders, backgrounds, padding and column spans are ignored, while
            // RadPdfProcessing draws a real table.
            var block = new Block();
            foreach (var row in table.Rows)
            {
                block.InsertText(string.Join("  ", row.Cells.SelectMany(c => c.Blocks).SelectMany(b => b.Lines).Select(l => l.Text)));
            }
            DrawBlock(block, size);
        }
    }
}

namespace Telerik.Windows.Documents.Fixed.Model.Editing.Tables
{
    public enum TableLayoutType
    {
        FixedWidth
    }

    public class TableBorders
    {
        public TableBorders(Border border)
        {
        }
    }

    public class TableCellBorders
    {
        public TableCellBorders(Border all)
        {
        }

        public TableCellBorders(Border left, Border top, Border right, Border bottom)
        {
        }
    }

    public class CellProperties
    {
        public TableCellBorders Borders { get; set; }

        public Thickness Padding { get; set; }
    }

    public class Table
    {
        public TableLayoutType LayoutType { get; set; }

        public TableBorders Borders { get; set; }

        public CellProperties DefaultCellProperties { get; } = new CellProperties();

        public TableRows Rows { get; } = new TableRows();
    }

    public class TableRows : List<TableRow>
    {
        public TableRow AddTableRow()
        {
            var row = new TableRow();
            Add(row);
            return row;
        }
    }

    public class TableRow
    {
        public TableCells Cells { get; } = new TableCells();
    }

    public class TableCells : List<TableCell>
    {
        public TableCell AddTableCell()
        {
            var cell = new TableCell();
            Add(cell);
            return cell;
        }
    }

    public class TableCell
    {
        public TableCellBorders Borders { get; set; }

        public int ColumnSpan { get; set; }

        public ColorBase Background { get; set; }

        public BlockCollection Blocks { get; } = new BlockCollection();
    }

    public class BlockCollection : List<Block>
    {
        public Block AddBlock()
        {
            var block = new Block();
            Add(block);
            return block;
        }
    }
}

namespace Telerik.Windows.Documents.Fixed.FormatProviders.Pdf.Export
{
    public enum ImageQuality
    {
        High
    }

    public class PdfExportSettings
    {
        public ImageQuality ImageQuality { get; set; }
    }
}

namespace Telerik.Windows.Documents.Fixed.FormatProviders.Pdf
{
    using System.Globalization;
    using System.Text;
    using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf.Export;
    using Telerik.Windows.Documents.Fixed.Model;

    /// <summary>Writes each page with its texts (Helvetica) as a plain PDF file.</summary>
    public class PdfFormatProvider
    {
        /// <summary>
        /// ImageQuality is never read in this stub.
        /// </summary>
        public PdfExportSettings ExportSettings { get; } = new PdfExportSettings();

        public byte[] Export(RadFixedDocument document)
        {
            var stream = new MemoryStream();
            Export(document, stream);
            return stream.ToArray();
        }

        public void Export(RadFixedDocument document, Stream output)
        {
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var kids = new StringBuilder();
            foreach (var page in document.Pages)
            {
                var content = new StringBuilder();
                foreach (var (position, fontSize, text) in page.Texts)
                {
                    string escaped = text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                    content.Append(FormattableString.Invariant($"BT /F1 {fontSize} Tf {position.X * 0.75} {(page.Size.Height - position.Y - fontSize) * 0.75} Td ({escaped}) Tj ET\n"));
                }
                objects.Add($"<< /Length {Encoding.Latin1.GetByteCount(content.ToString())} >>\nstream\n{content}endstream");
                objects.Add(FormattableString.Invariant($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {page.Size.Width * 0.75} {page.Size.Height * 0.75}] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count} 0 R >>"));
                kids.Append($"{objects.Count} 0 R ");
            }
            objects[1] = $"<< /Type /Pages /Kids [{kids}] /Count {document.Pages.Count} >>";

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append($"{o:D10} 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            byte[] bytes = Encoding.Latin1.GetBytes(pdf.ToString());
            output.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace Telerik.Windows.Documents.Fixed.UI.Extensibility
{
    /// <summary>Takes the dialogs a PDF viewer would open; no viewer stands in here.</summary>
    public static class ExtensibilityManager
    {
        public static void RegisterFindDialog(object dialog)
        {
        }

        public static void RegisterSignaturePropertiesDialog(object dialog)
        {
        }

        public static void RegisterSignSignatureDialog(object dialog)
        {
        }
    }
}

namespace Telerik.Windows.Controls.FixedDocumentViewersUI
{
    public class FindDialog : RadWindow
    {
    }
}

namespace Telerik.Windows.Controls.FixedDocumentViewersUI.Dialogs
{
    public class SignaturePropertiesDialog : RadWindow
    {
    }

    public class SignSignatureDialog : RadWindow
    {
    }
}
