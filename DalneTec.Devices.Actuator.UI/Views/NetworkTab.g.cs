#pragma warning disable 1591

namespace DalneTec.Devices.Actuator.UI.Views {
    
    
    /// <summary>
    /// NetworkTab
    /// </summary>
    public partial class NetworkTab : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 99 "..\..\..\..\..\Perception.Devices.Actuator\DalneTec.Devices.Actuator.UI\Views\NetworkTab.xaml"
        internal System.Windows.Controls.CheckBox rdbDHCP;
        
        #line default
        #line hidden
        
        
        #line 104 "..\..\..\..\..\Perception.Devices.Actuator\DalneTec.Devices.Actuator.UI\Views\NetworkTab.xaml"
        internal Telerik.Windows.Controls.Label lblDHCP;
        
        #line default
        #line hidden
        
        
        #line 118 "..\..\..\..\..\Perception.Devices.Actuator\DalneTec.Devices.Actuator.UI\Views\NetworkTab.xaml"
        internal System.Windows.Controls.CheckBox rdbStaticIP;
        
        #line default
        #line hidden
        
        
        #line 123 "..\..\..\..\..\Perception.Devices.Actuator\DalneTec.Devices.Actuator.UI\Views\NetworkTab.xaml"
        internal Telerik.Windows.Controls.Label lblStaticIP;
        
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
            System.Uri resourceLocater = new System.Uri("/DalneTec.Devices.Actuator.UI;component/views/networktab.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\..\Perception.Devices.Actuator\DalneTec.Devices.Actuator.UI\Views\NetworkTab.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.rdbDHCP = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 2:
            this.lblDHCP = ((Telerik.Windows.Controls.Label)(target));
            return;
            case 3:
            this.rdbStaticIP = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 4:
            this.lblStaticIP = ((Telerik.Windows.Controls.Label)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
