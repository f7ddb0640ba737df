using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime;
using System.Threading;
using System.Text;

namespace DalneTec.Devices.CameraSimulator.Api
{
    internal class CameraSimulatorClient : IDisposable
    {
        #region constants

        /// Timout in ms if a packed is not recieved so that another joining request is sent
        private const int NoDataTimeoutms = 1500 ;

        #endregion

        #region private fields
        /// <summary>
        /// Status of the browser's communications thread
        /// </summary>
        private bool _runComms = false;


        /// <summary>
        /// The IP address of the device currently being discovered 
        /// </summary>
        private IPEndPoint _serverEndpoint;

        /// <summary>
        /// Thread used by the browser to receive packages and get information from the detected devices
        /// </summary>
        private Thread _clientThread;

        private ConnectionStates _connectionState;

        private readonly CameraSimulatorBlob _data = new CameraSimulatorBlob();

        #endregion

        public delegate void ConnectionChangedDelegate(ConnectionStates newState);
        public event ConnectionChangedDelegate ConnectionStateChanged;

        private object _connectionLock = new object();
        private object _frameLock = new object();

        ushort[][] _frameDataBuffer;
        ushort _workingIndx;
        ushort[] _currentFrameData;
        public int FrameCount { get; set;}

        /// <summary>
        /// Default constructor
        /// </summary>
        public CameraSimulatorClient() 
        {
            _connectionState = ConnectionStates.Disconnected;
        }

        #region public properties

        public ConnectionStates ConnectionState
        {
            get { return _connectionState; }
        }

        public CameraSimulatorBlob StreamInfo { get {return _data; } }
        #endregion

        public void Connect(IPEndPoint deviceEndPoint)
        {
            lock (_connectionLock)
            {
                if (_clientThread == null)
                {
                    _serverEndpoint = deviceEndPoint;
                    _runComms = true;
                    _clientThread = new Thread(ClientLoop);
                    _clientThread.IsBackground = true;
                    _clientThread.Start();
                }
            }
        }

        public void Disconnect()
        {
            while (_clientThread != null)
            {
                _runComms = false;
                Thread.Sleep(1);
            }
        }


        private void ChangeConnectionState(ConnectionStates newState)
        {
            _connectionState = newState;
            try
            {
                ConnectionStateChanged?.Invoke(_connectionState);
            }
            catch { }
        }

        /// <summary>
        /// Shut down this instance
        /// </summary>
        public void Dispose()
        {
            _runComms = false;
        }

        /// <summary>
        /// Determines whether a block of bytes match a test set.
        /// </summary>
        /// <param name="rxBuffer">byte array to test</param>
        /// <param name="match">byte array containing the match bytes.</param>
        /// <returns>Boolean indicating whether the match was successful</returns>
        private static bool MatchBytes(byte[] rxBuffer, byte[] match)
        {
            for (int i = 0; i < match.Length; i++)
                if (rxBuffer[i] != match[i]) return false;
            return true;
        }
        internal bool GetCurrentFrame(ref ushort[] frameData)
        {
            if (_currentFrameData != null && _currentFrameData.Length == frameData.Length)
            {
                lock (_frameLock)
                {
                    System.Buffer.BlockCopy(_currentFrameData, 0, frameData, 0, frameData.Length * sizeof(ushort));
                    return true;
                }
            }
            return false;
        }
        #region private methods

