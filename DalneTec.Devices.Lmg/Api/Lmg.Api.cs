using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Lmg;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace DalneTec.Devices.Lmg.Api
{
    /// <summary>
    /// This internal class handles LMG serial comms. For each serial port
    /// that has one or more LMGs, there will be one object of this type. It is
    /// responsible for the lifetime of its comms port, and its thread which listens
    /// for commands.
    /// </summary>
    internal class LmgSerialPortIO
    {
        /// <summary>
        /// Milliseconds; used both as the port ReadTimeout and as the limit on waiting for a whole
        /// reply.
        /// </summary>
        internal const int SerialPortRxTimeout = 350;

        internal const int SerialPortTxtimeout = 350;

        /// <summary>
        /// Size of the buffer that receives the LMG response.
        /// </summary>
        private const int RxBufferSize = 80;

        #region private fields

        /// <summary>
        /// Thread which listens for commands from other parts of this program, sends them to the LMG hardware, and
        /// returns the LMG's response back to the caller.
        /// </summary>
        private Thread _ioThread;

        /// <summary>
        /// The serial port which handles requests. It is shared by LMG devices using the same port.
        /// </summary>
        private SerialPort _serialPort;

        /// <summary>
        /// A request queued for _ioThread.
        /// </summary>
        private class SerialRequestEntry
        {
            internal byte[] txPacket;

            internal LMGReplyCallback callback;
        };

        /// <summary>
        /// reply is null whenever timeout is true; otherwise it holds the bytes between STX and
        /// ETX.
        /// </summary>
        internal delegate void LMGReplyCallback(byte[] message, byte[] reply, bool timeout);

        /// <summary>
        /// Cleared to tell _ioThread to stop.
        /// </summary>
        private bool _runThread;

        /// <summary>
        /// True while the serial port is open.
        /// </summary>
        private bool _portOpen;

        /// <summary>
        /// Signal event, used to show when there is a command that needs attend to.
        /// </summary>
        private ManualResetEvent _commandWaitingFlag;

        private ConcurrentQueue<SerialRequestEntry> _requestQueue = new ConcurrentQueue<SerialRequestEntry>();

        /// <summary>
        /// List of all devices currently using this LmgSerialPortIo.
        /// </summary>
        private List<Lmg> _connectedDevices = new List<Lmg>();

        #endregion

        internal SerialPort CommsPort
        {
            get
            {
                return _serialPort;
            }
        }

        public bool isPortOpen
        {
            get
            {
                return _portOpen;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        internal LmgSerialPortIO(SerialPort serialPort)
        {
            _serialPort = serialPort;
            if ( _serialPort != null )
            {
                _runThread = true;
                _commandWaitingFlag = new ManualResetEvent(false);
                _ioThread = new Thread(SerialThread);
                _ioThread.IsBackground = true;
                _ioThread.Name = @"LMG IO Thread for " + _serialPort.PortName;
                _portOpen = _serialPort.IsOpen;
                _ioThread.Start();
            }
        }

        /// <summary>
        /// Invoke this when a device connected to this port wants to send a packet to the LMG.
        /// The caller passes a callback lambda and it handles the answer.
        /// </summary>
        /// <param name="callback">Caller who will receive the reply, or timeout response.</param>
        internal bool SendCommand(byte[] data, LMGReplyCallback callback)
        {
            // Rejected requests get no callback; the false return is the only signal.
            if (_portOpen == false)
            {
                // this will happen under normal error conditions, if a USB comms port goes away.
                // or if device has finished shutting down.
                return false;
            }

            if (data == null)
            {
                return false;
            }

            if (data.Length < 1)
            {
                return false;
            }

            #region queue the message

            var item = new SerialRequestEntry();
            item.callback = callback;
            item.txPacket = data;

            // Enqueue comes before Set so the thread never wakes to an empty queue for this item.
            _requestQueue.Enqueue(item);

            _commandWaitingFlag.Set();

            #endregion

            return true;
        }

        /// <summary>
        /// Registers a device as connected to this LmgSerialPortIo.
        /// </summary>
        private void RegisterDevice(Lmg device)
        {
            if (_connectedDevices.Contains(device) == false)
            {
                _connectedDevices.Add(device);
            }
        }

        /// <summary>
        /// Unregisters a device. If it is the last one connected, shuts down the serial port
        /// and worker thread.
        /// </summary>
        internal void UnregisterDevice(Lmg device)
        {
            // RemoveAll removes every entry for the device, although RegisterDevice never adds
            // duplicates.
            _connectedDevices.RemoveAll(s => s == device);

            // Only the last device to leave stops the thread; the port itself is closed by the
            // thread on its way out.
            if ( _connectedDevices.Count == 0 )
            {
                _portOpen = false;

                // we presume that a "close port" request is made while holding a lock from which 
                // any other requests for this port would be made using
                // this object, this therefore doesn't need to make it worker thread safe.
                //
                // Note that the _requestQueue is concurrent.
                _requestQueue = new ConcurrentQueue<SerialRequestEntry>();
                _runThread = false;
                _commandWaitingFlag.Set();

                // Removing this object here means a later request for the same port name opens a
                // new port rather than reusing one that is shutting down.
                _activePorts.Remove(this);
            }
        }

        /// <summary>
        /// Internal thread which talks to the serial port and sends/receives commands.
        /// </summary>
        private void SerialThread()
        {
            // used to timeout while awaiting port responses
            var sw = new System.Diagnostics.Stopwatch();

            // a buffer into which we read all response to massage later.
            var serialPortResponseBuffer = new byte[RxBufferSize];
            int offsetInRxBuffer = 0;

            // If the port was not open when the object was built, the thread exits at once and
            // runs the cleanup below.
            _runThread = _portOpen;
            while (_runThread == true)
            {
                if (_requestQueue.Count == 0)
                {
                    #region wait for a command
                    // The 400 ms bound lets the loop recheck _runThread even if no Set arrives.
                    _commandWaitingFlag.WaitOne(400);
                    // Reset is done after waking so the next Set from SendCommand wakes the thread
                    // again; a request queued in between is still seen because the queue count is
                    // checked first.
                    _commandWaitingFlag.Reset();
                    #endregion
                }
                else
                {
                    #region process the next command on the queue

                    if (_requestQueue.TryDequeue(out var itemToProcess) == false)
                    {
                        Thread.Sleep(50);
                    }
                    else
                    {
                        try
                        {
                            if (_serialPort.IsOpen == false)
                            {
                                _serialPort.Open();
                            }

                            // Stale bytes from an earlier late reply are dropped so they cannot be
                            // framed as the answer to this request.
                            _serialPort.DiscardInBuffer();

                            // in real scenarios the equipment will take a while to start replying, during which the thread
                            // is just waiting for a response.
                            _serialPort.Write(itemToProcess.txPacket, 0, itemToProcess.txPacket.Length);

                            sw.Restart();

                            offsetInRxBuffer = 0;
                            var startOfMessage = -1;
                            var endOfMessage = -1;
                            var lengthOfMessage = 0;

                            do
                            {
                                // The stopwatch is restarted after the write, so the timeout
                                // measures only the wait for a reply. Each Read may itself block
                                // up to ReadTimeout, so the overall wait can exceed
                                // SerialPortRxTimeout by up to one read period.
                                if (sw.ElapsedMilliseconds > SerialPortRxTimeout)
                                {
                                    throw new TimeoutException("Timeout awaiting response from LMG");
                                }

                                var requestLength = RxBufferSize - offsetInRxBuffer;

                                // A full 80-byte buffer without a complete frame fails the request
                                // rather than overwriting earlier bytes.
                                if (requestLength < 1)
                                {
                                    throw new System.IO.IOException("RX Buffer overrun");
                                }

                                var amt = _serialPort.Read(serialPortResponseBuffer, offsetInRxBuffer, requestLength);

                                offsetInRxBuffer += amt;

                                startOfMessage = -1;
                                endOfMessage = -1;

                                // find beginning and end of message.
                                for (var i = 0; i < offsetInRxBuffer; i++)
                                {
                                    if (startOfMessage < 0 && serialPortResponseBuffer[i] == 0x02)
                                    {
                                        startOfMessage = i;
                                        endOfMessage = i;
                                    }
                                    else if (serialPortResponseBuffer[i] == 0x03)
                                    {
                                        endOfMessage = i;
                                    }
                                }

                                // the distance from STX to ETX.
                                lengthOfMessage = endOfMessage - startOfMessage;

                                // the minimum message we can process is 0x02 0xXX 0xXX 0x03
                            } while (lengthOfMessage < 3);

                            // subtract one because we don't want to include the 02 in the returned length.
                            lengthOfMessage -= 1;

                            var result = new byte[lengthOfMessage];

                            Buffer.BlockCopy( serialPortResponseBuffer, (startOfMessage+1), result, 0, lengthOfMessage);

                            itemToProcess.callback?.Invoke(itemToProcess.txPacket, result, false);
                        }
                        catch (TimeoutException)
                        {
                            itemToProcess.callback?.Invoke(itemToProcess.txPacket, null, true);
                        }
                        catch (Exception)
                        {
                            itemToProcess.callback?.Invoke(itemToProcess.txPacket, null, true);
                        }
                    }
                    #endregion
                }
            }

            // clean up all datastructures used.... and notify of error state
            _portOpen = false;

            // gets cleaned up now.
            while (_requestQueue.Count > 0)
            {
                if (_requestQueue.TryDequeue(out var itemToProcess) == false)
                {
                    System.Threading.Thread.Sleep(50);
                }
                else
                {
                    itemToProcess.callback?.Invoke(itemToProcess.txPacket, null, true);
                }
            }

            // The port is disposed on this thread so it is never closed while a read or write on
            // it is in progress.
            if (_serialPort != null)
            {
                if (_serialPort.IsOpen)
                {
                    _serialPort.Close();
                }

                _serialPort.Dispose();
                _serialPort = null;
            }
        }

        /// <summary>
        /// This class creates any active COMM ports needed, or adds a reference in. This gets disposed when all LMGs on this
        /// port close their connection.
        /// </summary>
        private static List<LmgSerialPortIO> _activePorts = new List<LmgSerialPortIO>();

        /// <summary>
        /// Returns null when the port is already shared with different line settings, or when it
        /// cannot be opened; callers must handle null.
        /// </summary>
        internal static LmgSerialPortIO RequestLmgSerialIO(Lmg device)
        {
            LmgSerialCommsSettings settings = device._serialCommsSettings;
            var portname = @"COM" + settings.DevicePortNumber.ToString();

            // reuse preexisting serial port.
            foreach (LmgSerialPortIO activePort in _activePorts)
            {
                SerialPort sp = activePort.CommsPort;

                // assumes the port doesn't change its settings while someone has it open.
                if (sp.PortName == portname)
                {
                    if (sp.Parity != settings.DeviceParity)
                        return null;

                    if (sp.DataBits != (int)settings.DeviceDataBits)
                        return null;

                    if (sp.BaudRate != (int)settings.DeviceBaudRate)
                        return null;

                    if (sp.StopBits != settings.DeviceStopBits)
                        return null;

                    if (sp.Handshake != settings.DeviceHandshake)
                        return null;

                    // A matching port is shared; the new device is registered so the port stays
                    // open until it also unregisters.
                    activePort.RegisterDevice(device);

                    return activePort;
                }
            }

            // otherwise open a new port.
            try
            {
                var serialPort = new SerialPort(portname);
                serialPort.BaudRate = (int)settings.DeviceBaudRate;
                serialPort.DataBits = (int)settings.DeviceDataBits;
                serialPort.StopBits = settings.DeviceStopBits;
                serialPort.Parity = settings.DeviceParity;
                serialPort.Handshake = settings.DeviceHandshake;
                // Read and write use the same timeout values that the I/O thread applies to a
                // whole reply.
                serialPort.ReadTimeout = SerialPortRxTimeout;
                serialPort.WriteTimeout = SerialPortTxtimeout;
                serialPort.Open();

                if (serialPort.IsOpen == false)
                {
                    return null;
                }

                var obj = new LmgSerialPortIO(serialPort);
                _activePorts.Add(obj);
                obj.RegisterDevice(device);

                return obj;
            }
            catch
            {
                return null;
            }
        }
    }
}
