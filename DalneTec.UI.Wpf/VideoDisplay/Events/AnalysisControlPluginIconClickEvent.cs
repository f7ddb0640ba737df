/*
 * Prism publish-subscribe event that carries the details of an analysis-plugin toolbar icon click.
 */
using Prism.Events;

namespace DalneTec.UI.Wpf.VideoDisplay.Events
{
    public class AnalysisControlPluginIconClickEvent : PubSubEvent<AnalysisControlPluginIconClickEventArgs>
    {
    }
}
