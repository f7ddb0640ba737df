/*
 * Hosts the online gRPC service on localhost and, once the server has started, launches the
 * companion online process. If binding the configured port fails with an IOException, it retries
 * on the next port and saves the port that worked back into the settings. Dispose stops the
 * process and then waits for the server to shut down.
 */
using System;
using System.IO;
using DalneTec.Common;
using DalneTec.Communication.Grpc;
using DalneTec.Devices.Api;
using DalneTec.UI.Wpf;
using Resources = DalneTec.UI.Wpf.Resources;

namespace DalneTec.Online.Processors;

public class GrpcService : IDisposable
{
    private int _portNumber;

    private Grpc.Core.Server? _server;

    private OnlineProcess? _onlineProcess;

    /// <summary>
    /// The loop runs MaxPortAttempts + 1 times, so with 2 a configured port P is tried as P, P+1
    /// and P+2 before the exception is thrown.
    /// </summary>
    private const int MaxPortAttempts = 2;

    public GrpcService(VideoService videoService,DeviceService deviceService, SettingsBase settings, ViewService viewService)
    {
        StartGrpcService(videoService, deviceService,settings, viewService); 
    }

    private void StartGrpcService(VideoService videoService, DeviceService deviceService, SettingsBase settings, ViewService viewService)
    {
        _portNumber = settings.CommunicationSettings.GrpcPortNumber;

        for (int i = 0; i <= MaxPortAttempts; i++)
        {
            try
            {
                _server = new Grpc.Core.Server
                {
                    Services = { GrpcOnlineService.BindService(new OnlineService(videoService, deviceService, settings, viewService)) },
                    Ports = { new Grpc.Core.ServerPort("localhost", _portNumber, Grpc.Core.ServerCredentials.Insecure) }
                };

                _server.Start();

                _onlineProcess = new OnlineProcess();
                _onlineProcess.StartProcess();
                // Only a port that differs from the configured one is written back, so the next
                // start begins at the port that bound.
                if (settings.CommunicationSettings.GrpcPortNumber != _portNumber)
                {
                    settings.CommunicationSettings.GrpcPortNumber = _portNumber;
                    settings.CommunicationSettings = settings.CommunicationSettings;
                }
                break;
            }
            catch (IOException)
            {
                if (i >= MaxPortAttempts)
                    throw new GrpcServiceCustomException(string.Format(Resources.StringResources.Grpc_Initialization_Error,_portNumber));

                _portNumber++;
            }
        }    
    }

    public void Dispose()
    {
        _onlineProcess?.Dispose();

        _server!.ShutdownAsync().Wait();
    }
}
