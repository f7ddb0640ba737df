/*
 * Declares Prism pub/sub event types for asset-monitor configuration changes and overview camera
 * actions. Three carry no payload, two carry a string and one carries a string array.
 */
using Prism.Events;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class Events
    {
        public class CameraConfigurationEvent : PubSubEvent { }
        public class GroupConfigurationEvent : PubSubEvent { }
        public class AlarmConfigurationEvent : PubSubEvent { }

        public class OverviewCameraDeletedEvent : PubSubEvent<string> { }

        public class OverviewCameraShapeChangeEvent : PubSubEvent<string[]> { }

        public class OverviewCameraSelectedEvent : PubSubEvent<string> { }

    }
}
