/*
 * Keeps a process-wide cache of camera state and live frames fetched over gRPC from a service on
 * localhost, and passes one-off queries through to that service. The single Broker instance opens
 * one channel when it is created and starts a background thread. That thread polls the camera list
 * about every 500 ms, publishes it as a fresh list, and starts a streaming task for each connected
 * camera that has no live stream. Each streaming task writes every frame it receives into a shared
 * concurrent dictionary, and flags the camera when its stream ends so that a later poll starts a
 * new one. The frame and device getters only read that dictionary and list; the other methods make
 * a blocking call and return defaults or a status string when it fails.
 */
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.Communication.Grpc;
using DalneTec.Online.Api.Models;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static DalneTec.Communication.Grpc.GrpcOnlineService;
using System.Collections.Generic;

namespace DalneTec.Online.Api
{
    public class Broker
    {
        #region Class Members

        /// <summary>
        /// The field initializer runs before the constructor body, so the port is already set when
        /// Initialize builds the channel.
        /// </summary>
        private CommunicationSettings _communicationSettings = OnlineSettings.CommunicationSettings;
        /// <summary>
        /// Maps a camera name to its latest frame. Streaming tasks write it, the poll thread prunes
        /// it, and the getters read it, all from different threads.
        /// </summary>
        private ConcurrentDictionary<string, FrameInformation> _dictImageData;
        /// <summary>
        /// Holds flags that StartStreaming sets when a stream stops for any reason. The poll loop
        /// removes a flag when it reads it, so each ended stream is handled once.
        /// </summary>
        private ConcurrentDictionary<string, bool> _endedStreams;
        private Grpc.Core.ChannelBase _channel;
        private const string JPEGFormat = "data:image/jpeg;base64,";
        private const string LOCALHOST = "localhost";
        /// <summary>
        /// Replaced as a whole on every poll rather than changed in place. A list is never modified
        /// after it is published, so readers always see a complete snapshot.
        /// </summary>
        private List<DeviceInformation> _listDeviceInformation;
        private static Broker _instance;
        private static object _syncLock = new object();
        /// <summary>
        /// Typed as dynamic, so every call on it and every response field is bound at run time. A
        /// misspelled member therefore fails only when the code runs, and it lands in the catch
        /// blocks.
        /// </summary>
        private dynamic _client;
        private Thread _onlineDeviceThread;
        /// <summary>
        /// Read by the loop on each pass. It is set before Start so the first check succeeds.
        /// </summary>
        private bool _runOnlineDeviceThread;

        #endregion Class Members

        #region Constructor

        private Broker()
        {
            // Construction also starts the polling thread, so each Broker created means one more
            // thread calling the service.
            Initialize();
        }

        #endregion Constructor

        #region Initialize Method

        /// <summary>
        /// The order matters: both dictionaries and the client must exist before the thread starts,
        /// because the loop uses them on its first pass.
        /// </summary>
        private void Initialize()
        {
            _dictImageData = new ConcurrentDictionary<string, FrameInformation>();
            _endedStreams = new ConcurrentDictionary<string, bool>();
            _listDeviceInformation = new List<DeviceInformation>();
            // This single channel is shared by _client and by every streaming client, so all
            // polls, queries and frame streams go over it.
            _channel = new Grpc.Core.Channel(LOCALHOST, _communicationSettings.GrpcPortNumber, Grpc.Core.ChannelCredentials.Insecure);
            _client = new GrpcOnlineServiceClient(_channel);
            StartOnlineDeviceManagementThread();
        }

        #endregion Initialize Method

        #region Singleton

        /// <summary>
        /// Double-checked locking. The outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that passed the outer test together from each building a
        /// Broker, which would start two polling threads.
        /// </summary>
        public static Broker GetBrokerInstance()
        {
            if (_instance == null)
            {
                lock (_syncLock)
                {
                    if (_instance == null)
                    {
                        _instance = new Broker();
                    }
                }
            }

            return _instance;
        }
        #endregion

