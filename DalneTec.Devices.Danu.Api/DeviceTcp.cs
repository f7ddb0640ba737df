using System;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;

namespace DalneTec.Devices.Danu.Api
{
    /// <summary>
    /// A simple device class to make the comms with the camera
    /// easier. Uses the existing hardware API.
    /// </summary>
    internal class DeviceTcp
    {
        #region Constants

        /// <summary>
        /// ConnectionLost is raised once the consecutive-failure count goes above this value, that
        /// is, on the sixth failure in a row.
        /// </summary>
        private const int SEQUENTIAL_ERROR_LIMIT = 5;

        /// <summary>
        /// GDI command for retriving images
        /// </summary>
        private const string GDI_COMMAND = "GDI,\r";

        /// <summary>
        /// GIT command for retrieving 16-bit images
        /// </summary>
        private const string GIT_COMMAND = "GIT\r";

        /// <summary>
        /// Number of bands per frame (Mellor Text)
        /// </summary>
        private const int MELLORTEXT_BANDCOUNT = 135;

        /// <summary>
        /// Number of bytes per band (Mellor Text)
        /// </summary>
        private const int MELLORTEXT_BYTECOUNT = 17;

        /// <summary>
        /// String offset
        /// </summary>
        private const int MELLORTEXT_VALUEOFFSET = 2;

        /// <summary>
        /// Number of chars to convert to final value
        /// </summary>
        private const int MELLORTEXT_VALUECOUNT = 14;

        #endregion

        public event EventHandler<EventArgs> ConnectionLost;
        private object _lockObj = new object();

        #region Fields

        /// <summary>
        /// The TCP/UDP client
        /// </summary>
        private TcpClient _tcpClient;

        /// <summary>
        /// A large buffer for receiving image bands 
        /// </summary>
        byte[] _bandRxBuffer = new byte[1600];

        /// <summary>
        /// Receive buffer for commands
        /// </summary>
        byte[] _cmdRxBuffer = new byte[1024];

        /// <summary>
        /// Receive timeout for regular camera commands
        /// </summary>
        private int _cmdTimeout = 4000;

        /// <summary>
        /// A buffer to hold Mellor Text from bands
        /// </summary>
        byte[,] _mellorTextBands;

        /// <summary>
        /// A buffer to hold full Mellor Text from frame
        /// </summary>
        byte[] _mellorTextBytes;

        /// <summary>
        /// The bytes to send for gathering frames
        /// </summary>
        byte[] _frameCommandBytes;

        private int _seqErrors;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceTcp()
        {
            // Defaults to GDI (byte frames) until FrameDataType is set.
            _frameCommandBytes = Encoding.UTF8.GetBytes(GDI_COMMAND);
            // One row of 17 bytes for each of up to 135 bands. The flat copy is 135 × 17 = 2295
            // bytes, which bounds every fixed offset read in SetMellorText.
            _mellorTextBands = new byte[MELLORTEXT_BANDCOUNT, MELLORTEXT_BYTECOUNT];
            _mellorTextBytes = new byte[MELLORTEXT_BANDCOUNT * MELLORTEXT_BYTECOUNT];
        }

        #endregion

        #region Properties

        /// <summary>
        /// Sets the type of data to retrieve; Byte or GrayScale16
        /// </summary>
        public FrameDataType FrameDataType
        {
            set
            {
                if (value == FrameDataType.Byte)
                    _frameCommandBytes = Encoding.UTF8.GetBytes(GDI_COMMAND);
                else
                    _frameCommandBytes = Encoding.UTF8.GetBytes(GIT_COMMAND);
            }
        }

        #endregion

        #region Functionality

