/*
 * Receives the server's duplex callbacks: Uninitialize sets an auto-reset event that a waiting
 * client thread blocks on, KeepAlive does nothing, and a reload forwards the configuration string
 * to any subscribers.
 */
using System;
using System.Threading;

namespace DalneTec.DALTATO.Common
{
  internal class SystemStateServerCallback : ISystemStateServerCallback
  {
    #region Events

    public event Action<string> ReloadEventLoggingConfigurationEvent;
    internal AutoResetEvent _clientUninitializationStartEvent = new AutoResetEvent(false);

    #endregion

    #region ISystemStateServerCallback

    public void Uninitialize()
    {
      _clientUninitializationStartEvent.Set();
    }

    public void KeepAlive()
    {
      
    }

    public void ReloadEventLoggingConfiguration(string eventLoggingConfig)
    {
      ReloadEventLoggingConfigurationEvent?.Invoke(eventLoggingConfig);
    }

    #endregion
  }
}
