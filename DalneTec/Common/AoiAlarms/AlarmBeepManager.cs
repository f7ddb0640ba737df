/*
 * A single shared instance plays an alarm sound on a background thread. The instance is created
 * once. If a service locator is configured, it loads a sound player from the display settings,
 * starts the thread unless beeping is off, and listens for settings changes to reload the sound
 * and start or stop the thread. TriggerBeep only sets a shared event. The thread waits on it,
 * plays the sound for about one second, pauses 200 ms, then resets the event. Triggers that arrive
 * during a cycle merge into that one beep.
 */
using System.Media;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Properties;

namespace DalneTec.Common.AoiAlarms;
public sealed class AlarmBeepManager
{
    #region Fields

    /// <summary>
    /// Built once by the static constructor, so the locator lookup in the private constructor also
    /// runs only once.
    /// </summary>
    private static readonly AlarmBeepManager instance;

    private SettingsBase _settings;
    private SoundPlayer _player;

    /// <summary>
    /// The loop reads this only between cycles; a thread blocked in WaitOne sees it cleared only
    /// after the event is next set.
    /// </summary>
    private bool _runBeepThread;

    private Thread _beepThread;
    /// <summary>
    /// Manual-reset and initially unset; it stays set until the beep loop resets it at the end of a
    /// cycle.
    /// </summary>
    private ManualResetEvent _alarmSync;
    
    #endregion
    
    #region Constructor
    static AlarmBeepManager()
    {
        instance = new AlarmBeepManager();
    }

    private AlarmBeepManager()
    {
        _alarmSync = new ManualResetEvent(false);
        // Without a locator there are no settings, no player and no thread, so TriggerBeep only
        // sets the event.
        if (CommonServiceLocator.ServiceLocator.IsLocationProviderSet)
        {
            _settings = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>();
            _settings.SettingChanged += Settings_SettingChanged;
            LoadSoundFile();
            if (_settings.DisplaySettings.AlarmBeepStatus != AlarmBeepStatus.NoBeepSound)
            {
                StartBeepThread();
            }
        }
    }

    private void Settings_SettingChanged(object sender, SettingChangedEventArgs e)
    {
        // Changes to other settings leave the player and thread untouched.
        if (e.SettingName == "DisplaySettings")
        {
            LoadSoundFile();
            if (_settings.DisplaySettings.AlarmBeepStatus == AlarmBeepStatus.NoBeepSound)
            {
                StopBeepThread();
            }
            else
            {
                StartBeepThread();
            }
        }
    }

    #endregion

    #region Public Methods

    public static AlarmBeepManager Instance { get => instance; }

    public void TriggerBeep(AlarmStatus alarmStatus)
    {
        // Any other status is ignored and never wakes the thread.
        if (alarmStatus == AlarmStatus.HighAlarm || alarmStatus == AlarmStatus.LowAlarm)
        {
            _alarmSync.Set();
        }
    }

    #endregion

    #region Private Methods


    private void LoadSoundFile()
    {
        // With beeping off, the existing player is left as it is rather than disposed.
        if (_settings.DisplaySettings.AlarmBeepStatus == AlarmBeepStatus.NoBeepSound)
        {
            return;
        }

        try
        {
            // The previous player is disposed before being replaced so that only one player is
            // held at a time.
            if (_player != null)
            {
                _player.Dispose();
                _player = null;
            }
            if (_settings.DisplaySettings.AlarmBeepStatus == AlarmBeepStatus.BeepSound)
            {
                _player = new SoundPlayer(AudioResource.beep7);
            }
            else if (_settings.DisplaySettings.AlarmBeepStatus == AlarmBeepStatus.PlayAudioFile)
            {
                _player = new SoundPlayer(_settings.DisplaySettings.AudioFilePath);
            }

            // Loading here makes a missing or unreadable file fail now, in this catch, and not
            // later inside the beep loop.
            _player.Load();

        }
        catch (Exception ex)
        {
            _player?.Dispose();
            _player = null;

            ErrorLogService.Error(GetType(), "Error while Loading the alarm beeper", ex);
        }
    }

    private void StartBeepThread()
    {
        // While a thread reference is held, a repeated start does nothing.
        if (_beepThread == null)
        {
            _runBeepThread = true;
            _beepThread = new Thread(RunAlarmBeeper);
            _beepThread.IsBackground = true;
            _beepThread.Start();
        }
    }

    private void StopBeepThread()
    {
        _runBeepThread = false;
        _beepThread = null;
    }

    private void RunAlarmBeeper()
    {
        while (_runBeepThread)
        {
            _alarmSync.WaitOne();

            try
            {
                // The player is null after a failed load; the cycle then just resets the event
                // without sound.
                if (_player != null)
                {
                    _player.Play();
                    Thread.Sleep(1000);
                    _player.Stop();
                    Thread.Sleep(200);
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while beeping alarm", ex);
            }

            // The reset comes after the sleeps, so triggers arriving during the 1.2 s cycle are
            // absorbed and do not queue extra beeps.
            _alarmSync.Reset();
        }
    }
    #endregion
}
