/*
 * Connects to a local named pipe and streams scan data from it to observers. The constructor
 * starts background threads, one per station. Each thread loops on PipeWork for the life of the
 * process. PipeWork connects, builds a scan stream through the factory, sends the broker
 * configuration as a command and reads the reply. It then repeats a cycle of read, notify and
 * write until the pipe drops. Observers are kept in a list guarded by _lock, and that same list
 * and lock are shared with every Unsubscriber handed out.
 */
using DalneTec.Common.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;

namespace DalneTec.Devices.Api
{
    public class ScanBroker : IObservable<IScanStreamData>
    {
        /// <summary>
        /// Sets how many server threads the constructor starts; with 1, ServerName ends as
        /// "HMIWCASERVER_0".
        /// </summary>
        private static int numStations = 1;
        private IScanStreamFactory _scanStreamFactory;
        private BrokerConfiguration _brokerConfiguration;
        private IScanStreamData sd;
        private List<IObserver<IScanStreamData>> _observers;
        private object _lock = new object();
        /// <summary>
        /// Being readonly and false, this makes the thread loop in HMIDataServerThread reconnect
        /// forever.
        /// </summary>
        private static readonly bool mstop = false;

        public ScanBroker(IScanStreamFactory scanStreamFactory, BrokerConfiguration brokerConfiguration)
        {
            _scanStreamFactory = scanStreamFactory;
            _brokerConfiguration = brokerConfiguration;
            _observers = new List<IObserver<IScanStreamData>>();

            // ServerName is overwritten on each pass, so only the last station's name remains.
            Thread[] servers = new Thread[numStations];

            for (var x = 0; x < numStations; x++)
            {
                this.ServerName = string.Format("HMIWCASERVER_{0}", x);

                servers[x] = new Thread(this.HMIDataServerThread);
                servers[x].IsBackground = true;
                servers[x].Start();
                // Spaces thread starts by 250 ms, so the constructor blocks for at least that long
                // per station.
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// The data argument is ignored. After each pipe session ends, the loop starts a fresh
        /// connection.
        /// </summary>
        private void HMIDataServerThread(object data)
        {
            do
            {
                PipeWork();
            } while(!mstop);
            
        }

        public IDisposable Subscribe(IObserver<IScanStreamData> observer)
        {
            lock (_lock)
            {
                // A duplicate observer is not added twice, but it still gets an Unsubscriber that
                // removes its single entry.
                if (!_observers.Contains(observer))
                {
                    _observers.Add(observer);
                }
            }
            return new Unsubscriber(_observers, observer, _lock);
        }

        private void PipeWork()
        {
            // Client end of the pipe "HMIPROC_" on the local machine ("."), both ways, allowing
            // the server to impersonate this client.
            var server = new NamedPipeClientStream(
                ".",
                "HMIPROC_",
                PipeDirection.InOut,
                PipeOptions.None,
                TokenImpersonationLevel.Impersonation
            );

            Console.WriteLine("Connecting to server...\n");
            // Blocks with no timeout until a server opens the pipe.
            server.Connect();
            Console.WriteLine("Client connected on {0}.", @"HMIPROC_");

            try
            {
                // A new stream object is created for each connection and stored in sd, which
                // UpdateValues passes to observers.
                sd = _scanStreamFactory.Create(server, _brokerConfiguration);
                sd.WriteCommand(_brokerConfiguration);
                sd.ReadCmdResp();

                // Handshake first (command, then reply), then per cycle: read new data, notify
                // observers, write data back.
                while (server.IsConnected)
                {
                    sd.ReadData();
                    UpdateValues();
                    sd.WriteData();
                }
            }
            catch (IOException e)
            {
                // Only IOException is caught; the thread then disposes the pipe and its loop
                // reconnects.
                Console.WriteLine("ERROR: {0} on {1}", e.Message, server);
            }

            server.Dispose();
        }

        private void UpdateValues()
        {
            IObserver<IScanStreamData>[] observers;
            lock (_lock)
            {
                // Copying the list under the lock lets OnNext run outside it, so observers may
                // subscribe or unsubscribe during notification.
                observers = _observers.ToArray();
            }
            foreach (var observer in observers)
            {
                // Every observer receives the same sd instance, which the next ReadData refills.
                observer.OnNext(sd);
            }
        }

        public string ServerName { get; set; }
        public string BrokerName { get { return _brokerConfiguration.ScanSource.ToString(); } }
    }

    /// <summary>
    /// Removes one observer from the broker's list on Dispose, under the broker's lock.
    /// </summary>
    internal class Unsubscriber : IDisposable
    {
        private List<IObserver<IScanStreamData>> _observers;
        private IObserver<IScanStreamData> _observer;
        private object _obsLock;

        public Unsubscriber(List<IObserver<IScanStreamData>> observers, IObserver<IScanStreamData> observer, object obsLock)
        {
            this._observers = observers;
            this._observer = observer;
            this._obsLock = obsLock;
        }

        public void Dispose()
        {
            lock (_obsLock)
            {
                // The Contains check makes a second Dispose do nothing.
                if (_observer != null && _observers.Contains(_observer))
                {
                    _observers.Remove(_observer);
                }
            }
        }
    }
}
