/*
 * Runs a TCP server on a background task that listens on every local address at the configured
 * port. The listening loop keeps one accept outstanding at a time and uses _allDoneEvent to wait
 * for the accept callback. Each client's received data is decoded as ASCII, stripped of trailing
 * separators and line endings, and passed to the overridable ProcessCommand, which answers through
 * Send. StartListeningTask begins listening, and Dispose ends the loop and closes the listeners.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using DalneTec.Common;
using DalneTec.Tags;
using System.Threading.Tasks;
using System.Threading;

namespace DalneTec.Processors
{
    public class TcpProcessor : IDisposable
    {
        public const char ParameterSeparator = ',';
        public const char MessageTerminator = '\n';
        protected TagStore _tagStore;
        protected SettingsBase _settings;
        private Task _startListeningTask;
        private CancellationTokenSource _tokenSource;
        private ManualResetEvent _allDoneEvent = new(false);
        private readonly char[] _charsToTrim = new char[] { ',', '\\', '\r', '\n' };
        private int _port = 1050;
        private bool _disposed;
        private bool _isEnabled = true;
        private List<Socket> _listenerList = new List<Socket>();

        /// <summary>
        /// Both the tag store and the settings come from the service locator, so both must be
        /// registered before construction. The port and the enable flag are read once here,
        /// replacing the field defaults.
        /// </summary>
        public TcpProcessor()
        {
            _tagStore = CommonServiceLocator.ServiceLocator.Current.GetInstance<TagStore>();
            _settings = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>();

            _port = _settings.CommunicationSettings.TCPPortNumber;
            _isEnabled = _settings.CommunicationSettings.IsTCPEnabled;
        }

        /// <summary>
        /// These properties are static, so they are shared by all TcpProcessor instances and
        /// reflect whichever listening loop last set them.
        /// </summary>
        public static bool IsAlive { get; private set; }

        public static int BoundPort { get; private set; }

        /// <summary>
        /// Calling this again restarts the server. The earlier run's token is cancelled, its
        /// listeners are closed, and the event is set so that a loop blocked in WaitOne wakes and
        /// sees the cancellation. A new task starts only when TCP is enabled in the settings.
        /// </summary>
        protected void StartListeningTask()
        {
            if (_startListeningTask != null)
            {
                _tokenSource.Cancel();
                foreach (Socket listener in _listenerList)
                {
                    listener.Close();
                }
                _listenerList.Clear();

                _allDoneEvent.Set();
            }

            if (_isEnabled)
            {
                _tokenSource = new CancellationTokenSource();

                _startListeningTask = Task.Run(
                    () =>
                    {
                        BeginStartListening(_tokenSource.Token);
                    },
                    _tokenSource.Token);
            }
        }

        private void BeginStartListening(CancellationToken cancellationToken)
        {
            IPAddress serverIp = IPAddress.Any;
            IPEndPoint localEndPoint = new IPEndPoint(serverIp, _port);
            Socket tcpListener = new Socket(SocketType.Stream, ProtocolType.Tcp);
            _listenerList.Add(tcpListener);

            try
            {
                tcpListener.Bind(localEndPoint);

                BoundPort = localEndPoint.Port;

                tcpListener.Listen(10);
                IsAlive = true;
                while (!_disposed)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // The event is reset before the accept is posted so that WaitOne blocks until
                    // AcceptCallback sets it. Dispose or a restart can also set it to wake the
                    // loop.
                    _allDoneEvent.Reset();
                    tcpListener.BeginAccept(
                        new AsyncCallback(AcceptCallback),
                        tcpListener);
                    _allDoneEvent.WaitOne();
                }

                IsAlive = false;
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Disconnected by exception ", e, nameof(BeginStartListening));
            }
        }

        private void AcceptCallback(IAsyncResult ar)
        {
            try
            {
                // The event is set first so the listening loop can post the next accept even if
                // accepting this client then fails.
                _allDoneEvent.Set();

                Socket listener = (Socket)ar.AsyncState;
                Socket handler = listener.EndAccept(ar);

                StateObject state = new StateObject();
                state.workSocket = handler;
                // Each client gets its own StateObject, so the 1024-byte buffer is never shared
                // between connections.
                handler.BeginReceive(
                    state.buffer,
                    0,
                    StateObject.BufferSize,
                    SocketFlags.None,
                    new AsyncCallback(ReadCallback),
                    state);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Accept Callback Exception ", ex, nameof(AcceptCallback));
            }
        }

        private void ReadCallback(IAsyncResult ar)
        {
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                Socket handler = state.workSocket;

                if (handler.Connected)
                {
                    // A read of zero bytes means the peer closed the connection, so the socket is
                    // closed and no further receive is posted.
                    int sentBytes = handler.EndReceive(ar);
                    if (sentBytes > 0)
                    {
                        // Each completed receive is treated as one command: a message split across
                        // receives, or several messages that arrive together, reach ProcessCommand
                        // exactly as received. TrimEnd removes only trailing commas, backslashes,
                        // CR and LF.
                        string command = Encoding.ASCII.GetString(state.buffer, 0, sentBytes).TrimEnd(_charsToTrim);
                        ProcessCommand(command, handler);

                        // The next receive is posted only after processing finishes, so reads on
                        // this socket happen one at a time and in order.
                        handler.BeginReceive(
                            state.buffer,
                            0,
                            StateObject.BufferSize,
                            SocketFlags.None,
                            new AsyncCallback(ReadCallback),
                            state);
                    }
                    else
                    {
                        handler.Close();
                    }
                }
                else
                {
                    handler.Close();
                }
            }
            catch (Exception ex)
            {
                (ar.AsyncState as StateObject)?.workSocket?.Close();
                ErrorLogService.Error(GetType(), "Read Callback Exception ", ex, nameof(ReadCallback));
            }
        }

        /// <summary>
        /// Does nothing here; derived classes override it to interpret the command and reply on the
        /// same socket through Send.
        /// </summary>
        protected virtual void ProcessCommand(string command, Socket handler)
        {
        }

        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                Socket handler = (Socket)ar.AsyncState;
                handler.EndSend(ar);
            }
            catch (Exception exc)
            {
                ErrorLogService.Error(GetType(), "Tcp send exception ", exc, nameof(SendCallback));
            }
        }

        /// <summary>
        /// Builds the reply as command, comma, responseType, then a comma and the response only
        /// when the response is non-empty, then a newline. For example, command GET with type 0
        /// sends "GET,0\n", and adding response 5 gives "GET,0,5\n". The send is asynchronous, and
        /// errors are logged rather than returned.
        /// </summary>
        protected void Send(Socket handler, string response, string command, int responseType)
        {
            try
            {
                var statusMessage = new StringBuilder();
                statusMessage.Append(command);
                statusMessage.Append(ParameterSeparator);
                statusMessage.Append(responseType);

                if (!string.IsNullOrEmpty(response))
                {
                    statusMessage.Append(ParameterSeparator);
                    statusMessage.Append(response);
                }

                statusMessage.Append(MessageTerminator);
                byte[] statusBytes = Encoding.ASCII.GetBytes(statusMessage.ToString());

                handler.BeginSend(statusBytes, 0, statusBytes.Length, SocketFlags.None, new AsyncCallback(SendCallback), handler);
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Tcp Send Exception ", e, nameof(Send));
            }
        }

        /// <summary>
        /// Sets _disposed and the event first so the listening loop can leave its wait, then
        /// cancels the task token and closes every listener. The flag makes repeated calls do
        /// nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _allDoneEvent.Set();
                _allDoneEvent.Close();
                _allDoneEvent.Dispose();

                if (_startListeningTask != null)
                {
                    _tokenSource.Cancel();
                    _tokenSource.Dispose();
                }

                if (_listenerList != null)
                {
                    foreach (Socket listener in _listenerList)
                    {
                        listener.Close();
                    }

                    _listenerList = null;
                }
            }
        }
    }

    /// <summary>
    /// Holds the per-connection receive state that BeginReceive passes on to ReadCallback.
    /// </summary>
    public class StateObject
    {
        public const int BufferSize = 1024;
        public byte[] buffer = new byte[BufferSize];
        public StringBuilder sb = new StringBuilder();
        public Socket workSocket = null;
    }
}
