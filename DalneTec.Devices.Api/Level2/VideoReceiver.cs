using DalneTec.Common;

namespace DalneTec.Devices.Api.Level2;

/// <summary>
/// Hands each new frame of a video host to its subscribed observers. Observers that keep or read
/// a frame lock its buffers themselves.
/// </summary>
public class VideoReceiver
{
    private readonly IVideoHost _videoHost;
    private readonly object _lock = new object();
    private List<IVideoObserver> _observers = new List<IVideoObserver>();

    public VideoReceiver(IVideoHost videoHost)
    {
        _videoHost = videoHost;
    }

    /// <summary>
    /// Disposing the returned object ends the subscription.
    /// </summary>
    public IDisposable SubscribeObserver(IVideoObserver observer)
    {
        lock (_lock)
        {
            _observers = new List<IVideoObserver>(_observers) { observer };
        }

        return new Subscription(this, observer);
    }

    /// <summary>
    /// Drops every observer; no frame reaches them afterwards.
    /// </summary>
    public void UnInitializeReceiver()
    {
        lock (_lock)
        {
            _observers = new List<IVideoObserver>();
        }
    }

    internal void OnNewFrame()
    {
        var frame = _videoHost.GetImageFrame();
        foreach (var observer in _observers)
        {
            try
            {
                observer.OnVideoUpdate(_videoHost.Name, frame);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Video observer failed", ex, "OnNewFrame");
            }
        }
    }

    private void Unsubscribe(IVideoObserver observer)
    {
        lock (_lock)
        {
            _observers = _observers.Where(o => o != observer).ToList();
        }
    }

    private class Subscription(VideoReceiver receiver, IVideoObserver observer) : IDisposable
    {
        public void Dispose() => receiver.Unsubscribe(observer);
    }
}
