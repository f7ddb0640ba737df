/*
 * Backs the OPC UA server settings dialog. The constructor resolves the server and tag store
 * through the service locator and lists the host's IPv4 addresses. It then loads port, address and
 * security level from ru.OpcUASettings and builds a per-device tree of OPC-visible tags from
 * TreeViewOpcUASource and TreeViewOpcUATag nodes. OK closes with true only after a port-conflict
 * check passes, and Cancel closes with false. Save itself writes nothing back; UpdateSettings
 * copies the edited values into the stored settings.
 */
using DalneTec.Common;
using DalneTec.Common.OPC;
using Enumerations = DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Tags;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels.OPC
{
    public class OpcUASettingsViewModel : MessageViewModel
    {
        private DalneTec.Common.OPC.IOpcUAServer _iOpcUAServer;
        private TagStore _tagStore;

        private List<string> _availableIPAddresses;
        private int _port;
        private Enumerations.SecurityLevel _selectedSecurityLevel;
        private List<OpcUAClientInformation> _listOpcUAClientInformation;
        private string _errorStatus;

        /// <summary>
        /// Order matters: the server and tag store must be resolved before ReadSettings, which
        /// queries both. IP addresses are loaded into the field directly, so no change notification
        /// is raised for them during construction.
        /// </summary>
        public OpcUASettingsViewModel()
        {
            _iOpcUAServer = CommonServiceLocator.ServiceLocator.Current.GetInstance<DalneTec.Common.OPC.IOpcUAServer>();
            _tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();
            LoadAvailableIPAddresses();
            ReadSettings();
            OKCommand = new DelegateCommand(Save);
            CancelCommand = new DelegateCommand(Cancel);
            AddSecurityLevel();
            ErrorStatus = "";
        }

        /// <summary>
        /// A busy port counts as a conflict unless it is the port our own running server already
        /// holds. For example, with the server running on 4840, keeping 4840 passes, but choosing
        /// 4841 while Helper.IsPortInUse reports it busy fails.
        /// </summary>
        private bool CheckPortInUse()
        {
            return Common.Helper.IsPortInUse(_port) && !(_iOpcUAServer.IsRunning && (_port == _iOpcUAServer.ActivePort));
        }
        /// <summary>
        /// A blank stored address is replaced with the host address and written into the shared
        /// settings object itself, not just this view model. With no settings object, port, address
        /// and level keep their defaults.
        /// </summary>
        private void ReadSettings()
        {
            var opcUASettings = ru.OpcUASettings;
            if (opcUASettings != null)
            {
                if (String.IsNullOrWhiteSpace(opcUASettings.IPAddress))
                {
                    opcUASettings.IPAddress = DalneTec.Common.Helper.GetIPAddressHost();
                }
                Port = opcUASettings.PortNumber;
                IPAddress = opcUASettings.IPAddress;
                SelectedSecurityLevel = opcUASettings.SecurityLevel;
                EndPoint = $"opc.tcp://{IPAddress}:{Port}/LandOpcUAServer";
            }
            // Client information is read only from a running server; otherwise
            // ListOpcUAClientInformation stays null.
            if (_iOpcUAServer.IsRunning)
            {
                ListOpcUAClientInformation = GetOpcUAClients();
            }
            AvailableTags = new List<TreeViewOpcUASource>();
            GetOpcUAViewModelTags();
        }
        public List<TreeViewOpcUASource> AvailableTags { get; private set; }

        /// <summary>
        /// Copies IsActive and Name into new objects taken from a ToList snapshot, so the returned
        /// list does not follow later changes on the server.
        /// </summary>
        private List<OpcUAClientInformation> GetOpcUAClients()
        {
            var opcUAClients = new List<OpcUAClientInformation>();
            var list = _iOpcUAServer.ListOpcUAClientInformation.ToList();
            foreach (var clientInformation in list)
            {
                var opcUAClientInformation = new OpcUAClientInformation();
                opcUAClientInformation.IsActive = clientInformation.IsActive;
                opcUAClientInformation.Name = clientInformation.Name;
                opcUAClients.Add(opcUAClientInformation);
            }
            return opcUAClients;
        }

        /// <summary>
        /// Keeps only tags whose value is OpcVisible and groups their TagIds by DeviceName. Groups
        /// are ordered by device name and each group's tags by TagName, both with
        /// AlphaNumericComparer, and one TreeViewOpcUASource is added per device.
        /// </summary>
        private void GetOpcUAViewModelTags()
        {
            var orderedItems = _tagStore.TagList.Where(x => x.Value.OpcVisible).Select(y => y.Key).GroupBy(z => z.DeviceName).OrderBy(a => a.Key,new AlphaNumericComparer());
            AvailableTags.Clear();
            foreach (var g in orderedItems)
            {
                AvailableTags.Add(new TreeViewOpcUASource(g.Key, g.OrderBy(x => x.TagName,new AlphaNumericComparer())));
            }
            // AvailableTags is a plain List, so Clear and Add raise nothing; this notification
            // makes bindings pick up the rebuilt tree.
            RaisePropertyChanged(nameof(AvailableTags));

        }

        public ICommand OKCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }


        public List<string> AvailableIPAddresses
        {
            get
            { return _availableIPAddresses; }
            set
            {
                _availableIPAddresses = value;
                RaisePropertyChanged(nameof(AvailableIPAddresses));
            }
        }

        public string IPAddress { get; set; }
        public string EndPoint { get; set; }

        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                RaisePropertyChanged(nameof(Port));
            }
        }

        public List<Tuple<Enumerations.SecurityLevel, string>> AvailableSecurityLevels { get; private set; }
        public Enumerations.SecurityLevel SelectedSecurityLevel
        {
            get { return _selectedSecurityLevel; }
            set
            {
                _selectedSecurityLevel = value;
                RaisePropertyChanged(nameof(SelectedSecurityLevel));
            }
        }

        public List<OpcUAClientInformation> ListOpcUAClientInformation
        {
            get
            {
                return _listOpcUAClientInformation;
            }

            set
            {
                _listOpcUAClientInformation = value;
                RaisePropertyChanged(nameof(ListOpcUAClientInformation));
            }
        }

        public string ErrorStatus
        {
            get
            {
                return _errorStatus;
            }
            set
            {
                _errorStatus = value;
                RaisePropertyChanged(nameof(ErrorStatus));
            }
        }
        /// <summary>
        /// Only validates the port: on a conflict the error text, prefixed with the port number, is
        /// shown and the dialog stays open.
        /// </summary>
        private void Save()
        {
            if (CheckPortInUse())
            {
                ErrorStatus = $"{_port}: {StringResources.OnlineServer_ErrorStatus}"; ;
                return;
            }

            OnCloseRequest(true);
        }

        private void Cancel()
        {
            OnCloseRequest(false);
        }

        /// <summary>
        /// Offers SecurityLevel.None as the single choice, paired with its display text.
        /// </summary>
        private void AddSecurityLevel()
        {
            var securityLevel = new List<Tuple<Enumerations.SecurityLevel, string>>();
            securityLevel.Add(new Tuple<Enumerations.SecurityLevel, string>(Enumerations.SecurityLevel.None, "None"));
            AvailableSecurityLevels = securityLevel;
        }
        /// <summary>
        /// Writes into the same object returned by ru.OpcUASettings and returns it. A port or
        /// address change raises the restart message, while a security level change is stored
        /// without one.
        /// </summary>
        public OpcUASettings UpdateSettings()
        {
            bool requireRestart = false;
            OpcUASettings settings = ru.OpcUASettings;
            if (settings.PortNumber != Port || settings.IPAddress != IPAddress)
            {
                settings.PortNumber = Port;
                settings.IPAddress = IPAddress;
                requireRestart = true;
            }
            settings.SecurityLevel = _selectedSecurityLevel;
            if (requireRestart)
            {
                OnMessageBoxRequest(StringResources.DisplaySettings_RestartApplication);
            }
            return settings;

        }
        /// <summary>
        /// Keeps only IPv4 (InterNetwork) addresses of the local host. An exception while
        /// enumerating ends the loop silently, leaving the addresses collected so far.
        /// </summary>
        private void LoadAvailableIPAddresses()
        {
            _availableIPAddresses = new List<string>();
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            try
            {
                foreach (IPAddress ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        _availableIPAddresses.Add(ip.ToString());
                    }
                }
            }
            catch
            {
            }
        }




    }

    /// <summary>
    /// One tree node per device; each tag's DataType is looked up from the TagStore when the node
    /// is built.
    /// </summary>
    public class TreeViewOpcUASource : Telerik.Windows.Controls.ViewModelBase
    {
        private IList<TreeViewOpcUATag> _opcUADataTags;

        public TreeViewOpcUASource(string name, IEnumerable<DalneTec.Common.TagId> tagIds)
        {
            _opcUADataTags = new List<TreeViewOpcUATag>();
            var tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();
            Name = name;
            foreach (var id in tagIds)
            {
                var datatype = tagStore.GetTag(id).DataType;
                _opcUADataTags.Add(new TreeViewOpcUATag(id, datatype));
            }
        }
        public string Name { get; }
        public IList<TreeViewOpcUATag> TagIds { get { return _opcUADataTags; } }

    }


    public class TreeViewOpcUATag : Telerik.Windows.Controls.ViewModelBase
    {
        private TagId _tagId;
        public TreeViewOpcUATag(TagId tagId, Type dataType)
        {
            _tagId = tagId;
            DataType = ParseType(dataType);
        }

        internal TagId TagId
        {
            get { return _tagId; }
        }

        public string DataType { get; }

        public string Name
        {
            get
            {
                if (_tagId != null)
                {
                    return _tagId.TagName;
                }
                return "";
            }
        }

        /// <summary>
        /// Maps double and TimedDouble to "Double", bool to "Boolean", and any other type to an
        /// empty string.
        /// </summary>
        private static string ParseType(Type dataType)
        {
            if (dataType == typeof(Double) || dataType == typeof(Tags.TimedDouble))
            {
                return "Double";
            }
            if (dataType == typeof(bool))
            {
                return "Boolean";
            }
            return "";
        }
    }
}