        private  void ClientLoop()
        {
            ChangeConnectionState(ConnectionStates.Connecting);

            using UdpClient clientUdp = new UdpClient(0);

            // Transmit code
            byte[] txStartCommsCode = Encoding.ASCII.GetBytes("hello");
            byte[] txStopCommsCode = Encoding.ASCII.GetBytes("bye");


            byte[] rxBuffer = new byte[2000];
            byte[] applyAckCode = new byte[10];
            if (_serverEndpoint == null)
            {
                // catch case where client disconnects before loop starts
                _serverEndpoint = null;
                _clientThread = null;
                _runComms = false;
                ChangeConnectionState(ConnectionStates.Disconnected);
                return;
            }
            // let the sim app know this client is here.
            clientUdp.Send(txStartCommsCode, txStartCommsCode.Length, _serverEndpoint);

            clientUdp.Client.ReceiveBufferSize = 50000000;

            bool waitingForStartPacket = true;

            Stopwatch timeSinceLastUpdate = new Stopwatch();
            timeSinceLastUpdate.Start();
            int framePackets = 0;
            int lastFrameCount = -1;
            FrameCount = 0;
            //Main loop

            while (_runComms)
            {
                if (_serverEndpoint == null) break;

                //Check if there is data waiting for us
                if (clientUdp.Available > 0)
                {
                    //Get the packet
                    try
                    {
                        rxBuffer[0] = 0;
                        for (int j = 0; j < rxBuffer.Length; j++) rxBuffer[j] = 0;
                        clientUdp.Client.Receive(rxBuffer);
                    }
                    catch { break; } // thread exit allowed

                    int packetIndicator = rxBuffer[0];

                    //Check if its a data packety
                    if (packetIndicator == 250)
                    {
                        if (waitingForStartPacket) continue;


                        int chunk = rxBuffer[1] | rxBuffer[2] << 8 | rxBuffer[3] << 16 | rxBuffer[4] << 24;
                        int vpt = rxBuffer[5] | rxBuffer[6] << 8;
                        ushort[] targetFrame = _frameDataBuffer[_workingIndx];
                        if (chunk < 0 || chunk > targetFrame.Length - vpt || 12 + vpt * 2 > rxBuffer.Length) continue;
                        if (lastFrameCount == -1)
                        {
                            lastFrameCount = rxBuffer[7];
                            // copy 1st frame regardless - more robust that way
                            System.Buffer.BlockCopy(rxBuffer, 12, _frameDataBuffer[_workingIndx], chunk * 2, vpt * 2);
                        }
                        // otherwise only use "new" frame from now
                        if (lastFrameCount != rxBuffer[7]) continue;
                        System.Buffer.BlockCopy(rxBuffer, 12, _frameDataBuffer[_workingIndx], chunk * 2, vpt * 2);
 
                        framePackets++;
                    }

                    //Check if its a blob packet
                    else if (packetIndicator == 170)
                    {
                        // if this is the first packet in a collection, reset the packet count
                        lastFrameCount = -1;

                        if (!_data.PopulateFromBlob(rxBuffer)) 
                        {
                            continue;
                        }  //couldn't process the data

                        //prepare and send ack code
                        applyAckCode[0] = 0xfe;
                        applyAckCode[1] = 0x2a;
                        int ackCode = _data.AckCode;
                        applyAckCode[2] = (byte)(ackCode & 0xff);
                        applyAckCode[3] = (byte)((ackCode >> 8) & 0xff);
                        applyAckCode[4] = (byte)((ackCode >> 16) & 0xff);
                        applyAckCode[5] = (byte)((ackCode >> 24) & 0xff);
                  
                        if (_serverEndpoint == null) break;
                        try
                        {
                            clientUdp.Send(applyAckCode, 6, _serverEndpoint);
                        }
                        catch { continue; }

                        timeSinceLastUpdate.Restart();

                        //if this is the first blob received since joining, then tell the UI about the connection
                        if (waitingForStartPacket)
                        {
                            _frameDataBuffer = new ushort[3][];
                            for (int i=0; i < 3; i++)
                            {
                                _frameDataBuffer[i] = new ushort[_data.FrameWidth * _data.FrameHeight];
                            }

                            waitingForStartPacket = false;
                            ChangeConnectionState(ConnectionStates.Connected);
                            _workingIndx = 0;
    
                            continue;
                        }


                        // otherwise move the frame to the ready buffer, then start a new frame later
                        lock (_frameLock)
                        {
                            _currentFrameData = _frameDataBuffer[_workingIndx];
                            FrameCount = (FrameCount + 1) & 0xff;
                        }
                        _workingIndx = (ushort)(++_workingIndx % 3);
                        framePackets = 0;
                    }
                    else if (MatchBytes(rxBuffer, txStopCommsCode))
                    {
                        break;
                    }
                    else
                    {
                        continue;
                    }

                    
                }
                else
                {
                    //No data available 
                     Thread.Sleep(2);
                    if (timeSinceLastUpdate.ElapsedMilliseconds > NoDataTimeoutms)
                    {
                        break;
                    }
                }

            }

            //When closing down, let the device know that we are leaving - this speeds up the fetching of calibration data.
            try
            {
                clientUdp.Send(txStopCommsCode, txStopCommsCode.Length, _serverEndpoint);
            }
            catch { }
            _serverEndpoint = null;
            _clientThread = null;
            _runComms = false;
            ChangeConnectionState(ConnectionStates.Disconnected);
        }
        #endregion

        #region Structs and Enums


        public enum ConnectionStates
        {
            Disconnected,
            Connecting,
            Connected
        }

        #endregion

    }
}
