using DalneTec.Common;
using DalneTec.Common.Settings;
using System.Windows;
using DalneTec.UI.Wpf;
using DalneTec.Devices.Api;
using Unity;
using Prism.Unity;
using SpotPro.Views;
using DalneTec.Tags;
using DalneTec.Processors;
using DalneTec.Processors.CustomTag;
using DalneTec.Processors.ProcessControl;
using DalneTec.Processors.Recording;
using DalneTec.UI.Wpf.Services;
using DalneTec.Processors.Triggers;
using DalneTec.Processors.Logging;
using DalneTec.Processors.Applications.AssetMonitor.Alarms;
using DalneTec.Database.AssetMonitor;
using System;
using System.Xml.Linq;
using DalneTec.Common.Settings.Glass;
using DalneTec.Processors.Applications.Glass;

namespace SpotPro
{
    class Bootstrapper : UnityBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            return Container.Resolve<MainWindow>();
        }

        /// <summary>
        /// Shell is shown only after services are wired up, since ServicesRegistered resolves
        /// settings from the container.
        /// </summary>
        protected override void InitializeShell()
        {
            try
            {
                MainWindow window = Application.Current.MainWindow as MainWindow;
                window.ServicesRegistered();
                window.Show();
            }
            catch (Exception e)
            {
                ErrorLogService.Fatal(this.GetType(), "Error in bootstrapper", e, "InitializeShell");
                throw;
            }
            }

        /// <summary>
        /// Services are registered as singletons in dependency order: settings and tag store first,
        /// then services built from them.
        /// </summary>
        protected override void ConfigureServiceLocator()
        {
            try
            {
                base.ConfigureServiceLocator();
                CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(Container));

                // This instance loads registry values, unlike the one created in App.
                Settings settings = new Settings(true);
                Container.RegisterInstance<SettingsBase>(settings);

                var tagStore = new TagStore();
                Container.RegisterInstance(tagStore);

                var tagCreator = new TagCreator(tagStore);
                Container.RegisterInstance(tagCreator);

                //Create and register the video service that cameras, triggers and displays share
                var videoService = new VideoService();
                Container.RegisterInstance(videoService);

                //Create and register the internal database service
                var databaseService = new DataBaseService();
                Container.RegisterInstance(databaseService);

                //Create and register the device service
                var deviceService = new DeviceService(settings, tagCreator);
                Container.RegisterInstance(deviceService);

                //Create and register the trigger service
                var triggerService = new TriggerService(settings, tagStore, videoService);
                Container.RegisterInstance(triggerService);

                //Create and register the log service
                Container.RegisterInstance(new DataLogService(settings, databaseService));

                //Create and register the recording service before the cleanup service, which resolves it
                Container.RegisterInstance(new VideoRecordingService(settings));

                //Create and register the cleanup service
                Container.RegisterInstance(new DataArchiveDeleteService(settings, databaseService));

                //Register the asset monitor's archive on the database its settings name, and the one alarm manager that its
                //alarm views and monitor share
                Container.RegisterInstance<IDatabaseManager>(new DatabaseManager(settings.AssetManagerSettings.Database));
                Container.RegisterSingleton<AlarmManager>();

                //Hand out the glass furnace settings as last saved, read again on each call so that who asks again after a
                //change gets the new ones, and the one batch and one flame processor that the glass views share
                Container.RegisterFactory<GlassFurnaceSettings>(_ => settings.ApplicationSettings.GetSetting(nameof(GlassFurnaceSettings)).Value
                    is string furnaceSettings ? GlassFurnaceSettings.FromXml(XElement.Parse(furnaceSettings)) : new GlassFurnaceSettings());
                Container.RegisterSingleton<GlassBatchProcessor>();
                Container.RegisterSingleton<GlassFlameProcessor>();

                //Create and register the custom tag, process control and event services the views resolve
                Container.RegisterInstance(new CustomTagService());
                Container.RegisterInstance(new ProcessControlService());
                Container.RegisterInstance(new EventViewerService());

                //Run the soft IOServer
                var ioServer = DalneTec.Devices.Api.IO.IORunner.Run(false, tagStore, settings);
                if (ioServer != null)
                {
                    Container.RegisterInstance(ioServer);
                }

                //Create and register the view service
                ViewService viewService = new ViewService(settings);
                Container.RegisterInstance(viewService);
                Container.RegisterInstance<IViewService>(viewService);
                Container.RegisterType<IBasicModeService, BasicModeService>();
                Container.RegisterType<INoLicenseWindowFactory, NoLicenseWindowFactory>();

                //Create and register the scheduled report service, which renders the views it reports on
                Container.RegisterInstance(new ReportService(settings, viewService));

                //Start the OPC UA server, and the online service when its settings enable it
                Container.RegisterInstance<DalneTec.Common.OPC.IOpcUAServer>(new DalneTec.Communication.Opc.OpcUAServer(tagStore, settings));
                if (settings.CommunicationSettings.IsOnlineEnabled)
                {
                    Container.RegisterInstance(new DalneTec.Online.Processors.GrpcService(videoService, deviceService, settings, viewService));
                }

                //Create the media stream processor, which streams while its settings enable it, and start the RTSP server
                //on the default or chosen port when enabled; the settings window asks for a restart when these change
                Container.RegisterInstance(new MediaStreamProcessor(settings, deviceService, videoService, viewService));
                var streamSettings = settings.MediaStreamSettings;
                if (streamSettings.IsRtspEnabled)
                {
                    var rtspServer = new DalneTec.Streaming.Processors.Rtsp.RtspServer(deviceService, videoService,
                        streamSettings.RtspDefaultPort ? 554 : streamSettings.RtspUserDefinedPort, streamSettings.IsHardwareAccelerationDisabled);
                    rtspServer.StartRtspServer();
                    Container.RegisterInstance(rtspServer);
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Fatal(this.GetType(), "Error in bootstrapper, unable to configure container", e, "ConfigureServiceLocator");
                throw;
            }
        }
    }
}
