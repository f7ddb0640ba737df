/*
 * Finds modules on the network by broadcasting one UDP request and collecting replies on a
 * separate port. Collection stops when a target count is reached, when the timeout passes, or when
 * Stop is called. Start clears earlier results and runs ModuleDiscovery on a task. That task
 * starts ReceiveData on another task, sends the broadcast and waits for the listener to finish.
 * AfterDiscovery then disposes both sockets. The listener thread and callers share the device list
 * under _syncObj.
 */
namespace DalneTec.Devices.IOModules.Beckhoff;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DalneTec.Devices.IOModules.Beckhoff.Packets;
using DalneTec.Devices.IOModules.Beckhoff.Utilities;

public class ModuleFinder : IDisposable
{
    private readonly object _syncObj = new object();
    /// <summary>
    /// A new source is made on each Start, and the old one is disposed first.
    /// </summary>
    private CancellationTokenSource _cancellationSource;
    private bool _alreadyDisposed;
    private IPAddress _localAddress;
    private const int SendPort = 47110;
    private const int ReceivePort = 47111;
    private UdpClient _sendClient;
    private UdpClient _receiveClient;
    private int _devicesToFind;
    private TimeSpan _timeout;

    private readonly List<DeviceInfo> _devices = new List<DeviceInfo>();

    public ModuleFinder()
    {
        _localAddress = NetworkHelper.GetLocalIpAddress();
    }

    public ModuleFinder(IPAddress localAddress)
    {
        _localAddress = localAddress;
    }

    public bool IsRunning { get; private set; }

    public ReadOnlyCollection<DeviceInfo> Devices
    {
        get
        {
            lock (_syncObj)
            {
                // Copies the list inside the lock, so callers get a snapshot that later additions
                // from the receive thread do not change.
                return new ReadOnlyCollection<DeviceInfo>(new List<DeviceInfo>(_devices));
            }
        }
    }

    /// <summary>
    /// The timeout is in seconds and bounds only the receive loop; devicesToFind can end that loop
    /// early.
    /// </summary>
    public void Start(int devicesToFind = 1, double timeout = 1)
    {
        lock (_syncObj)
        {
            _devices.Clear();
        }

        _devicesToFind = devicesToFind;
        _timeout = TimeSpan.FromSeconds(timeout);
        _cancellationSource?.Dispose();
        _cancellationSource = new CancellationTokenSource();
        var cancellationToken = _cancellationSource.Token;

        IsRunning = true;
        // The continuation is passed CancellationToken.None, so AfterDiscovery's cleanup still
        // runs after the discovery task is cancelled.
        Task.Factory.StartNew(() => ModuleDiscovery(cancellationToken), cancellationToken)
            .ContinueWith(AfterDiscovery, null, CancellationToken.None);
    }

    public void Stop()
    {
        // Closing the sockets makes a blocked Receive throw; the loop swallows the error and then
        // sees the cancellation.
        _cancellationSource?.Cancel();
        _sendClient?.Close();
        _receiveClient?.Close();
    }

    private void ModuleDiscovery(CancellationToken cancellationToken)
    {
        var listeningTask = Task.Factory.StartNew(() => ReceiveData(cancellationToken), cancellationToken);
        var udpHeader = new UdpHeader
        {
            MessageType = 256,
            Status = 16777216,
            MessageSize = UdpHeader.Size
        };
        var packetToSend = udpHeader.ToBytes();

        // Port 0 lets the OS pick the source port, while _localAddress picks the interface the
        // broadcast leaves from.
        _sendClient = new UdpClient(new IPEndPoint(_localAddress, 0));
        _sendClient.Send(packetToSend, packetToSend.Length, new IPEndPoint(IPAddress.Broadcast, SendPort));

        // Wakes every 0.2 s, or at once on cancellation, until the listener ends.
        while (!listeningTask.IsCompleted)
        {
            cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(0.2));
            if (cancellationToken.IsCancellationRequested) break;
        }

        IsRunning = false;
    }

    private void ReceiveData(CancellationToken cancellationToken)
    {
        // Receive blocks at most 500 ms, so the timeout and cancellation checks run at least that
        // often.
        _receiveClient = new UdpClient(ReceivePort) { Client = { ReceiveTimeout = 500 } };
        var remoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
        var startListenTime = DateTime.Now;

        // With timeout 1, no replies are taken after about one second, even if fewer than
        // devicesToFind have arrived.
        while (DateTime.Now < startListenTime + _timeout)
        {
            if (cancellationToken.IsCancellationRequested) break;

            byte[] receiveData;
            try
            {
                receiveData = _receiveClient.Receive(ref remoteIpEndPoint);
            }
            catch (Exception)
            {
                // Any receive failure, including the 500 ms timeout, goes back to the loop checks
                // instead of ending discovery.
                continue;
            }

            var receiveUdpHeader = UdpHeader.FromBytes(receiveData, 0);
            int moduleWantsToReply = 16777216;
            // Only replies with the moduleWantsToReply bits set and message type 512 are parsed;
            // everything else is ignored.
            if ((receiveUdpHeader.Status & moduleWantsToReply) == moduleWantsToReply &&
                receiveUdpHeader.MessageType == 512)
            {
                // The device data follows the header, so parsing starts at UdpHeader.Size.
                var device = DeviceInfo.FromBytes(receiveData, UdpHeader.Size);
                int count;
                lock (_syncObj)
                {
                    _devices.Add(device);
                    count = _devices.Count;
                }

                // Stop if device number has reached target.
                if (count == _devicesToFind)
                {
                    break;
                }
            }
        }
    }

    private void AfterDiscovery(Task task, object parameters)
    {
        // Runs whether the discovery task finished, faulted or was cancelled, so IsRunning is
        // reset even if ModuleDiscovery threw.
        _sendClient?.Dispose();
        _receiveClient?.Dispose();
        IsRunning = false;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only Dispose() calls this, always with true; the flag turns later calls into no-ops.
    /// </summary>
    private void Dispose(bool isDisposing)
    {
        if (_alreadyDisposed)
        {
            return;
        }

        if (isDisposing)
        {
            _sendClient?.Dispose();
            _receiveClient?.Dispose();
            _cancellationSource?.Dispose();
        }

        _alreadyDisposed = true;
    }
}
