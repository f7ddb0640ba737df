/*
 * Prism pub/sub event that carries a CalculatedImageSettings payload to subscribers through the
 * event aggregator.
 */
namespace DalneTec.UI.Wpf.ViewModels;

using DalneTec.UI.Wpf.DisplaySettings;
using Prism.Events;

public class CalculatedImageSettingsUpdatedEvent : PubSubEvent<CalculatedImageSettings>
{
}
