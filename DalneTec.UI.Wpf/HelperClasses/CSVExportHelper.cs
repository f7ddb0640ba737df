/*
 * Writes CSV text to a file using the current culture's list separator, for example a comma in
 * en-US. The header and row callbacks fill one shared builder in that order before a single write.
 */
using System.Globalization;
using System.IO;
using System.Text;

namespace DalneTec.UI.Wpf.HelperClasses;

public class CSVExportHelper
{
    private readonly string _csvSeparator;
    public CSVExportHelper()
    {
        _csvSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
    }
    public void ExportToCsv(string filePath, Action<StringBuilder, string> appendHeader, Action<StringBuilder, string> appendDataRows)
    {
        using StreamWriter writer = new(filePath, false, Encoding.UTF8);
        StringBuilder headerBuilder = new();

        appendHeader(headerBuilder, _csvSeparator);
        appendDataRows(headerBuilder, _csvSeparator);

        writer.WriteLine(headerBuilder.ToString());
    }
}
