using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DalneTec.Modbus
{
	internal class TcpClientConnection : IDisposable
	{
		private const byte ExceptionFunctionOffset = 0x80;
		private const byte DeviceFailureCode = 4;
		private const byte AcknowledgeCode = 5;

		private TcpClient _client;
		private NetworkStream _stream;
		private volatile bool _inProgress;

		private Timer _timeoutTimer;
		private bool _alreadyDisposed;

		private ushort _transactionId;

		// TCP specific
		private uint _asynchronousTimeout = 1000;
		private readonly byte[] _readBuffer = new byte[1024];
		private readonly byte[] _writeBuffer = new byte[1024];

		private readonly int _mbapHeaderSize = 7;

		private readonly object _syncObj = new object();

		internal TcpClientConnection(IPAddress address, int port)
		{
			Address = address;
			Port = port;
        }

		internal event EventHandler<DeviceEventArgs> DeviceEvent;

		internal IPAddress Address { get; }
		internal int Port { get; }

		// Properties
		internal bool IsConnected => _client?.Client != null && _client.Connected;

		internal uint AsynchronousTimeout
		{
			get => _asynchronousTimeout;
			set
			{
				_asynchronousTimeout = value;
				if (_client != null)
				{
					_client.SendTimeout = (int)_asynchronousTimeout;
					_client.ReceiveTimeout = (int)_asynchronousTimeout;
				}
			}
		}

		internal bool InProgress => _inProgress;

		internal bool Connect(int timeout = 1500)
		{
			if (_client != null)
				Disconnect();

			lock (_syncObj)
			{
				_client = new TcpClient {NoDelay = true, SendBufferSize = 1024, ReceiveBufferSize = 1024, SendTimeout = (int)_asynchronousTimeout, ReceiveTimeout = (int)_asynchronousTimeout};
				try
				{
                    _client.ConnectAsync(Address, Port).Wait(timeout);
					if(!_client.Connected) throw new TimeoutException("Connect Timeout");
					_stream = _client.GetStream();
                }
                catch
				{
					_stream?.Close();
					_client?.Close();
					return false;
				}
				return true;
			}
		}

		internal bool BeginConnect()
		{
			lock (_syncObj)
			{
				_client = new TcpClient { NoDelay = true, SendBufferSize = 1024, ReceiveBufferSize = 1024, SendTimeout = (int)_asynchronousTimeout, ReceiveTimeout = (int)_asynchronousTimeout };
				_inProgress = true;
				try
				{
					var result = _client.BeginConnect(Address, Port, ConnectionCallback, null);

					_timeoutTimer = new Timer(OnConnectionTimer, result, (long)_asynchronousTimeout, -1L);
					if (result.IsCompleted)
						_timeoutTimer.Dispose();
				}
				catch
				{
					_inProgress = false;
					return false;
				}

				return true;
			}
		}

		internal void ConnectionCallback(IAsyncResult ar)
		{
			try
			{
				_timeoutTimer?.Dispose();
				_client.EndConnect(ar);
				_stream = _client.GetStream();
                _inProgress = false;
                DeviceEvent?.Invoke(this, new DeviceEventArgs(StatusCode.Success, Operation.Connect, 0, 0, null, null));
            }
			catch
			{
				if (_client != null)
				{
					_client.Close();
					_client = null;
				}

				if (_inProgress)
				{
                    _inProgress = false;
                    DeviceEvent?.Invoke(this, new DeviceEventArgs(StatusCode.OperationFailed, Operation.Connect, 0, 0, null, null));
				}
			}
		}

		private void OnConnectionTimer(object state)
		{
			_timeoutTimer.Dispose();
			if (!(state is IAsyncResult))
				return;

			try
			{
				if (_client != null)
				{
					_client.Close();
					_client = null;
				}
			}
			catch
			{
			}
			finally
			{
				_inProgress = false;
				DeviceEvent?.Invoke(this, new DeviceEventArgs(StatusCode.Timeout, Operation.Connect, 0, 0, null, null));
			}
		}

		internal bool Disconnect()
		{
			//Disconnect is called in other TCP processes
			lock (_syncObj)
			{
				_stream?.Close();
				_client?.Close();
				_stream = null;
				_client = null;
			}

			return true;
		}

		/// <summary>
		/// Blocks the thread until a complete response is parsed or errored
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		internal ModbusResponse ProcessRequest(ModbusRequest request)
		{
			lock (_syncObj)
			{
				//Try up to six times to get a response, waiting half a second between tries
				for (int attempt = 0; attempt <= 5; attempt++)
				{
					try
					{
						// Drop any late reply to an earlier attempt or request, then send the request
						int writeBufferSize = SetupWriteBuffer(request);
						while (_stream.DataAvailable)
							_stream.Read(_readBuffer, 0, _readBuffer.Length);
						_stream.Write(_writeBuffer, 0, writeBufferSize); //All of buffer sent at once

						// Prepare readbuffer
						int bytesReadSoFar = 0;
						int bytesToRead = _mbapHeaderSize;
						Stopwatch sw = new Stopwatch();
						sw.Start();
						while (bytesReadSoFar < bytesToRead) //get the modbus header
						{
							if (_stream.DataAvailable)
							{
								int thisBytesRead = _stream.Read(_readBuffer, bytesReadSoFar, bytesToRead - bytesReadSoFar); //might only be four bytes or so
								bytesReadSoFar += thisBytesRead;
								if (bytesReadSoFar != _mbapHeaderSize)
									continue;
								bytesToRead = TypeHelper.SetBytes(_readBuffer[5], _readBuffer[4]) + _mbapHeaderSize - 1; // get the number of bytes to read for this request
								if (bytesToRead <= _readBuffer.Length)
									continue;
								return new ModbusResponse(request, new[] { (byte)(ExceptionFunctionOffset + (byte)request.FunctionCode), DeviceFailureCode });
							}
							Thread.Sleep(1);
							if (sw.ElapsedMilliseconds > 600L)
								throw new TimeoutException();
						}

						// Wait a few ms to make sure no trailing bytes are awaiting read
						sw.Restart();
						while (sw.ElapsedMilliseconds < 3) Thread.Sleep(1);
						while (_stream.DataAvailable)
						{
							var buffer = new byte[100];
							_stream.Read(buffer, 0, buffer.Length);
						}

						if (bytesReadSoFar <= _mbapHeaderSize)
							return new ModbusResponse(request, new[] { (byte)(ExceptionFunctionOffset + (byte)request.FunctionCode), DeviceFailureCode });

						//check received tranact id 
						if (_writeBuffer[0] != _readBuffer[0] || _writeBuffer[1] != _readBuffer[1])
							return new ModbusResponse(request, new[] { (byte)(ExceptionFunctionOffset + (byte)request.FunctionCode), DeviceFailureCode });

						var responsePdu = new byte[bytesReadSoFar - _mbapHeaderSize];
						Array.Copy(_readBuffer, _mbapHeaderSize, responsePdu, 0, responsePdu.Length);

						return new ModbusResponse(request, responsePdu);
					}
					catch
					{
						if (attempt > 4)
						{
							Disconnect();
							break;
						}
						Thread.Sleep(500);
					}
				}// for attempt
				 //failed to get response in six attempts
				return new ModbusResponse(request, new[] { (byte)(ExceptionFunctionOffset + (byte)request.FunctionCode), AcknowledgeCode });
			}// lock
		}

		// Async
		/// <summary>
		/// Non blocking method to setup a Begin Asynchronous method. The callback will set up a new callback for the response received.
		/// </summary>
		/// <param name="request">The modbus pdu to transact</param>
		/// <returns></returns>
		internal DeviceEventArgs BeginProcessRequest(ModbusRequest request)
		{
			int writeBufferSize = SetupWriteBuffer(request);

			
			_inProgress = true;

			try
			{
				_stream.BeginWrite(_writeBuffer, 0, writeBufferSize, SentRequestCallback, request);
			}
			catch
			{
				_inProgress = false;
				return new DeviceEventArgs(StatusCode.OperationFailed, request.FunctionCode, request.StartAddress, request.RegisterCount);
			}

			return new DeviceEventArgs(StatusCode.Success, request.FunctionCode, request.StartAddress, request.RegisterCount);
		}

		/// <summary>
		/// Fills the _writeBuffer member and returns the write buffer size
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		private int SetupWriteBuffer(ModbusRequest request)
		{
			byte[] bytes = BitConverter.GetBytes(_transactionId++);
			_writeBuffer[0] = bytes[1];
			_writeBuffer[1] = bytes[0];
			bytes = BitConverter.GetBytes((ushort)request.RequestSize + 1);
			_writeBuffer[4] = bytes[1];
			_writeBuffer[5] = bytes[0];

			Array.Copy(request.ToPdu(), 0, _writeBuffer, _mbapHeaderSize, request.RequestSize);
			return _mbapHeaderSize + request.RequestSize;
		}

		/// <summary>
		/// Setup an asynchronous read for the expected response length
		/// </summary>
		/// <param name="ar"></param>
		internal void SentRequestCallback(IAsyncResult ar)
		{
			try
			{
				_stream.EndWrite(ar);
				if (ar.AsyncState is ModbusRequest request)
				{
					int responseLength = _mbapHeaderSize + request.ResponseSize;

					_stream.BeginRead(_readBuffer, 0, responseLength, ReceivedResponseCallback, request);
				}
			}
			catch
			{
				_inProgress = false;
				if (ar.AsyncState is ModbusRequest request)
				{
					DeviceEvent?.Invoke(this, new DeviceEventArgs(StatusCode.OperationFailed, request.FunctionCode, request.StartAddress, request.RegisterCount));
				}
			}
		}

		/// <summary>
		/// Process the received pdu and raise the finished event from the client.
		/// </summary>
		/// <param name="ar"></param>
		internal void ReceivedResponseCallback(IAsyncResult ar)
		{
			try
			{
				int bytesRead = _stream.EndRead(ar);
				if (ar.AsyncState is ModbusRequest request)
				{
					// The reply may come in several segments, and an exception reply is shorter than the one asked for:
					// the header is read whole, then the rest of the length it gives.
					if (bytesRead < _mbapHeaderSize)
					{
						_stream.ReadExactly(_readBuffer, bytesRead, _mbapHeaderSize - bytesRead);
						bytesRead = _mbapHeaderSize;
					}
					byte[] pdu = new byte[TypeHelper.SetBytes(_readBuffer[5], _readBuffer[4]) - 1];
					if (bytesRead < _mbapHeaderSize + pdu.Length)
						_stream.ReadExactly(_readBuffer, bytesRead, _mbapHeaderSize + pdu.Length - bytesRead);
					Array.Copy(_readBuffer, _mbapHeaderSize, pdu, 0, pdu.Length);
					var response = new ModbusResponse(request, pdu);

					_inProgress = false;
					if (DeviceEvent != null)
					{
						if (response.IsError)
						{
							DeviceEvent(this, new DeviceEventArgs(response.ExceptionCode, request.IsRead ? Operation.Read : Operation.Write, request.StartAddress, request.RegisterCount, true));
						}
						else if (response.HasData)
						{
							DeviceEvent(this, new DeviceEventArgs(StatusCode.Success, request.FunctionCode, request.StartAddress, request.RegisterCount, true, response.Data.ToArray()));
						}
						else
						{
							DeviceEvent(this,new DeviceEventArgs(StatusCode.Success, request.FunctionCode, request.StartAddress, request.RegisterCount));
						}
					}
				}
			}
			catch
			{
				_inProgress = false;
				if (ar.AsyncState is ModbusRequest request)
				{
					DeviceEvent?.Invoke(this, new DeviceEventArgs(StatusCode.OperationFailed, request.FunctionCode, request.StartAddress, request.RegisterCount));
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool isDisposing)
		{
			if (_alreadyDisposed) return;
			if (isDisposing)
			{
				_stream?.Close();
				_client?.Close();
			}
			_alreadyDisposed = true;
		}
	}
}
