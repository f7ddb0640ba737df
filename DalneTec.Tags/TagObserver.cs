/*
 * A client for a tag server over a WCF duplex net.tcp channel on port 9876. Initialize creates the
 * channel and authenticates. The key it gets back is then sent as a message header on every
 * request, and a timer pings the server every minute. Tag reads, writes and registrations are
 * request-reply calls. Value changes for registered tags arrive through TagObserverServiceCallback
 * and are passed to the single handler given to SubscribeForDataChanged. Initialize must come
 * first and Uninitialize last; the handler must be set before any registered tag changes.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using DalneTec.DALTATO.Common;
using DalneTec.Common;
using System.Timers;

namespace DalneTec.Tags
{
    public class TagObserver
    {
        #region Private Variables

        //change to relevant IP address.
        private string _uri = "net.tcp://localhost:9876";
        /// <summary>
        /// Sent to Authenticate when the channel is created.
        /// </summary>
        private string _clientName = string.Empty;
        private DuplexChannelFactory<ITagServer> _tcpFactory = null;
        private ITagServer _tagServerProxy = null;
        /// <summary>
        /// Returned by Authenticate and attached as a header to each request, so the server can
        /// identify this client.
        /// </summary>
        private Guid _authenticationKey;
        /// <summary>
        /// The only receiver of pushed tag changes; OnTagDataChanged calls it without a null check.
        /// </summary>
        private ObservedTagDataChangedDelegate _userInterfaceDataChangedHandler;
        private Timer _channelKeepAliveTimer;

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize the Tag Observer
        /// </summary>
        /// <param name="clientName">Your client name (any unique name)</param>
        /// <param name="ipAddress">Ip address of Device interface service</param>
        /// <returns>Return true if Tag Observer is initialized successfully</returns>
        public bool Initialize(string clientName, string ipAddress)
        {
            // Returns false without changing any state when either argument is null or empty.
            bool initialized = false;

            if (!string.IsNullOrEmpty(clientName) && !string.IsNullOrEmpty(ipAddress))
            {
                _clientName = clientName;

                // The given address becomes the host part of the URI. CreateChannel then appends
                // "/TCPDataSend" to form the endpoint.
                _uri = "net.tcp://" + ipAddress + ":9876";

                initialized = CreateChannel();
            }
            return initialized;
        }

        /// <summary>
        /// Read all the tags on the server
        /// </summary>
        /// <returns>Returns Serialized string of TagDevice</returns>
        public string GetAllTags()
        {
            string allTags = string.Empty;

            // The header is added inside an OperationContextScope so that it goes out with the
            // next call on this proxy from this thread. The cast is needed because the scope takes
            // an IContextChannel.
            using (new OperationContextScope((IContextChannel)_tagServerProxy))
            {
                MessageHeader header = MessageHeader.CreateHeader( "Service-Bound-RequestReplyHeader", 
                                                                   "http://www.tagserver.example", 
                                                                   _authenticationKey );
                OperationContext.Current.OutgoingMessageHeaders.Add(header);

                // A Faulted or Closed factory returns an empty string without calling the server.
                // This method catches nothing, so call failures reach the caller.
                if (_tcpFactory.State != CommunicationState.Faulted && _tcpFactory.State != CommunicationState.Closed)
                {
                    allTags = _tagServerProxy.GetAllTags();
                }

            }
            return allTags;
        }

        /// <summary>
        /// Gets the list of clients
        /// </summary>
        /// <returns>List of clients(string) connected to the server</returns>
        public Dictionary<string,string> GetClientsList()
        {
            Dictionary<string,string> clients = null;

            // Returns null when there is no proxy. Unlike the other calls it does not check the
            // factory state, and exceptions are not caught.
            if (_tagServerProxy != null)
            {
                using (new OperationContextScope((IContextChannel)_tagServerProxy))
                {
                    MessageHeader header = MessageHeader.CreateHeader( "Service-Bound-RequestReplyHeader", 
                                                                       "http://www.tagserver.example", 
                                                                       _authenticationKey );
                    OperationContext.Current.OutgoingMessageHeaders.Add(header);

                    clients = _tagServerProxy.GetClientsList();
                }
            }
            return clients;
        }

        /// <summary>
        /// Notifies the Tag monitor server that the client would no longer communicate.
        /// </summary>
        public void Uninitialize()
        {
            try
            {
                // The keep-alive timer is stopped first so that no ping is sent while the client
                // says goodbye and closes.
                StopChannelKeepAliveTimer();

                using ( new OperationContextScope( (IContextChannel)_tagServerProxy ) )
                {
                    MessageHeader header = MessageHeader.CreateHeader( "Service-Bound-RequestReplyHeader",
                                                                       "http://www.tagserver.example",
                                                                       _authenticationKey );
                    OperationContext.Current.OutgoingMessageHeaders.Add(header);

                    if (_tcpFactory.State == CommunicationState.Opened || _tcpFactory.State != CommunicationState.Faulted) 
                    {
                        if (_authenticationKey != new Guid())
                        {
                            _tagServerProxy.Bye();
                        }
                    }
                }

                // The factory is closed only while it is Opened, so closing an already faulted or
                // closed channel is not attempted.
                if (null != _tcpFactory && _tcpFactory.State == CommunicationState.Opened)
                {
                    if ( _authenticationKey != new Guid() )
                    {
                        _tcpFactory.Close();
                    }
                }
            }
            catch (FaultException fex)
            {
                ErrorLogService.Error(GetType(), "Uninitialize|Error in Uninitialize: Exception Message : "
                    + fex.Message + "\nException Trace : " + fex.StackTrace, "Uninitialize");
            }
            catch (CommunicationException cex)
            {
                ErrorLogService.Error(GetType(), "Uninitialize|Error in Uninitialize : Exception Message : "
                    + cex.Message + "\nException Trace : " + cex.StackTrace, "Uninitialize");
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Uninitialize|Error in Uninitialize : Exception Message : "
                    + ex.Message + "\nException Trace : " + ex.StackTrace, "Uninitialize");
            }
        }

        /// <summary>
        /// Read Tag value
        /// </summary>
        /// <param name="tagId">Id of tag</param>
        /// <returns>Value of the tag in string format</returns>
        public string ReadTagValue(string tagId)
        {
            // An empty string is returned both on failure and when the channel is Faulted or
            // Closed. A caller cannot tell either case from an empty tag value.
            string value = string.Empty;

            try
            {
                using (new OperationContextScope((IContextChannel)_tagServerProxy))
                {
                    MessageHeader header = MessageHeader.CreateHeader( "Service-Bound-RequestReplyHeader", 
                                                                       "http://www.tagserver.example", 
                                                                       _authenticationKey );
                    OperationContext.Current.OutgoingMessageHeaders.Add(header);

                    if (_tcpFactory.State != CommunicationState.Faulted && _tcpFactory.State != CommunicationState.Closed)
                    {
                        value = _tagServerProxy.ReadTagValue(tagId);
                    }
                }
            }
            catch (FaultException fex)
            {
                ErrorLogService.Error( GetType(), 
                                       "ReadTagValue|Error in reading the tag with the id : " 
                                       + tagId + ".\nException Message : " + fex.Message 
                                       + "\nException Trace : " + fex.StackTrace, 
                                       "ReadTagValue" );
            }
            catch (CommunicationException cex)
            {
                ErrorLogService.Error( GetType(), 
                                       "ReadTagValue|Error in reading the tag with the id : " 
                                       + tagId + ".\nException Message : " + cex.Message 
                                       + "\nException Trace : " + cex.StackTrace, 
                                       "ReadTagValue" );
            }
            catch (Exception ex)
            {
                ErrorLogService.Error( GetType(), 
                                       "ReadTagValue|Error in reading the tag with the id : " 
                                       + tagId + ".\nException Message : " + ex.Message 
                                       + "\nException Trace : " + ex.StackTrace, 
                                       "ReadTagValue" );
            }
            return value;
        }

        /// <summary>
        /// Update a  Tag
        /// </summary>
        /// <param name="tagId">Id of the tag</param>
        /// <param name="value">The new updated value</param>
        public void UpdateTagValue(string tagId, string value)
        {
            try
            {
                using (new OperationContextScope((IContextChannel)_tagServerProxy))
                {
                    MessageHeader header = MessageHeader.CreateHeader( "Service-Bound-RequestReplyHeader", 
                                                                       "http://www.tagserver.example", 
                                                                       _authenticationKey );
                    OperationContext.Current.OutgoingMessageHeaders.Add(header);

                    // When the channel is Faulted or Closed the update is skipped silently, with
                    // no exception and no log entry.
                    if (_tcpFactory.State != CommunicationState.Faulted && _tcpFactory.State != CommunicationState.Closed)
                    {
                        _tagServerProxy.UpdateTagValue(tagId, value);
                    }
                }
            }
            catch (FaultException fex)
            {
                ErrorLogService.Error( GetType(), 
                                       "WriteTagValue|Error in un write the tag with the id : " 
                                       + tagId + ".\nException Message : " + fex.Message 
                                       + "\nException Trace : " + fex.StackTrace, 
                                       "UpdateTagValue" );
            }
            catch (CommunicationException cex)
            {
                ErrorLogService.Error( GetType(), 
                                       "WriteTagValue|Error in un write the tag with the id : " 
                                       + tagId + ".\nException Message : " + cex.Message 
                                       + "\nException Trace : " + cex.StackTrace, 
                                       "UpdateTagValue" );
            }
            catch (Exception ex)
            {
                ErrorLogService.Error( GetType(), 
                                       "WriteTagValue|Error in un write the tag with the id : " 
                                       + tagId + ".\nException Message : " + ex.Message 
                                       + "\nException Trace : " + ex.StackTrace, 
                                       "UpdateTagValue" );
            }
        }

        /// <summary>
        /// Register for a tag
        /// </summary>
        /// <param name="tagId">Id of the tag</param>
        public string RegisterForTag(string tagId)
        {
            // The string returned by the server is passed back unchanged. Later changes to this
            // tag arrive through the callback rather than from this call.
            string tagValue = string.Empty;

            try
            {
                using (new OperationContextScope((IContextChannel)_tagServerProxy))
                {
                    MessageHeader header = MessageHeader.CreateHeader( "Service-Bound-RequestReplyHeader", 
                                                                       "http://www.tagserver.example", 
                                                                       _authenticationKey );
                    OperationContext.Current.OutgoingMessageHeaders.Add(header);

                    if (_tcpFactory.State != CommunicationState.Faulted && _tcpFactory.State != CommunicationState.Closed)
                    {
                        tagValue = _tagServerProxy.RegisterForTag(tagId);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error( GetType(), 
                                       "RegisterForTag|Error in registering the tag with the id : " 
                                       + tagId + ".\nException Message : " + ex.Message 
                                       + "\nException Trace : " + ex.StackTrace, 
                                       "RegisterForTag" );
            }
            return tagValue;

        }

        /// <summary>
        /// UnRegister for a tag
        /// </summary>
        /// <param name="tagId">Id of the tag</param>
        public void UnRegisterForTag(string tagId)
        {
            try
            {
                using (new OperationContextScope((IContextChannel)_tagServerProxy))
                {
                    MessageHeader header = MessageHeader.CreateHeader( "Service-Bound-RequestReplyHeader", 
                                                                       "http://www.tagserver.example", 
                                                                       _authenticationKey );
                    OperationContext.Current.OutgoingMessageHeaders.Add(header);

                    if (_tcpFactory.State != CommunicationState.Faulted && _tcpFactory.State != CommunicationState.Closed)
                    {

                        // Stops further pushed notifications for this tag; errors are only logged.
                        _tagServerProxy.UnRegisterForTag(tagId);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error( GetType(), 
                                       "Error in un registering the tag with the id : " 
                                       + tagId, ex, "UnRegisterForTag" );
            }
        }

        /// <summary>
        /// Subscribe for data changed notifications
        /// </summary>
        /// <param name="handler">The delegate to the UI handler</param>
        public void SubscribeForDataChanged(ObservedTagDataChangedDelegate handler)
        {
            // Replaces any handler set earlier rather than adding another one.
            _userInterfaceDataChangedHandler = handler;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Create the Channel for communication
        /// </summary>
        /// <returns>True if the channel is successfully created, otherwise false</returns>
        private bool CreateChannel()
        {
            bool created = false;

            try
            {
                // The callback must be wired to OnTagDataChanged before the InstanceContext and
                // factory are built, because the server can push values as soon as the channel is
                // used.
                TagObserverServiceCallback tagServiceCallback = new TagObserverServiceCallback();
                tagServiceCallback.SubscribeForTagDataChanged(OnTagDataChanged);
                InstanceContext instanceContext = new InstanceContext(tagServiceCallback);

                NetTcpBinding tcpBinding = new NetTcpBinding();
                // Message size and every reader quota are set to Int32.MaxValue, so large replies
                // such as the full tag list are not rejected by the binding's default limits.
                tcpBinding.MaxReceivedMessageSize = Int32.MaxValue;

                XmlDictionaryReaderQuotas quotas = new XmlDictionaryReaderQuotas();
                quotas.MaxArrayLength = Int32.MaxValue;
                quotas.MaxBytesPerRead = Int32.MaxValue;
                quotas.MaxDepth = Int32.MaxValue;
                quotas.MaxNameTableCharCount = Int32.MaxValue;
                quotas.MaxStringContentLength = Int32.MaxValue;

                tcpBinding.ReaderQuotas = quotas;

                _tcpFactory = new DuplexChannelFactory<ITagServer>( instanceContext, 
                                                                    tcpBinding, 
                                                                    new EndpointAddress( _uri + "/TCPDataSend" ) );
                _tagServerProxy = _tcpFactory.CreateChannel();

                // This is the first call on the new channel and opens it. A failure other than
                // EndpointNotFoundException is not caught here and propagates out of Initialize.
                _authenticationKey = _tagServerProxy.Authenticate(_clientName);

                created = true;

                // Started only after authentication succeeded, so a failed Initialize leaves no
                // timer running.
                StartChannelKeepAliveTimer();
            }
            catch (EndpointNotFoundException ex)
            {
                ErrorLogService.Error( GetType(), 
                                       "CreateChannel|Endpoint Not Found : " + _uri + " + / + TCPDataSend" 
                                       + "\nException Message : " + ex.Message + "\nException Trace : " 
                                       + ex.StackTrace, "CreateChannel" );
            }
            return created;
        }

        private void StartChannelKeepAliveTimer()
        {
            _channelKeepAliveTimer = new Timer();

            _channelKeepAliveTimer.Elapsed += ChannelKeepAliveTimerElapsed;
            // 60000 ms means one ping per minute.
            _channelKeepAliveTimer.Interval = 60000;//every miniute
            _channelKeepAliveTimer.Enabled = true;
            _channelKeepAliveTimer.Start();
        }

        private void ChannelKeepAliveTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The ping is sent without the authentication header and without error handling.
            if (_tagServerProxy != null)
            {
                _tagServerProxy.KeepAlive();
            }
        }

        private void StopChannelKeepAliveTimer()
        {
            if (_channelKeepAliveTimer != null)
            {
                _channelKeepAliveTimer.Stop();
                _channelKeepAliveTimer.Enabled = false;
                _channelKeepAliveTimer.Elapsed -= ChannelKeepAliveTimerElapsed;
                _channelKeepAliveTimer.Dispose();
                _channelKeepAliveTimer = null;
            }
        }

        /// <summary>
        /// Runs on the callback's thread, so the handler has to marshal to a UI thread itself.
        /// SubscribeForDataChanged must already have been called.
        /// </summary>
        private void OnTagDataChanged(string tagId, string value)
        {
            _userInterfaceDataChangedHandler.Invoke( tagId, value );
        }

        #endregion
    }
}
