/*
 * Connects this process to a system state server over a duplex net.tcp WCF channel and gives the
 * server a SystemStateServerCallback to call back into. It pings the server once on connect and
 * then every minute through a System.Timers.Timer. Initialize must run before the other public
 * methods. The notify methods and the timer skip their call once Uninitialize has cleared the
 * proxy. WaitOnClientUninitializationStartEvent blocks until the server's Uninitialize callback
 * signals the shared event.
 */
using System;
using System.ServiceModel;
using System.Timers;
using Timer = System.Timers.Timer;

namespace DalneTec.DALTATO.Common
{
  public class SystemStateServerCallbackBroker
  {
    #region Private Variables

    private DuplexChannelFactory<ISystemStateServer> _tcpFactory;
    private ISystemStateServer _systemStateServerProxy;
    private SystemStateServerCallback _systemStateServerCallback;
    private Timer _channelKeepAliveTimer;

    #endregion

    #region Channel Keep Alive Timer

    private void StartChannelKeepAliveTimer()
    {
      _channelKeepAliveTimer = new Timer();
      _channelKeepAliveTimer.Elapsed += ChannelKeepAliveTimerElapsed;
      // Interval is in milliseconds, so 1000 * 60 = 60000 is one minute; setting Enabled and
      // calling Start both start the timer.
      _channelKeepAliveTimer.Interval = 1000 * 60; // Every minute
      _channelKeepAliveTimer.Enabled = true;
      _channelKeepAliveTimer.Start();
    }

    private void StopChannelKeepAliveTimer()
    {
      if (_channelKeepAliveTimer != null)
      {
        _channelKeepAliveTimer.Stop();
        _channelKeepAliveTimer.Enabled = false;
        _channelKeepAliveTimer.Elapsed -= ChannelKeepAliveTimerElapsed;
        _channelKeepAliveTimer.Dispose();
        _channelKeepAliveTimer = null;
      }
    }

    /// <summary>
    /// Runs on a thread-pool thread each minute; the null check stops the pings once Uninitialize
    /// has cleared the proxy.
    /// </summary>
    private void ChannelKeepAliveTimerElapsed(object sender, ElapsedEventArgs e)
    {
      if (_systemStateServerProxy != null)
      {
        _systemStateServerProxy.KeepAlive();
      }
    }

    #endregion

    #region Initialization & Uninitialization

    public bool Initialize()
    {
      _systemStateServerCallback = new SystemStateServerCallback();
      InstanceContext instanceContext = new InstanceContext(_systemStateServerCallback);

      string tcpAddress = "net.tcp://localhost:9871/SSSDataSend";
      NetTcpBinding tcpBinding = new NetTcpBinding();
      _tcpFactory = new DuplexChannelFactory<ISystemStateServer>(instanceContext, tcpBinding, new EndpointAddress(tcpAddress));
      _systemStateServerProxy = _tcpFactory.CreateChannel();
      // This first KeepAlive contacts the server at once, so a connection failure comes out of
      // Initialize as an exception rather than later from the timer; if it does not throw,
      // Initialize returns true.
      _systemStateServerProxy.KeepAlive();
      StartChannelKeepAliveTimer();
      return true;
    }

    public void Uninitialize()
    {
      // The proxy is cleared before anything else so that a timer tick during shutdown, and any
      // later notify call, skip the server.
      _systemStateServerProxy = null;
      StopChannelKeepAliveTimer();

      if (_tcpFactory != null && _tcpFactory.State == CommunicationState.Opened)
      {
        _tcpFactory.Abort();
      }
    }

    #endregion

    #region Notify Initialization & Uninitialization Completion

    public void NotifyInitializationCompletion(string clientName)
    {
      if (_systemStateServerProxy != null)
      {
        _systemStateServerProxy.Initialized(clientName);
      }
    }

    public void NotifyUninitializationCompletion(string clientName)
    {
      if (_systemStateServerProxy != null)
      {
        _systemStateServerProxy.Uninitialized(clientName);
      }
    }

    #endregion

    #region Wait On Client Uninitialization Start Event

    public void WaitOnClientUninitializationStartEvent()
    {
      // A server Uninitialize call that arrived before this wait is kept by the event and
      // releases it at once; otherwise this blocks with no timeout. Requires Initialize first.
      _systemStateServerCallback._clientUninitializationStartEvent.WaitOne();
    }

    #endregion

    #region Register Callback

    /// <summary>
    /// Adds the handler to the callback's event; before Initialize the callback object is null and
    /// this line throws NullReferenceException.
    /// </summary>
    public void RegisterForReloadEventLoggingConfiguration(Action<string> OnReloadEventLoggingConfiguration)
    {
      _systemStateServerCallback.ReloadEventLoggingConfigurationEvent += OnReloadEventLoggingConfiguration;
    }

    #endregion
  }
}
