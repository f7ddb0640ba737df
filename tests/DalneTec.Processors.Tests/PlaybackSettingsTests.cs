/*
 * Checks that PlaybackSettings XML saved without an Emissivity element still loads, with
 * Emissivity set to 1, by calling the non-public AsXml and FromXml through reflection.
 */
using System.Reflection;
using System.Xml.Linq;
using DalneTec.UI.Wpf.DisplaySettings;
using Xunit;

namespace DalneTec.Processors.Tests;

public class PlaybackSettingsTests
{
    [Fact]
    public void PlaybackSettingsWrittenWithoutEmissivityStillLoad()
    {
        // One flag set serves both calls: AsXml is invoked on an instance, and FromXml with a null
        // target as a static method.
        const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        var saved = (XElement)typeof(PlaybackSettings).GetMethod("AsXml", flags)!.Invoke(new PlaybackSettings(), null)!;
        saved.Element("Emissivity")!.Remove();

        var loaded = (PlaybackSettings)typeof(PlaybackSettings).GetMethod("FromXml", flags)!.Invoke(null, [saved])!;

        Assert.Equal(1d, loaded.Emissivity);
    }
}
