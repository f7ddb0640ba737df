using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DalneTec.Devices.Api.Level1
{
    /// <summary>
    /// This class plays the roll of scanner and Fireboard - It talk to the device over TCP channel and write and read strings and bytes to and from the device. For the software it represent the device.
    /// </summary>
    public class TCPManager
    {
        private TcpClient _TCPClient = null;
        private Socket _socket = null;
        private NetworkStream _stream = null;

        public NetworkStream Stream
        {
            get
            {
                return _stream;
            }
        }

        /// <summary>
        /// Create a TcpClient object that represent the connection to the device with network address and TCP port
        /// </summary>
        /// <param name="deviceEndPoint">data structure of IP address and port</param>
        /// <returns></returns>
        public bool ConnectToDevice(IPEndPoint deviceEndPoint)
        {
            // Returns true only when the connection completes within the two-second wait; a null
            // endpoint leaves the previous connection fields untouched and returns false.
            bool result = false;

            if (deviceEndPoint != null)
            {
                _TCPClient = new TcpClient();

                IAsyncResult ar = _TCPClient.BeginConnect(deviceEndPoint.Address, deviceEndPoint.Port, null, null);
                System.Threading.WaitHandle wh = ar.AsyncWaitHandle;
                try
                {
                    // A timed wait on the async handle bounds the connect at two seconds, since a
                    // plain Connect could block for the system default timeout.
                    if (!wh.WaitOne(TimeSpan.FromSeconds(2), false))
                    {
                        // Closing the client ends the pending connect, so the early return leaves
                        // no half-open socket, though the old stream and socket fields are kept.
                        _TCPClient.Close();
                        return false;
                    }
                    // EndConnect rethrows any connect failure, so an exception here skips the
                    // stream setup below and propagates to the caller.
                    _TCPClient.EndConnect(ar);
                    result = true;
                }
                finally
                {
                    wh.Close();
                }

                // Reached only after a successful EndConnect, because every other path has already
                // returned or thrown.
                _stream = _TCPClient.GetStream();
                _socket = _TCPClient.Client;
                // Receive waits up to 2000 ms for a reply while sends give up after 200 ms; a
                // timeout throws a SocketException from Receive or an IOException from the stream.
                _socket.ReceiveTimeout = 2000;
                _socket.SendTimeout = 200;
                // The large receive buffer lets the device push bulk data without the sender
                // stalling while the caller is slow to read.
                _socket.ReceiveBufferSize = 6000000;
                _socket.SendBufferSize = 100000;

                _stream.ReadTimeout = 2000;
                _stream.WriteTimeout = 200;
            }

            return result;
        }

        /// <summary>
        /// Closing of the TCP connection
        /// </summary>
        public void DisconnectFromDevice()
        {
            // Each field is checked for null, so calling this twice or before any connect does
            // nothing.
            if (_socket != null)
            {
                try
                {
                    _socket.Disconnect(false);
                }
                catch (Exception) { }
                _socket = null;
            }

            if (_stream != null)
            {
                _stream.Close();
                _stream = null;
            }

            if (_TCPClient != null)
            {
                _TCPClient.Close();
                _TCPClient = null;
            }
        }

        /// <summary>
        /// write out string and get back string
        /// </summary>
        /// <param name="commandString">String to device</param>
        /// <param name="responseString">String from device</param>
        public void StringToDevice(string commandString, out string responseString)
        {
            // Stays empty when there is no socket or the device closes the connection before
            // sending anything.
            responseString = string.Empty;

            if (_socket != null)
            {
                int length = 0;
                byte[] responseBuff = new byte[100];

                // Stale bytes left from an earlier exchange are drained and discarded so they are
                // not read as the reply to this command.
                while (_socket.Available > 0)
                {
                    _socket.Receive(responseBuff, 0, 100, 0);
                }

                // Commands are encoded as ASCII, so any non-ASCII character is sent as '?'.
                byte[] commandBuff = ASCIIEncoding.ASCII.GetBytes(commandString);
                _socket.Send(commandBuff, 0, commandBuff.Length, 0);

                byte lastByteRead;
                do
                {
                    // Reads append to the buffer until the last byte received is CR, LF or NUL; a
                    // full 100-byte buffer with no terminator makes the next Receive ask for zero
                    // bytes.
                    int received = _socket.Receive(responseBuff, length, responseBuff.Length - length, SocketFlags.None);
                    // Zero bytes means the peer closed the connection, so whatever has arrived so
                    // far is returned.
                    if (0 == received)
                    {
                        break;
                    }
                    length += received;

                    lastByteRead = responseBuff[length - 1];
                }
                while (lastByteRead != '\r' && lastByteRead != '\n' && lastByteRead != '\0');

                if (length > 0)
                {
                    // The reply is decoded as UTF-8 even though the command was sent as ASCII.
                    responseString = UTF8Encoding.UTF8.GetString(responseBuff, 0, length);
                }
            }
        }

        /// <summary>
        /// write out string and get back array of strings
        /// </summary>
        /// <param name="commandString">String to device</param>
        /// <param name="responseStringArray">String array from device</param>
        public void StringToDevice(string commandString, out string[] responseStringArray)
        {
            // Left null when the reply is empty; callers must check before indexing.
            responseStringArray = null;

            string responseString = null;
            StringToDevice(commandString, out responseString);

            if (!string.IsNullOrEmpty(responseString))
            {
                // Only trailing NUL and CR are removed, so a reply ending in LF keeps it on the
                // last field, e.g. "12,34\r" gives {"12","34"}.
                responseString = responseString.TrimEnd('\0' , '\r');
                responseStringArray = responseString.Split(',');
            }
        }
    }
}
