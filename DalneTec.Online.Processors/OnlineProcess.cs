/*
 * Starts a windowless helper executable that sits beside the executing assembly, with standard
 * input redirected, and on Dispose kills every running process with that name. Start failures are
 * logged rather than thrown.
 */
using DalneTec.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace DalneTec.Online.Processors
{
    public class OnlineProcess : IDisposable
    {
        private const string PROCESSNAME = "IMAGEProOnline";

        private Process? _onlineProcess;

        internal void StartProcess()
        {
            var command = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly()!.Location)!, $"{PROCESSNAME}.exe");

            var psi = new ProcessStartInfo
            {
                FileName = command,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
            };

            try
            {
                // The field is set before Start, so even if Start throws, Dispose still runs
                // StopProcess.
                _onlineProcess = new Process
                {
                    StartInfo = psi
                };

                _onlineProcess.Start();
            }
            catch(Exception ex)
            {
                ErrorLogService.Error(GetType(), "Failed to start OnlineProcess", ex, nameof(StartProcess));
            }
        }

        private void StopProcess()
        {
            try
            {
                // This matches by process name, so instances not started by this object are killed
                // too; a failure on one kill ends the loop and is logged.
                foreach (var process in Process.GetProcessesByName(PROCESSNAME))
                {
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Failed to StopProcess", ex, nameof(StopProcess));
            }          
        }

        public void Dispose()
        {
            if(_onlineProcess != null)
            {
                StopProcess();
            }
        }
    }
}
