#pragma warning disable 1591

namespace DalneTec.Devices.Actuator.UI.Views {
    
    
    /// <summary>
    /// Settings
    /// </summary>
    public partial class Settings : System.Windows.Controls.UserControl, DalneTec.Devices.Api.Level1.IDeviceSettingsUI, System.IDisposable, System.Windows.Markup.IComponentConnector {
        
        
        #line 31 "..\..\..\..\..\LandInstruments.Devices.Actuator.UI\Views\Settings.xaml"
        internal DalneTec.Devices.Actuator.UI.Views.InformationTab InfoTab;
        
        #line default
        #line hidden
        
        
        #line 35 "..\..\..\..\..\LandInstruments.Devices.Actuator.UI\Views\Settings.xaml"
        internal DalneTec.Devices.Actuator.UI.Views.NetworkTab NetworkTab;
        
        #line default
        #line hidden
        
        
        #line 36 "..\..\..\..\..\LandInstruments.Devices.Actuator.UI\Views\Settings.xaml"
        internal DalneTec.Devices.Actuator.UI.Views.ScanTab ScanTab;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\..\..\..\LandInstruments.Devices.Actuator.UI\Views\Settings.xaml"
        internal DalneTec.Devices.Actuator.UI.Views.SpotTab SpotTab;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/DalneTec.Devices.Actuator.UI;component/views/settings.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\LandInstruments.Devices.Actuator.UI\Views\Settings.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.InfoTab = ((DalneTec.Devices.Actuator.UI.Views.InformationTab)(target));
            return;
            case 2:
            this.NetworkTab = ((DalneTec.Devices.Actuator.UI.Views.NetworkTab)(target));
            return;
            case 3:
            this.ScanTab = ((DalneTec.Devices.Actuator.UI.Views.ScanTab)(target));
            return;
            case 4:
            this.SpotTab = ((DalneTec.Devices.Actuator.UI.Views.SpotTab)(target));
            return;
            case 5:
            
            #line 46 "..\..\..\..\..\LandInstruments.Devices.Actuator.UI\Views\Settings.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.btnClose_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
