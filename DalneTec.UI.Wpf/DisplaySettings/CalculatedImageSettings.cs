/*
 * Holds an image operation choice, a reference image path and a subtraction-direction flag, and
 * moves them to and from a CalculatedImageSettings XML element; FromXml falls back to defaults for
 * a null root or for values that are missing or fail to parse.
 */
namespace DalneTec.UI.Wpf.DisplaySettings;

#region

using System.Windows;
using Common.Enumerations;
using System.Xml.Linq;

#endregion

public class CalculatedImageSettings
{
    /// <summary>
    /// Read from the application resources whenever an instance is built, so Application.Current
    /// must exist at that point.
    /// </summary>
    public string ReferenceImagePath { get; set; } = (string)Application.Current.Resources["ReferenceImagePath"];
    public bool IsLiveMinusReference { get; set; } = true;

    public CalculatedImageSettings()
    {
    }

    public CalculatedImageSettings(ImageOperationType selectedImageOperationType,
        string referenceImagePath,
        bool isLiveMinusReference)
    {
        SelectedImageOperationType = selectedImageOperationType;
        ReferenceImagePath = referenceImagePath;
        IsLiveMinusReference = isLiveMinusReference;
    }

    public ImageOperationType SelectedImageOperationType { get; set; }

    internal static CalculatedImageSettings FromXml(XElement settingsRoot)
    {
        if (settingsRoot == null)
        {
            return new CalculatedImageSettings();
        }

        var selectedImageOperationType = default(ImageOperationType);
        // An absent element casts to null and an unknown name fails TryParse; either way the enum
        // keeps its default value. AsXml writes the enum name, which TryParse reads back.
        if (Enum.TryParse((string?)settingsRoot.Element("SelectedImageOperation"), out ImageOperationType result))
        {
            selectedImageOperationType = result;
        }

        var isLiveMinusReference = true;
        if (bool.TryParse((string?)settingsRoot.Element("IsLiveMinusReference"), out var isLiveMinusReferenceResult))
        {
            isLiveMinusReference = isLiveMinusReferenceResult;
        }

        // A missing ReferenceImagePath element casts to null here and replaces the resource
        // default.
        return new CalculatedImageSettings(selectedImageOperationType,
            (string)settingsRoot.Element("ReferenceImagePath"),
            isLiveMinusReference);
    }

    internal XElement AsXml() =>
        new ("CalculatedImageSettings",
            new XElement("SelectedImageOperation", SelectedImageOperationType),
            new XElement("ReferenceImagePath", ReferenceImagePath),
            new XElement("IsLiveMinusReference", IsLiveMinusReference));
}