        #region Thread Methods

        internal void StartOnlineDeviceManagementThread()
        {
            _onlineDeviceThread = new Thread(OnlineDeviceManagementLoop);
            // A background thread does not keep the process alive at exit, so the loop needs no
            // shutdown call.
            _onlineDeviceThread.IsBackground = true;
            _onlineDeviceThread.Name = "Online DeviceManagement Thread";
            _runOnlineDeviceThread = true;
            _onlineDeviceThread.Start();
        }

        private void OnlineDeviceManagementLoop()
        {
            // One request object is built once and reused on every poll.
            ListCameraRequest request = new ListCameraRequest
            {
                Name = "ListCameras",
            };

            while (_runOnlineDeviceThread)
            {
                // A new list is built on each pass and published only at the end, so readers never
                // see it half filled.
                List<DeviceInformation> ListDeviceInformation = new List<DeviceInformation>();

                try
                {
                    var response = _client.ListCameras(request);
                    var listDeviceInformationResponse = response.ListDeviceInfoResponse;

                    foreach (var deviceInfoResponse in listDeviceInformationResponse)
                    {
                        // Items that are not DeviceInformationResponse are skipped, so they never
                        // reach the published list.
                        if (deviceInfoResponse is DeviceInformationResponse)
                        {
                            DeviceInformation deviceInfo = new DeviceInformation
                            {
                                Name = deviceInfoResponse.Name,
                                IPAddress = deviceInfoResponse.IpAddress,
                                ConnectionStatus = deviceInfoResponse.ConnectionStatus,
                                TemperatureUnit = deviceInfoResponse.TemperatureUnit,
                                FrameRate = deviceInfoResponse.FrameRate,
                            };

                            if (_dictImageData != null && _dictImageData.ContainsKey(deviceInfoResponse.Name))
                            {
                                // For a connected camera, the newest stored frame is copied onto
                                // the device record. If the camera reports any other status, its
                                // cached frame is dropped instead, so GetFrame returns null for
                                // it.
                                if (deviceInfoResponse.ConnectionStatus == "Connected")
                                {
                                    var frameInfo = _dictImageData[deviceInfoResponse.Name];
                                    if (frameInfo != null)
                                    {
                                        deviceInfo.ImageData = frameInfo.LiveFrameData;
                                    }
                                }
                                else
                                {
                                    // SingleOrDefault yields the stored key/value pair, and
                                    // TryRemove with a pair removes the entry only if both key and
                                    // value still match.
                                    var frameInfo = _dictImageData.SingleOrDefault(x => x.Key == deviceInfoResponse.Name);
                                    _dictImageData.TryRemove(frameInfo);
                                }
                            }

                            ListDeviceInformation.Add(deviceInfo);

                            // StartStreaming is not awaited; it runs on until its first await,
                            // then this loop goes on while the stream keeps filling _dictImageData
                            // in the background. Because _client is dynamic the call is bound at
                            // run time, so the returned Task is dropped without a compile warning
                            // and any fault inside it surfaces only through its own catch blocks.
                            // A camera whose stream has ended keeps its last frame until the new
                            // stream replaces it.
                            var streamEnded = _endedStreams.TryRemove(deviceInfo.Name, out _);
                            // Example: camera A is Connected and already has a stored frame, with
                            // no ended flag, so nothing happens. If its stream ends, the flag is
                            // set, and the next poll starts a new stream even though the old frame
                            // is still stored.
                            if (deviceInfo.ConnectionStatus == "Connected" && (streamEnded || !_dictImageData?.ContainsKey(deviceInfoResponse.Name)))
                            {
                                StartStreaming(deviceInfoResponse.Name);
                                // Gives the new stream time to store its first frame. If no frame
                                // is stored by the next poll, the check above would start a second
                                // stream for the same camera. Each stream started this way also
                                // delays the rest of the pass by two seconds.
                                Thread.Sleep(2000);
                            }
                        }
                    }

                    // Cameras in the previous snapshot but missing from this one lose their cached
                    // frame. Example: the previous poll saw {A, B} and this one sees only {A}, so
                    // B's entry is removed.
                    foreach (var deviceInfo in _listDeviceInformation.ToList())
                    {
                        if (ListDeviceInformation.FirstOrDefault(x => x.Name == deviceInfo.Name) == null)
                        {
                            var frameInfo = _dictImageData.SingleOrDefault(x => x.Key == deviceInfo.Name);
                            _dictImageData.TryRemove(frameInfo);
                        }
                    }
                }
                catch (Grpc.Core.RpcException ex)
                {
                    var callingType = this.GetType();
                    ErrorLogService.Error(callingType, $"Detail : {ex.Status.Detail} StatusCode : {ex.Status.StatusCode}", "OnlineDeviceManagementLoop");
                }
                catch (Exception ex)
                {
                    ErrorLogService.Error(this.GetType(), "OnlineDeviceManagementLoop", ex.Message);
                }

                // This runs after the catch blocks, so a failed pass still publishes the entries
                // collected before the failure. If ListCameras itself throws, the published list
                // becomes empty until a later poll succeeds.
                _listDeviceInformation = ListDeviceInformation;
                // Poll period is 500 ms, plus 2 s for each stream started in the pass.
                Thread.Sleep(500);
            }
        }

