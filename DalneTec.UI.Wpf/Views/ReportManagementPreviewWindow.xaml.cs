using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.FixedDocumentViewersUI;
using Telerik.Windows.Controls.FixedDocumentViewersUI.Dialogs;
using Telerik.Windows.Documents.Fixed.UI.Extensibility;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for ReportManagementPreviewWindow.xaml
/// </summary>
public partial class ReportManagementPreviewWindow : RadWindow
{
    public ReportManagementPreviewWindow()
    {
        // It is used to enable the client search on RadPdfViewer
        ExtensibilityManager.RegisterFindDialog(new FindDialog() { Owner = this });
        // To enable signature feature
        ExtensibilityManager.RegisterSignaturePropertiesDialog(new SignaturePropertiesDialog());
        // The signature dialogs are registered without an owner, unlike the find dialog.
        ExtensibilityManager.RegisterSignSignatureDialog(new SignSignatureDialog());

        InitializeComponent();
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

    }
}
