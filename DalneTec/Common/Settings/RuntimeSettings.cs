/*
 * Gives static access to the application's settings. It resolves the registered SettingsBase from
 * the service locator on every access and passes each get, set and event subscription through to
 * it. Nothing is cached here, so ServiceLocator.Current must be set up before any member is used,
 * and each access sees whatever instance is registered at that moment. AspsSettings is the one
 * member with its own logic: it stores its value as text inside ApplicationSettings.
 */
using CommonServiceLocator;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Licensing;
using DalneTec.Common.Settings.ASPS;
using DalneTec.Common.Settings.SlagDetection;

namespace DalneTec.Common.Settings;

/// <summary>
/// The running application's settings: the SettingsBase registered with the service locator,
/// reached through static members.
/// </summary>
public static class RuntimeSettings
{
    private static SettingsBase Settings => ServiceLocator.Current.GetInstance<SettingsBase>();

    public static event EventHandler<SettingChangedEventArgs> SettingChanged
    {
        // Handlers attach to the instance resolved when they subscribe. A later remove detaches
        // them only if that same instance is still registered.
        add => Settings.SettingChanged += value;
        remove => Settings.SettingChanged -= value;
    }

    /// <summary>
    /// ProductCode, ClientInformation, SupportedLanguages and MachineSettings have no setter here
    /// and can only be read through this class.
    /// </summary>
    public static ProductCode ProductCode => Settings.ProductCode;

    public static ClientInformation ClientInformation => Settings.ClientInformation;

    public static UserRole CurrentUser
    {
        get => Settings.CurrentUser;
        set => Settings.CurrentUser = value;
    }

    public static IEnumerable<Tuple<string, string>> SupportedLanguages => Settings.SupportedLanguages;

    public static MachineSettings MachineSettings => Settings.MachineSettings;

    public static DisplaySettings DisplaySettings
    {
        get => Settings.DisplaySettings;
        set => Settings.DisplaySettings = value;
    }

    public static ApplicationSettings ApplicationSettings
    {
        get => Settings.ApplicationSettings;
        set => Settings.ApplicationSettings = value;
    }

    public static CommunicationSettings CommunicationSettings
    {
        get => Settings.CommunicationSettings;
        set => Settings.CommunicationSettings = value;
    }

    public static DataManagementSettings DataManagementSettings
    {
        get => Settings.DataManagementSettings;
        set => Settings.DataManagementSettings = value;
    }

    public static DeviceSettings DeviceSettings
    {
        get => Settings.DeviceSettings;
        set => Settings.DeviceSettings = value;
    }

    public static IOManagerSettings IOManagerSettings
    {
        get => Settings.IOManagerSettings;
        set => Settings.IOManagerSettings = value;
    }

    public static UserSettings UserSettings
    {
        get => Settings.UserSettings;
        set => Settings.UserSettings = value;
    }

    public static UserDataConfiguration UserDataConfiguration
    {
        get => Settings.UserDataConfiguration;
        set => Settings.UserDataConfiguration = value;
    }

    public static LicenseSettings LicenseSettings
    {
        get => Settings.LicenseSettings;
        set => Settings.LicenseSettings = value;
    }

    public static LogGroupConfiguration LogGroupConfiguration
    {
        get => Settings.LogGroupConfiguration;
        set => Settings.LogGroupConfiguration = value;
    }

    public static VideoRecordingConfiguration VideoRecordingConfiguration
    {
        get => Settings.VideoRecordingConfiguration;
        set => Settings.VideoRecordingConfiguration = value;
    }

    public static TriggerConfiguration TriggerConfiguration
    {
        get => Settings.TriggerConfiguration;
        set => Settings.TriggerConfiguration = value;
    }

    public static ViewSettings ViewSettings
    {
        get => Settings.ViewSettings;
        set => Settings.ViewSettings = value;
    }

    public static OpcUASettings OpcUASettings
    {
        get => Settings.OpcUASettings;
        set => Settings.OpcUASettings = value;
    }

    public static SlagUserDefinedConfiguration SlagUserDefinedConfiguration
    {
        get => Settings.SlagUserDefinedConfiguration;
        set => Settings.SlagUserDefinedConfiguration = value;
    }

    public static MediaStreamSettings MediaStreamSettings
    {
        get => Settings.MediaStreamSettings;
        set => Settings.MediaStreamSettings = value;
    }

    /// <summary>
    /// Kept as text under AspsSettings.SettingsName in the application settings.
    /// </summary>
    public static AspsSettings AspsSettings
    {
        // Parses the text stored under SettingsName on each read, and a null parse result falls
        // back to a new AspsSettings. Because the stored form is text, changes to a returned
        // object are kept only by assigning it back to this property.
        get => AspsSettings.FromString(ApplicationSettings.GetSetting(AspsSettings.SettingsName).Value) ?? new AspsSettings();
        set
        {
            // Fetches ApplicationSettings, replaces the ASPS entry and assigns the object back, so
            // the update passes through the SettingsBase setter instead of only changing the
            // object in place.
            var applicationSettings = ApplicationSettings;
            applicationSettings.UpdateSetting(new SimpleConfiguration(AspsSettings.SettingsName, value.AsString()));
            ApplicationSettings = applicationSettings;
        }
    }
}
