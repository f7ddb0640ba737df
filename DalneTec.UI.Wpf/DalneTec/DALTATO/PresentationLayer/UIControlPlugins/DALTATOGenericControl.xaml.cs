using DalneTec.DALTATO.Common;
using DalneTec.DALTATO.PresentationLayer.Common;
using System;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    public partial class DALTATOGenericControl : UserControl
    {
        /// <summary>
        /// Gets or sets type of control
        /// </summary>
        public Type ControlType { get; set; }

        /// <summary>
        /// Gets or sets control properties 
        /// </summary>
        public ControlPropertyNameAndValue[] ControlProperties { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DALTATOGenericControl" /> class
        /// Initializes the DALTATO Generic Customer Control
        /// </summary>
        public DALTATOGenericControl()
        {
            // Gives the container the current culture for language-dependent formatting. It is set
            // before InitializeComponent so the loaded content picks it up.
            Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            InitializeComponent();
        }
    }
}
