/*
 * Creates one ScanBroker for each BrokerConfiguration that the settings object, obtained through
 * the service locator, returns. Each broker starts its pipe threads as it is built, so this
 * constructor blocks for at least 250 ms per configuration.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using System.Collections.Generic;
using CommonServiceLocator;

namespace DalneTec.Devices.Api
{
    public class ScanBrokerService
    {
        private IScanStreamFactory _scanStreamFactory;
        private BrokerConfiguration _brokerConfiguration;
        protected SettingsBase _settings;
        private List<BrokerConfiguration> _brokerConfigurations;

        public ScanBrokerService(IScanStreamFactory scanStreamFactory, BrokerConfiguration brokerConfiguration)
        {
            this._scanStreamFactory = scanStreamFactory;
            _brokerConfiguration = brokerConfiguration;

            // Requires a SettingsBase to be registered with the service locator before
            // construction. The brokerConfiguration argument is stored but plays no part in
            // building the brokers.
            _settings = ServiceLocator.Current.GetInstance<SettingsBase>();
            _brokerConfigurations = _settings.GetBrokerConfigurations();

            ScanBrokers = new List<ScanBroker>();
            foreach (var bc in _brokerConfigurations)
            {
                ScanBrokers.Add(new ScanBroker(_scanStreamFactory, bc));
            }

        }

        public List<ScanBroker> ScanBrokers { get; set; }
    }
}
