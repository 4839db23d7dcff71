// Stand-in for System.ServiceProcess's ServiceController (not the real thing): the services are
// the machine file's root\cimv2 Win32_Service instances (Name, DisplayName, State).
using System;
using System.Linq;
using PelnoMex.Stubs.WindowsHost;

namespace System.ServiceProcess {
    public enum ServiceControllerStatus {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController {
        public string ServiceName { get; private set; }

        public string DisplayName { get; private set; }

        public ServiceControllerStatus Status { get; private set; }

        public static ServiceController[] GetServices() {
            return MachineFile.Instances(MachineFile.DefaultScope, "Win32_Service").Select(service => new ServiceController {
                ServiceName = Convert.ToString(service["Name"]),
                DisplayName = Convert.ToString(service["DisplayName"]),
                // WMI's State reads "Running", "Stopped", "Start Pending" and so on.
                Status = Enum.TryParse(Convert.ToString(service["State"]).Replace(" ", ""), true, out ServiceControllerStatus status) ? status : ServiceControllerStatus.Stopped
            }).ToArray();
        }
    }
}
