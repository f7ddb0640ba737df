/*
 * Runs a Modbus TCP server on port 502 over its own copy of a register table. The constructor
 * copies the table and arms a one-shot timer that calls Initialise, which starts a long-running
 * accept loop in WaitForConnection. Each accepted client gets its own ProcessConnection task,
 * which reads MBAP-framed requests, dispatches them to the read or write handlers and writes back
 * the response. One CancellationTokenSource ties these together: ShutDown or Dispose cancels it,
 * the loops exit, and OnStopped stops the listener and returns State to Idle. State, IsConnected
 * and the register table are touched both from these background threads and from the public
 * methods.
 */
using DalneTec.Modbus;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace DalneTec.Modbus
{
	public class ModbusServer : IModbusSynchronisation, IDisposable
	{
		private const int ModbusTcpPort = 502;

		// Modbus TCP requires a 7 byteheader before processing request pdu
		private const int MbapHeaderSize = 7;

		/// <summary>
		/// Modbus exception codes: 1 answers any function code this server does not dispatch, and 2
		/// answers a write to an address missing from the table.
		/// </summary>
		private const byte IllegalFunction = 1;
		private const byte IllegalDataAddress = 2;

        /// <summary>
        /// Listens on every local interface.
        /// </summary>
        private readonly IPEndPoint _endPoint = new IPEndPoint(IPAddress.Any, ModbusTcpPort);

        private Timer _initialisationTimer;
        private TcpListener _listener;
        private bool _alreadyDisposed;
		private CancellationTokenSource _tokenSource;
		/// <summary>
		/// Keyed by register address and filled with copies made in the constructor, so client
		/// writes never touch the caller's entries.
		/// </summary>
		private readonly Dictionary<ushort, RegisterEntry> _registerTable;
        private bool _isConnected;
        private Operation _operation;

        public event EventHandler<RegisterTableUpdateEventArgs> RegisterTableUpdate;

		public ModbusServer(Dictionary<ushort, RegisterEntry> registerTable)
		{
			if (registerTable != null)
			{
				_registerTable = new Dictionary<ushort, RegisterEntry>(registerTable.Count);

				// Keys come from each entry's Register rather than the source key, and names are
				// not carried over; a duplicate Register makes Add throw.
				foreach (var r in registerTable.Values)
				{
					var register = new RegisterEntry(r.Register, r.Value);
					_registerTable.Add(register.Register, register);
				}
			}

			State = ServerState.Starting;
            _isConnected = false;
            _tokenSource = new CancellationTokenSource();

			// Spawn a timer to initialise the listener, this is done so the State stays Starting whilst anything is initialising
			_initialisationTimer = new Timer(Initialise, null, TimeSpan.FromMilliseconds(200), TimeSpan.Zero);
		}

		public ModbusType ModbusType => ModbusType.Server;

		public ServerState State { get; private set; }

		public Dictionary<ushort, RegisterEntry> RegisterTable => _registerTable;
        public bool IsConnected => _isConnected;
        public Operation Operation => _operation;

		/// <summary>
		/// Create and Start the WaitForConnection task. Then start the OnStopped continuation
		/// </summary>
		/// <param name="state"></param>
		private void Initialise(object state)
		{
			// The token is taken once here, so the accept loop and every connection task observe
			// the same cancellation.
			var token = _tokenSource.Token;

            // The timer has already fired its single shot; the null left behind is tolerated by
            // Dispose.
            _initialisationTimer.Dispose();
			_initialisationTimer = null;

            // ContinueWith without a condition makes OnStopped run however the accept task ends:
            // returned after cancellation, returned after failing to start the listener, or
            // cancelled before it ran.
            Task.Factory.StartNew((p) => WaitForConnection(token), TaskCreationOptions.LongRunning, token)
				.ContinueWith(OnStopped, TaskContinuationOptions.ExecuteSynchronously);
		}

		/// <summary>
		/// Shuts down the listener but allows the stopped operation to finish first. The State will be set to Stopping.
		/// </summary>
		public void ShutDown()
		{
			// This only signals cancellation; the accept loop sees it within its 10 ms sleep, and
			// OnStopped later sets Idle.
			State = ServerState.Stopping;
            _isConnected = false;
            _tokenSource.Cancel();
		}

		/// <summary>
		/// Blocking method waiting TCP connections
		/// </summary>
		private void WaitForConnection(CancellationToken cancellationToken)
		{
			State = ServerState.WaitingForConnection;
            _isConnected = false;

            try
			{
				_listener = new TcpListener(_endPoint);
				_listener.Start();
			}
			catch (Exception)
			{
				// If the port cannot be bound, the task returns at once and OnStopped then moves
				// State to Idle.
				State = ServerState.Stopping;
                _isConnected = false;
                return;
			}

			while (!cancellationToken.IsCancellationRequested)
			{
				// Pending is polled so the loop keeps checking cancellation, because
				// AcceptTcpClient would block until a client arrived.
				if (!_listener.Pending())
				{
					Thread.Sleep(10);
					continue;
				}

				var client = _listener.AcceptTcpClient();

				State = ServerState.Connected;
                _isConnected = true;

                // The loop goes on accepting while each client is served on its own task, so
                // several clients can be connected at once; they share State and IsConnected, and
                // whichever connection ends resets them to waiting unless shutdown is under way.
                Task.Run(() => ProcessConnection(cancellationToken, client))
					.ContinueWith(t =>
					{
						// After cancellation the state is left to ShutDown and OnStopped.
						if (cancellationToken.IsCancellationRequested) return;
						State = ServerState.WaitingForConnection;
						_isConnected = false;
					});
            }
		}

		/// <summary>
		/// Blocking method that processes Modbus Requests
		/// </summary>
		private void ProcessConnection(CancellationToken cancellationToken, TcpClient client)
		{
			object syncObj = new object();
			NetworkStream stream;
			lock (syncObj)
			{
				stream = client.GetStream();
				stream.ReadTimeout = 10; //So that reads will not wait for all data
			}

			// Holds one frame at a time, the 7-byte MBAP header at offsets 0 to 6 followed by the
			// request PDU, so frames longer than 1024 bytes are refused.
			var globalBuffer = new byte[1024];

			try
			{
				while (client.Connected)
				{
                    try
                    {
                        // A readable socket with zero bytes to peek means the peer closed the
                        // connection; a socket error also ends the session.
                        if (client.Client.Poll(0, SelectMode.SelectRead) && client.Client.Receive(new byte[1], SocketFlags.Peek) == 0)
                        {
                            return; // Client disconnected
                        }
                    }
                    catch
                    {
                        return; // Client disconnected
                    }

                    if (cancellationToken.IsCancellationRequested) 
						return;

					bool stillOnline;
					lock (syncObj)
					{
						stillOnline = stream.DataAvailable;
					}
					if (!stillOnline)
					{
						// Waits up to 100 ms (the argument is in microseconds) for data, then
						// rechecks disconnection and cancellation.
						client.Client.Poll(100000, SelectMode.SelectRead);
						continue;
					}

					int i = 0;
					lock (syncObj)
					{
						// Collects exactly seven header bytes, which may arrive across several
						// reads.
						while (i < MbapHeaderSize)
						{
							if (cancellationToken.IsCancellationRequested) 
								break;

							var read = stream.Read(globalBuffer, i, MbapHeaderSize - i);
							if (read == 0)
								break;
							i += read;
						}
					}

					// A header cut short by cancellation or a zero-byte read goes back to the top
					// of the loop, where the disconnect check decides whether to go on.
					if (i < MbapHeaderSize) continue;
					if (cancellationToken.IsCancellationRequested) 
						return;
					// A nonzero protocol identifier makes FromBuffer throw, which ends this
					// connection's task.
					var header = ModbusTcpHeader.FromBuffer(globalBuffer);

					// The MBAP length counts the unit identifier plus the PDU, and the unit
					// identifier is already among the seven header bytes, so this is the end
					// offset of the whole frame. Example: length 6 gives 6 + 7 - 1 = 12, so bytes
					// 7 to 11 form a 5-byte PDU.
					int requestPduLength = header.Length + MbapHeaderSize - 1;
					if (requestPduLength <= MbapHeaderSize || requestPduLength > globalBuffer.Length)
						return; // Frame length does not fit a request pdu, the stream cannot be resynchronised
					lock (syncObj)
					{
						for (i = MbapHeaderSize; i < requestPduLength; )
						{
							if (cancellationToken.IsCancellationRequested) 
								break;
							var read = stream.Read(globalBuffer, i, requestPduLength - i);
							if (read == 0)
								break;
							i += read;
						}
					}

					if (cancellationToken.IsCancellationRequested) 
						return;
					if (i < requestPduLength)
						return; // Client closed the connection before the full request arrived
					// The PDU is copied out so the shared buffer can take the next frame.
					var requestPdu = new byte[requestPduLength - MbapHeaderSize];
					Array.Copy(globalBuffer, MbapHeaderSize, requestPdu, 0, requestPdu.Length);

					var request = ModbusRequest.FromPdu(requestPdu);

					if (cancellationToken.IsCancellationRequested) 
						return;
					ModbusResponse response = null;

					// A null request from FromPdu is treated like an unsupported function code.
					switch (request?.FunctionCode ?? FunctionCode.Undefined)
					{
						case FunctionCode.ReadHoldingRegisters:
						case FunctionCode.ReadInputRegisters:
							{
								response = ProcessRead(request);
								break;
							}
						case FunctionCode.WriteSingleRegister:
							{
								response = ProcessSingleWrite(request);
								break;
							}
						case FunctionCode.WriteMultipleRegisters:
							{
								response = ProcessMultipleWrite(request);
								break;
							}
					}

					if (cancellationToken.IsCancellationRequested) return;
					// Any case that produced no response, including Undefined and unlisted codes,
					// is answered with an IllegalFunction exception built from the function byte
					// the client sent; requestPdu has at least one byte because the length check
					// required it.
					var responsePdu = response?.ToPdu() ?? ModbusResponse.GetExceptionPdu(requestPdu[0], IllegalFunction);

					var responseBufferSize = MbapHeaderSize + responsePdu.Length;
					var responseBuffer = new byte[responseBufferSize];

					// Reusing the request header echoes its transaction id and unit id; the length
					// is the response PDU plus one for the unit identifier, so a 5-byte PDU gives
					// 6.
					int messageBufferLength = responseBufferSize - MbapHeaderSize + 1;
					header.Length = (ushort)messageBufferLength;
					header.ToBuffer(responseBuffer);

					Array.Copy(responsePdu, 0, responseBuffer, MbapHeaderSize, responsePdu.Length);

					lock (syncObj)
					{
						stream.Write(responseBuffer, 0, responseBuffer.Length);
					}
					if (cancellationToken.IsCancellationRequested) return;
				}
			}
			finally
			{
				lock (syncObj)
				{
					stream?.Dispose();
					stream = null;
				}
			}
		}

		/// <summary>
		/// Processes a ReadHolding/InputRegisters request
		/// </summary>
		private ModbusResponse ProcessRead(ModbusRequest request)
		{
			var data = new short[request.RegisterCount];

			// Addresses absent from the table read as zero instead of producing an exception.
			// Example: start 10 and count 3 fill data[0] to data[2] from registers 10, 11 and 12.
			for (ushort i = request.StartAddress; i < request.StartAddress + request.RegisterCount; i++)
			{
				if (!_registerTable.ContainsKey(i)) // Treat every other address as 0
					data[i - request.StartAddress] = 0;
				else
					data[i - request.StartAddress] = _registerTable[i].Value;
			}

			return new ModbusResponse(request, null, data);
		}

		/// <summary>
		/// Processes a SingleWriteRegister request
		/// </summary>
		private ModbusResponse ProcessSingleWrite(ModbusRequest request)
		{
			// An unknown address is answered with IllegalDataAddress, and the table is left
			// unchanged.
			if (!_registerTable.ContainsKey(request.StartAddress))
				return new ModbusResponse(request, IllegalDataAddress, null);

			_registerTable[request.StartAddress].Value = request.Data[0];
			// Raised on the connection's task thread before the echo response is sent.
			RegisterTableUpdate?.Invoke(this, new RegisterTableUpdateEventArgs(request.StartAddress, 1));

			return new ModbusResponse(request, null, request.Data.ToArray());
		}

		/// <summary>
		/// Processes a WriteMultipleRegisters request
		/// </summary>
		private ModbusResponse ProcessMultipleWrite(ModbusRequest request)
		{
			// Every address is checked before any is written, so a request that touches one
			// unknown register changes nothing.
			for (ushort i = request.StartAddress; i < request.StartAddress + request.RegisterCount; i++)
			{
				if (!_registerTable.ContainsKey(i))
					return new ModbusResponse(request, IllegalDataAddress, null);
			} 

			for (ushort i = request.StartAddress; i < request.StartAddress + request.RegisterCount; i++)
				_registerTable[i].Value = request.Data[i - request.StartAddress];

			// One event covers the whole written range.
			RegisterTableUpdate?.Invoke(this, new RegisterTableUpdateEventArgs(request.StartAddress, request.RegisterCount));

			return new ModbusResponse(request, null, request.Data.ToArray());
		}

		private void OnStopped(Task task)
		{
			// The listener is null if the accept task never got to create it. Connection tasks are
			// not stopped here; they end on their own once they see cancellation.
			_listener?.Stop();
			State = ServerState.Idle;
            _isConnected = false;
		}

		/// <summary>
		/// Write to the server's register table.
		/// </summary>
		public void WriteRegister(ushort register, short value)
		{
			// Local writes to addresses outside the table are ignored, and RegisterTableUpdate is
			// raised only for writes made by clients.
			if (_registerTable.ContainsKey(register))
            {
                _registerTable[register].Value = value;
                // Operation records only the last local access; client requests leave it
                // unchanged.
                _operation = Operation.Write;
            }
            
		}

		/// <summary>
		/// Read from the server's register table.
		/// </summary>
		public bool ReadRegister(ushort register, out short value)
		{
			if (_registerTable.ContainsKey(register))
			{
				value = _registerTable[register].Value;
                _operation = Operation.Read;
				return true;
            }
			
			// An unknown register reports false with value 0.
			value = 0;
			return false;
		}

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            if (_alreadyDisposed) return;
            if (isDisposing)
            {
                // Cancelling lets the accept loop and connection tasks exit; the listener itself
                // is stopped later by OnStopped.
                _initialisationTimer?.Dispose();
                _tokenSource?.Cancel();
                _tokenSource?.Dispose();
            }
            _alreadyDisposed = true;
        }

        private class ModbusTcpHeader
		{
			public ushort TransactId { get; set; }
			public ushort Length { get; set; }
			public byte UID { get; set; }

			/// <summary>
			/// The transaction id is written low byte first, mirroring FromBuffer, so its two bytes
			/// go back in the order they arrived. The protocol id is always written as zero, and
			/// the length is big-endian at offsets 4 and 5.
			/// </summary>
			public void ToBuffer(byte[] buffer)
			{
				buffer[0] = (byte)(TransactId & 0xFF);
				buffer[1] = (byte)(TransactId >> 8);

				buffer[2] = 0;
				buffer[3] = 0;

				buffer[4] = (byte)(Length >> 8);
				buffer[5] = (byte)(Length & 0xFF);

				buffer[6] = UID;
			}

			public static ModbusTcpHeader FromBuffer(byte[] buffer)
			{
				if (buffer.Length < MbapHeaderSize)
					throw new Exception("Buffer too short");
				var transactId = buffer[0] | buffer[1] << 8;
				if (buffer[2] != 0 || buffer[3] != 0)
					throw new Exception("Invalid header protocol identifier");
				// SetBytes takes the low byte first, so buffer[5] is the low byte and buffer[4]
				// the high: bytes 0x00 0x06 give length 6.
				var length = TypeHelper.SetBytes(buffer[5], buffer[4]);
				return new ModbusTcpHeader { TransactId = (ushort)transactId, Length = (ushort)length, UID = buffer[6] };
			}
		}
	}

	public class RegisterEntry
	{
		public RegisterEntry(ushort register, short value = 0, string name = null)
		{
			Name = name;
			Register = register;
			Value = value;
		}

		public string Name { get; set; }
		public ushort Register { get; }
		public short Value { get; set; }

		/// <summary>
		/// Register 40 with value 7 prints "40: 7", or "Name (40): 7" when a name is set.
		/// </summary>
		public override string ToString()
		{
			if (string.IsNullOrEmpty(Name))
				return $"{Register}: {Value}";
			return $"{Name} ({Register}): {Value}";
		}
	}

	public class RegisterTableUpdateEventArgs : EventArgs 
	{
		public RegisterTableUpdateEventArgs(int startRegister, int registerCount)
		{
			StartRegister = startRegister;
			RegisterCount = registerCount;
		}

		public int StartRegister { get; }
		public int RegisterCount { get; }

		/// <summary>
		/// Renders the inclusive range: start 10 and count 3 give "10 - 12".
		/// </summary>
		public override string ToString()
		{
			return $"{StartRegister} - {StartRegister + RegisterCount-1}";
		}
	}
}