        /// <summary>
        /// Connect to the device's TCP/IP address and port
        /// </summary>
        /// <param name="deviceEndPoint">Device IP address and port</param>
        /// <returns>True if connected, false otherwise</returns>
        public bool ConnectToDevice(IPEndPoint deviceEndPoint)
        {
            bool success = false;

            if (deviceEndPoint != null)
            {
                lock (_lockObj)
                {
                    try
                    {
                        // A new client is created on each connect, so the caller must disconnect
                        // first or the earlier client is left undisposed.
                        _tcpClient = new TcpClient();

                        // Default wait time is 100*(2s), a minute, which is too slow.
                        var cts = new CancellationTokenSource(100);
                        _tcpClient.ConnectAsync(deviceEndPoint.Address, deviceEndPoint.Port).Wait(cts.Token);
                        success = true;
                        
                        var stream = _tcpClient.GetStream();
                        // SendCommand and ReadFrame each set their own timeouts later, so these
                        // values only apply until the first of those calls.
                        stream.ReadTimeout = 300;
                        stream.WriteTimeout = 500;
                        
                        var tcpSocket = _tcpClient.Client;
                        tcpSocket.ReceiveTimeout = 5000;
                        tcpSocket.SendTimeout = 500;
                        // A large receive buffer lets the whole frame reply queue up without
                        // stalling the camera.
                        tcpSocket.ReceiveBufferSize = 6000000;
                        tcpSocket.SendBufferSize = 100000;
                        
                        _seqErrors = 0;
                    }
                    catch (Exception)
                    {
                        success = false;
                        _tcpClient?.Dispose();
                        _tcpClient = null;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Disconnects the communication with the device
        /// </summary>
        public void DisconnectFromDevice()
        {
            lock (_lockObj)
            {
                _tcpClient?.Close();
                _tcpClient?.Dispose();
                _tcpClient = null;
            }
        }

        /// <summary>
        /// Send a command to the device and retrieved the
        /// result.
        /// </summary>
        /// <param name="command">Command as a string. For example "GET"</param>
        /// <param name="response">The result of the command</param>
        /// <returns>True if successful, false otherwise</returns>
        internal bool SendCommand(string command, out string response)
        {
            response = "";

            if (!IsConnected)
            {
                // A missing connection is reported as a lost connection rather than as a command
                // error.
                ConnectionLost?.Invoke(this, new EventArgs());
                return false;
            }

            if (!command.EndsWith("\r"))
            {
                command = command + "\r";
            }

            try
            {
                lock (_lockObj)
                {
                    var stream = _tcpClient.GetStream();
                    stream.ReadTimeout = _cmdTimeout;
                    stream.WriteTimeout = 300;

                    // Clear the buffer
                    var buf = _cmdRxBuffer;
                    // Drains stale bytes so the read below gets this command's reply and not
                    // leftovers from an earlier one.
                    while (stream.DataAvailable == true)
                    {
                        stream.Read(buf, 0, buf.Length);
                    }

                    byte[] commandBytes = Encoding.ASCII.GetBytes(command);

                    // Send the command
                    stream.Write(commandBytes, 0, commandBytes.Length);

                    // Read the response
                    var bytesRead = stream.Read(buf, 0, buf.Length);

                    // No data found, disconnect (flow control)
                    if (bytesRead == 0)
                        return false;


                    // If the data does not end with '\r', '\n' or '\0', return
                    var endChar = buf[bytesRead - 1];
                    if (endChar != '\r' && endChar != '\n' && endChar != '\0')
                        return false;

                    // Parse
                    if (bytesRead > 0)
                    {
                        string reply = Encoding.UTF8.GetString(buf, 0, bytesRead);
                        reply = reply.TrimEnd(new char[] {'\0', '\r'});
                        reply = reply.TrimEnd(',');

                        // Starts with a valid command?
                        var commands = command.Trim().Split(',');
                        var cmd1 = commands[0];

                        // If the resul t starts with the command string
                        // and the next value is "1" (success), then return success
                        if (reply.StartsWith(cmd1))
                        {
                            // Throws if the reply ends straight after cmd1. The catch below then
                            // counts it as a sequential error.
                            if (reply.Substring(cmd1.Length + 1, 1) == "1")
                            {
                                var resultLength = cmd1.Length + 3;
                                if (resultLength < reply.Length)
                                    response = reply.Substring(resultLength);
                                else
                                    response = "";
                                _seqErrors = 0;
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failed replies that do not throw, such as a bad terminator or status, return
                // false without being counted.
                ErrorLogService.Error(GetType(), "Error processing command: " + command, e, "SendCommand");
                if (!IsConnected)
                {
                    ConnectionLost?.Invoke(this, new EventArgs());
                }
                else
                {
                    _seqErrors++;
                    if (_seqErrors > SEQUENTIAL_ERROR_LIMIT)
                        ConnectionLost?.Invoke(this, new EventArgs());
                }
            }
            return false;
        }

        /// <summary>
        /// Read a single frame from the camera.
        /// </summary>
        /// <param name="imageData">8-bit imaging data</param>
        /// <param name="mellorText">Mellor text data to update</param>
        /// <returns>True if successful, false otherwise</returns>
        public bool ReadFrame(Span<byte> imageData, ref MellorText mellorText, out float rxWaitTime)
        {
            rxWaitTime = 0;
            try
            {
                if (!IsConnected)
                {
                    ConnectionLost?.Invoke(this, new EventArgs());
                    return false;
                }

                // Data space
                Span<byte> buffer = (Span<byte>) _bandRxBuffer;

                // The header size of the line
                const int headerLength = 32;

                // Bytes received in each line
                int dataLength = 0;

                // Total number of bands in the Image
                int totalBands = 0;
                int line = 0;

                // Image buffer offset
                var imageBufferOffset = 0;

                // Mellor text buffer offset
                var mellorTextBufferOffset = 0;
                lock (_lockObj)
                {
                    // Set the TCP/IP socket properties
                    var stream = _tcpClient.GetStream();
                    stream.ReadTimeout = 500;
                    stream.WriteTimeout = 200;

                    // Clear the buffer
                    while (stream.DataAvailable == true)
                    {
                        // Drains stale bytes so the header read lines up with the reply to this
                        // request.
                        stream.Read(_bandRxBuffer, 0, 1500);
                    }

                    // Start a timer to measure number of ticks to read:
                    // this is a measure of the camera buffering - high/low speed and perhaps
                    // decimation.
                    var sw = Stopwatch.StartNew();
                    
                    // Send the command
                    stream.Write(_frameCommandBytes, 0, _frameCommandBytes.Length);

                    // Read the response
                    int bytes = 0;
                    while (bytes < headerLength)
                    {
                        // A Read that returns 0 means the stream closed, so the frame is abandoned.
                        int headerRead = stream.Read(_bandRxBuffer, bytes, headerLength - bytes);
                        bytes = bytes + headerRead;
                        if (headerRead == 0)
                            return false;

                        // Byte 4 holds the status character, for example "GDI,0" means the command
                        // failed, so the reading stops early. This is checked on every pass, so it
                        // also catches a header that arrives in pieces.
                        if (_bandRxBuffer[4] == '0')
                            return false;
                    }
                    
                    sw.Stop();
                    // Converts ticks to milliseconds. For example, 30,000 ticks at a frequency of
                    // 10,000,000 gives 3.0 ms.
                    rxWaitTime = (1000f * sw.ElapsedTicks) / Stopwatch.Frequency;
                    
                    // Parse response
                    var values = Encoding.UTF8.GetString(_bandRxBuffer, 0, headerLength).Split(',');
                    // The header must have exactly 7 fields with status "1". Field 2 is the
                    // per-band length, field 4 the band count and field 5 the first band's image
                    // length.
                    if (values.Length != 7 || values[1] != "1" || !int.TryParse(values[2], out dataLength) ||
                        !int.TryParse(values[4], out totalBands) || !int.TryParse(values[5], out line))
                        return false;

                    // Now read the rest of the data...
                    // Each image line has Mellor Text appended to it, read this...
                    if (line < 0 || line > imageData.Length || line > _bandRxBuffer.Length - MELLORTEXT_BYTECOUNT ||
                        dataLength < 0 || dataLength > _bandRxBuffer.Length || totalBands < 0)
                        return false;

                    var toRead = line + MELLORTEXT_BYTECOUNT;


                    bytes = 0;
                    while (bytes < toRead)
                    {
                        int bandRead = stream.Read(_bandRxBuffer, bytes, toRead - bytes);
                        bytes = bytes + bandRead;
                        if (bandRead == 0)
                            return false;
                    }

                    var imageBuffer = imageData.Slice(imageBufferOffset);

                    // Copy image data in first image
                    buffer.Slice(0, line).CopyTo(imageBuffer);

                    // Copy Mellor Text for first band
                    Buffer.BlockCopy(_bandRxBuffer, line, _mellorTextBands, mellorTextBufferOffset,
                        MELLORTEXT_BYTECOUNT);
                    imageBufferOffset += line;
                    mellorTextBufferOffset += MELLORTEXT_BYTECOUNT;

                    // Read the rest of the lines in the image
                    for (int i = 1; i < totalBands; i++)
                    {
                        int count = 0, emptyReads = 0;
                        while (count < dataLength)
                        {
                            // Every zero-byte read counts toward emptyReads, so a band that stops
                            // partway through also ends. A stall without bytes ends through the
                            // 500 ms read timeout.
                            int lineRead = stream.Read(_bandRxBuffer, count, dataLength - count);
                            count = count + lineRead;
                            if (lineRead == 0) // No data ready
                            {
                                emptyReads++;
                                if (emptyReads > 50)
                                    return false;
                                Thread.Sleep(1);
                            }
                        }

                        // Calculate the actual data length
                        var width = (count - MELLORTEXT_BYTECOUNT - headerLength);

                        // We must also remove on line 'height'; we're removing it here as
                        // it makes the indexing easier. In the case of '3xr' this can write
                        // 1 more byte than necessary. But as we write the image at the end
                        // of the array, it doesn't really matter.
                        if (i == (totalBands - 1))
                            width = imageData.Length - imageBufferOffset;

                        if (width < 0 || width > _bandRxBuffer.Length - headerLength ||
                            width > imageData.Length - imageBufferOffset)
                            return false;

                        // Makes sure the status bytes that follow the image part also fit inside
                        // the receive buffer before they are copied.
                        if (i < MELLORTEXT_BANDCOUNT && width + headerLength > _bandRxBuffer.Length - MELLORTEXT_BYTECOUNT)
                            return false;

                        // Copy image data in first image
                        imageBuffer = imageData.Slice(imageBufferOffset);
                        buffer.Slice(headerLength, width).CopyTo(imageBuffer);

                        // Copy Mellor Text, up to MELLORTEXT_BANDS
                        if (i < MELLORTEXT_BANDCOUNT)
                        {
                            Buffer.BlockCopy(_bandRxBuffer, (width + headerLength), _mellorTextBands, mellorTextBufferOffset,
                                MELLORTEXT_BYTECOUNT);
                        }

                        imageBufferOffset += width;
                        mellorTextBufferOffset += MELLORTEXT_BYTECOUNT;
                    }

                    // Wakes any thread waiting on this lock, which can only happen if another
                    // thread is already inside Monitor.Wait on _lockObj.
                    Monitor.PulseAll(_lockObj);
                }

                // Copy the temperature bands into the Mellor Text buffer
                Buffer.BlockCopy(_mellorTextBands, 0, _mellorTextBytes, 0, _mellorTextBytes.Length);

                // Retrieve Mellor Text from the frame
                SetMellorText(ref mellorText, ref _mellorTextBytes);
                
                _seqErrors = 0;
                return true;
            }
            catch (Exception)
            {
                ErrorLogService.Warn(GetType(), "Error retreiving image frame", "ReadFrame");
                if (!IsConnected)
                {
                    ConnectionLost?.Invoke(this, new EventArgs());
                    return false;
                }
                else
                {
                    // Non-socket failures are counted. On the fourth and fifth failures in a row a
                    // VER command is sent to probe the link. On the sixth, ConnectionLost is
                    // raised.
                    _seqErrors++;
                    if (_seqErrors > SEQUENTIAL_ERROR_LIMIT)
                        ConnectionLost?.Invoke(this, new EventArgs());
                    else if (_seqErrors >= (SEQUENTIAL_ERROR_LIMIT-1))
                        SendCommand("VER", out _);
                }
            }
            return false;
        }

        /// <summary>
        /// Check the status of connection
        /// </summary>
        private bool IsConnected => _tcpClient != null && _tcpClient.Client != null && _tcpClient.Client.Connected;

        /// <summary>
        /// Parse Mellor Text bytes into formatted values
        /// </summary>
        /// <param name="mellorText">Formatted Mellor Text object</param>
        /// <param name="mellorTextBytes">Mellor Text data bytes</param>
        private void SetMellorText(ref MellorText mellorText, ref byte[] mellorTextBytes)
        {
            // The camera temperature - different reference for MIRC
            if (mellorText.CameraType == Cameras.MIRPlus ||
                mellorText.CameraType == Cameras.MIRPlusBroadband ||
                mellorText.CameraType == Cameras.MWIRSFPA)
            {
                // The MIR family stores the camera temperature as a binary Int32 at byte 2127,
                // instead of the text field in band 10 that other models use.
                Int32 data = BitConverter.ToInt32(mellorTextBytes, 2127);
                mellorText.CameraTemperature = (data) / 1000.0;
            }
            else
            {
                if (Double.TryParse(Encoding.UTF8.GetString(mellorTextBytes,
                    10 * MELLORTEXT_BYTECOUNT + MELLORTEXT_VALUEOFFSET,
                    MELLORTEXT_VALUECOUNT),
                    NumberStyles.Any, CultureInfo.InvariantCulture, out Double camTemp))
                {
                    mellorText.CameraTemperature = camTemp;
                }
            }

            // Camera frame rate
            if (Int32.TryParse(Encoding.UTF8.GetString(mellorTextBytes,
                24 * MELLORTEXT_BYTECOUNT + MELLORTEXT_VALUEOFFSET, MELLORTEXT_VALUECOUNT),
                out Int32 perSecond))
            {
                // The field holds a value in milliseconds per frame, so 40 gives 25 frames per
                // second. A value of 0 gives infinity, not an exception.
                mellorText.FrameRate = 1000.0 / perSecond;
            }

            // Camera focus
            if (Int32.TryParse(Encoding.UTF8.GetString(mellorTextBytes,
                25 * MELLORTEXT_BYTECOUNT + MELLORTEXT_VALUEOFFSET, MELLORTEXT_VALUECOUNT),
                out Int32 focusPosition))
            {
                mellorText.FocusPosition = focusPosition;
            }

            // Thermocouple temperature
            if (Double.TryParse(Encoding.UTF8.GetString(mellorTextBytes,
                26 * MELLORTEXT_BYTECOUNT + MELLORTEXT_VALUEOFFSET,
                MELLORTEXT_VALUECOUNT),
                NumberStyles.Any, CultureInfo.InvariantCulture, out Double thermocoupleTemperature))
            {
                mellorText.ThermocoupleTemperature = thermocoupleTemperature;
            }

            // Thermocouple status
            if (Enum.TryParse(Encoding.UTF8.GetString(mellorTextBytes,
                27 * MELLORTEXT_BYTECOUNT + MELLORTEXT_VALUEOFFSET,
                MELLORTEXT_VALUECOUNT), out ThermocoupleStatus tsEnum))
            {
                mellorText.ThermocoupleStatus = tsEnum;
            }

            // Set a longer receive timeout for FTIE cameras
            if (mellorText.CameraType == Cameras.FTIE)
                _cmdTimeout = 3000;
           
            // Detector temperature
            if (mellorText.CameraType == Cameras.MIRPlus ||
                mellorText.CameraType == Cameras.MIRPlusBroadband ||
                mellorText.CameraType == Cameras.LWIR ||
                mellorText.CameraType == Cameras.MWIRSFPA)
            {
                // LWIR and the MIR family use a short 400 ms command timeout. Each frame sets it
                // again.
                _cmdTimeout = 400;
                // Band 51 holds the detector temperature and band 52 the set point, both in
                // thousandths.
                Int32 data = BitConverter.ToInt32(mellorTextBytes, 51 * MELLORTEXT_BYTECOUNT + MELLORTEXT_VALUEOFFSET);
                mellorText.DetectorTemperature = (data) / 1000.0;

                // Detector set point
                data = BitConverter.ToInt32(mellorTextBytes, 52 * MELLORTEXT_BYTECOUNT + MELLORTEXT_VALUEOFFSET);
                mellorText.DetectorSetPoint = (data) / 1000.0;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Take an array of strings and convert them to a command
        /// string to pass to the camera
        /// </summary>
        /// <param name="commands">Array of command strings</param>
        /// <returns>Properly formatted command string</returns>
        public static string BuildCommand(params string[] commands) => string.Join(",", commands);

        #endregion
    }
}
