/*
 * Prepares a fixed document for preview. The constructor exports it once as PDF into an in-memory
 * stream and exposes that stream through DocumentStream.
 */
using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf;
using Telerik.Windows.Documents.Fixed.Model;
using Prism.Mvvm;
using System.IO;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class ReportManagementPreviewWindowViewModel : BindableBase
    {
        private Stream _documentStream;

        public ReportManagementPreviewWindowViewModel(RadFixedDocument document)
        {
            var pdfFormatProvider = new PdfFormatProvider();
            var stream = new MemoryStream();
            pdfFormatProvider.Export(document, stream);

            DocumentStream = stream;
        }

        public Stream DocumentStream
        {
            get { return _documentStream; }
            // Change notification is raised only when a different stream instance is assigned.
            set
            {
                if (_documentStream != value)
                {
                    _documentStream = value;
                    RaisePropertyChanged(nameof(DocumentStream));
                }
            }
        }
    }
}