        #endregion Thread Methods

        #region Methods

        /// <summary>
        /// Has no try/catch, unlike the other query methods, so an RpcException reaches the caller.
        /// </summary>
        public string GetClientId()
        {
            ClientIdRequest request = new ClientIdRequest
            {
                Name = "GetClientId"
            };

            var response = _client.GetClientId(request);
            return response.Message;
        }

        /// <summary>
        /// Reads only the cache and never calls the service. It returns null for an unknown camera,
        /// or when the poll thread removes the entry between the ContainsKey check and the indexer
        /// read, which throws and is caught here.
        /// </summary>
        public string GetFrame(string cameraName)
        {
            try
            {
                if (_dictImageData != null && _dictImageData.ContainsKey(cameraName))
                {
                    return _dictImageData[cameraName]?.LiveFrameData;
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(this.GetType(), "GetFrame", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetFrame, but returns the metadata stored with the same frame object, so
        /// image and metadata always come from the same message.
        /// </summary>
        public FrameMetaDataInformation GetFrameMetaData(string cameraName)
        {
            try
            {
                if (_dictImageData != null && _dictImageData.ContainsKey(cameraName))
                {
                    return _dictImageData[cameraName]?.FrameMetaDataInformation;
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(this.GetType(), "GetFrameMetaData", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Searches the last published snapshot. It returns null for an unknown name and before the
        /// first poll finishes.
        /// </summary>
        public DeviceInformation GetDeviceInformation(string cameraName)
        {
            return _listDeviceInformation.FirstOrDefault(x => (x.Name == cameraName));
        }

        public IEnumerable<DeviceInformation> GetListDeviceInformation()
        {
            // Copies the snapshot so callers cannot modify the list.
            return _listDeviceInformation.ToArray();
        }

        /// <summary>
        /// Opens a server-streaming GetFrame call for one camera and keeps the cache entry for that
        /// camera current until the stream stops. It uses its own client on the shared channel.
        /// </summary>
        private async Task StartStreaming(string cameraName)
        {
            try
            {
                var grpcClient = new GrpcOnlineServiceClient(_channel);
                var request = new CameraNameRequest
                {
                    Name = cameraName,
                };

                using (var streamingCall = grpcClient.GetFrame(request))
                {
                    var cts = new CancellationTokenSource();

                    // Runs as long as the server keeps sending frames; an error ends the loop
                    // through the catch blocks below, and the camera is then marked so the poll
                    // starts a new stream.
                    while (await streamingCall.ResponseStream.MoveNext(cts.Token))
                    {
                        // A new FrameInformation is built for every message, and the dictionary
                        // entry is replaced as a whole. Readers holding an older object keep a
                        // consistent frame, and its fields are never changed after it is stored.
                        var frameInformation = new FrameInformation();
                        var frameMetaDataInformation = frameInformation.FrameMetaDataInformation;

                        var frameInformationReply = streamingCall.ResponseStream.Current;
                        var listRoiInformationReply = streamingCall.ResponseStream.Current.ListRoiInfoResponse.ToList();

                        // The JPEG bytes are turned into a data URI. For example, the bytes FF D8
                        // give "data:image/jpeg;base64,/9g=".
                        frameInformation.LiveFrameData = JPEGFormat + Convert.ToBase64String(frameInformationReply.Image.ToArray());

                        frameMetaDataInformation.FrameWidth = frameInformationReply.Width;
                        frameMetaDataInformation.FrameHeight = frameInformationReply.Height;
                        frameMetaDataInformation.CameraMinTemp = frameInformationReply.CameraMinTemp;
                        frameMetaDataInformation.CameraMaxTemp = frameInformationReply.CameraMaxTemp;
                        frameMetaDataInformation.Ambient = frameInformationReply.Ambient;
                        // The alarm values are stored as their ToString names, both here and for
                        // each ROI below.
                        frameMetaDataInformation.AmbientAlarm = frameInformationReply.AmbientAlarm.ToString();
                        frameMetaDataInformation.FrameMax = frameInformationReply.Max;
                        frameMetaDataInformation.FrameMean = frameInformationReply.Mean;
                        frameMetaDataInformation.FrameMin = frameInformationReply.Min;
                        frameMetaDataInformation.Emissivity = frameInformationReply.Emissivity;
                        frameMetaDataInformation.BgTemp = frameInformationReply.BgTemp;
                        frameMetaDataInformation.TempAlarm = frameInformationReply.TempAlarm.ToString();
                        frameMetaDataInformation.ShowBgTemp = frameInformationReply.ShowBgTemp;

                        var listRoiInformation = new List<RoiInformation>();
                        foreach (var roiInfo in listRoiInformationReply)
                        {
                            listRoiInformation.Add(new RoiInformation
                            {
                                Index = roiInfo.Index,
                                Name = roiInfo.Name,
                                FrameMax = roiInfo.Max,
                                FrameMean = roiInfo.Mean,
                                FrameMin = roiInfo.Min,
                                Emissivity = roiInfo.Emissivity,
                                BgTemp = roiInfo.BgTemp,
                                TempAlarm = roiInfo.TempAlarm.ToString(),
                                IsBackgroundCorrected = roiInfo.IsBackgroundCorrected,
                                IsRoiCorrectionApplied = roiInfo.IsRoiCorrectionApplied,
                                IsEmissivitySet = roiInfo.IsEmissivitySet,
                                IsLevelTemperatureEnabled = roiInfo.IsLevelTemperatureEnabled,
                                RoiLevelTemperaturePercentage = roiInfo.RoiLevelTemperaturePercentage,
                                IsRoiEmissivityCorrectionApplied = roiInfo.IsRoiEmissivityCorrectionApplied,
                            });
                        }
                        frameMetaDataInformation.RoiInformationList = listRoiInformation;

                        // The indexer replaces an existing entry. TryAdd covers the first frame,
                        // and if another thread adds the key first, TryAdd returns false and this
                        // frame is not stored.
                        if (_dictImageData != null && _dictImageData.ContainsKey(cameraName))
                        {
                            _dictImageData[cameraName] = frameInformation;
                        }
                        else
                        {
                            _dictImageData.TryAdd(cameraName, frameInformation);
                        }
                    }

                    // Reached only when the server ends the stream normally; the camera is marked
                    // below so the poll starts a new stream.
                    cts?.Cancel();
                    // A 200 ms pause before the call is disposed and the camera is flagged as
                    // ended.
                    await Task.Delay(200);
                }
            }
            catch (Grpc.Core.RpcException ex)
            {
                var callingType = this.GetType();
                ErrorLogService.Error(callingType, $"Detail : {ex.Status.Detail} StatusCode : {ex.Status.StatusCode} for camera : {cameraName}", "StartStreaming");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                ErrorLogService.Error(GetType(), "StartStreaming : " + cameraName, ex.Message);
            }
            finally
            {
                // Runs on normal end, RpcException or any other exception, so every stopped stream
                // is flagged for the poll loop to restart.
                _endedStreams[cameraName] = true;
            }
        }

        public double GetTemperatureAt(string cameraName, int x, int y)
        {
            var request = new TemperaturePositionRequest
            {
                Name = cameraName,
                X = x,
                Y = y
            };

            try
            {
                var response = _client.GetTemperatureAt(request);
                // Rounds to two decimals; for example 36.4567 becomes 36.46. If the call fails,
                // the error is logged and 0.0 is returned.
                return Math.Round(response.Temp, 2);
            }
            catch (Grpc.Core.RpcException ex)
            {
                var callingType = this.GetType();
                ErrorLogService.Error(callingType, $"Detail : {ex.Status.Detail} StatusCode : {ex.Status.StatusCode}", "GetTemperatureAt");
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "GetTemperatureAt", ex.Message);
            }

            return 0.0;
        }

        public RoiSettings GetRoiSettings(string cameraName)
        {
            // Created before the call, so any failure returns whatever ROI entries were added
            // before the exception, possibly none.
            var roiSettings = new RoiSettings();
            var request = new CameraNameRequest
            {
                Name = cameraName,
            };

            try
            {
                var response = _client.GetRoiConfiguration(request);

                roiSettings.ShowRois = response.ShowRois;
                foreach (var roiConfigItem in response.ListRoiConfigResponse)
                {
                    // Items of other types are skipped silently.
                    if (roiConfigItem is RoiConfigurationResponse)
                    {
                        roiSettings.ListRoiConfiguration.Add(new Models.RoiConfiguration
                        {
                            Id = roiConfigItem.Id,
                            Name = roiConfigItem.Name,
                            DeviceName = roiConfigItem.DeviceName,
                            DisplayName = roiConfigItem.DisplayName,
                            RoiType = roiConfigItem.RoiType,
                            Geometry = roiConfigItem.Geometry,
                            PositionX = roiConfigItem.Position.X,
                            PositionY = roiConfigItem.Position.Y,
                            Height = roiConfigItem.Height,
                            Width = roiConfigItem.Width,
                            RotationAngle = roiConfigItem.RotationAngle,

                            IsRoiTemperatureSelected = roiConfigItem.IsRoiTemperatureSelected,
                            RoiTempParameter = roiConfigItem.RoiTempParameter,

                            ConnectionStartPointX = roiConfigItem.ConnectionStartPoint.X,
                            ConnectionStartPointY = roiConfigItem.ConnectionStartPoint.Y,
                            ConnectionEndPointX = roiConfigItem.ConnectionEndPoint.X,
                            ConnectionEndPointY = roiConfigItem.ConnectionEndPoint.Y,

                            ConnectionPoints = roiConfigItem.ConnectionPoints,
                            RoiTempAlarm = roiConfigItem.RoiTempAlarm.ToString()
                        });
                    }
                }
            }
            catch (Grpc.Core.RpcException ex)
            {
                var callingType = this.GetType();
                ErrorLogService.Error(callingType, $"Detail : {ex.Status.Detail} StatusCode : {ex.Status.StatusCode}", "GetRoiSettings");
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "GetRoiSettings", ex.Message);
            }

            return roiSettings;
        }

        /// <summary>
        /// A failed call returns a PaletteInformation with default values. The caller cannot tell
        /// this from a real response except through the error log.
        /// </summary>
        public PaletteInformation GetPaletteSettings(string cameraName)
        {
            var request = new CameraNameRequest
            {
                Name = cameraName,
            };

            var paletteInformation = new PaletteInformation();
            try
            {
                var response = _client.GetPaletteSettings(request);
                paletteInformation.SelectedPalette = response.SelectedPalette;
                paletteInformation.PaletteRangeMin = response.PaletteRangeMin;
                paletteInformation.PaletteRangeMax = response.PaletteRangeMax;
                paletteInformation.IsPaletteInverted = response.IsPaletteInverted;
            }
            catch (Grpc.Core.RpcException ex)
            {
                var callingType = this.GetType();
                ErrorLogService.Error(callingType, $"Detail : {ex.Status.Detail} StatusCode : {ex.Status.StatusCode}", "GetPaletteSettings");
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "GetPaletteSettings", ex.Message);
            }

            return paletteInformation;
        }

        /// <summary>
        /// Uses its own short-lived channel instead of the shared one. Shutting it down in finally
        /// therefore leaves the polling and streaming calls untouched.
        /// </summary>
        public UserViewModel ValidateUserSettings(LoginUser loginUser)
        {
            var channel = new Grpc.Core.Channel(LOCALHOST, _communicationSettings.GrpcPortNumber, Grpc.Core.ChannelCredentials.Insecure);
            var grpcClient = new GrpcOnlineServiceClient(channel);

            var request = new UserSettingsRequest
            {
                UserName = loginUser.Username,
                Password = loginUser.Password
            };

            UserViewModel userViewModel = new UserViewModel();
            try
            {
                var request_response = grpcClient.GetUserSettings(request);
                // The result is "Success" only when a response exists and Success is true;
                // otherwise it is "Fail". Transport or other errors give "Unavailable" instead.
                if (request_response != null && request_response.Success == true)
                {
                    userViewModel.Response = "Success";
                }
                else
                {
                    userViewModel.Response = "Fail";
                }

                // The finally block still runs before this return, so the channel is shut down on
                // every path.
                return userViewModel;
            }
            catch (Grpc.Core.RpcException ex)
            {
                var callingType = this.GetType();
                ErrorLogService.Error(callingType, $"Detail : {ex.Status.Detail} StatusCode : {ex.Status.StatusCode}", "ValidateUserSettings");
                userViewModel.Response = "Unavailable";
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "ValidateUserSettings", ex.Message);
                userViewModel.Response = "Unavailable";
            }
            finally
            {
                // Wait blocks the calling thread until the channel has finished shutting down.
                channel.ShutdownAsync().Wait();
            }

            return userViewModel;
        }

        /// <summary>
        /// A failed call returns a RotationAndFlipInformation with default values, and the error is
        /// logged.
        /// </summary>
        public RotationAndFlipInformation GetRotationAndFlipInformation(string cameraName)
        {
            var request = new CameraNameRequest
            {
                Name = cameraName,
            };

            var rotationAndFlipInformation = new RotationAndFlipInformation();
            try
            {
                var response = _client.GetRotationAndFlipInformation(request);
                rotationAndFlipInformation.RotationAngle = response.RotationAngle;
                rotationAndFlipInformation.ImageTransformY = response.ImageTransformY;
                rotationAndFlipInformation.ImageTransformX = response.ImageTransformX;
            }
            catch (Grpc.Core.RpcException ex)
            {
                var callingType = this.GetType();
                ErrorLogService.Error(callingType, $"Detail : {ex.Status.Detail} StatusCode : {ex.Status.StatusCode}", "GetRotationAndFlipInformation");
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "GetRotationAndFlipInformation", ex.Message);
            }

            return rotationAndFlipInformation;
        }

        #endregion Methods
    }
}
