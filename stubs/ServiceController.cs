// Stand-in for the service control manager (System.ServiceProcess.ServiceController), which Mono
// does not implement: the services are the instances of Win32_Service (Name, DisplayName, State)
// in the folder of the WMI stand-in (see Management.cs).
using System.Collections.Generic;
using System.Management;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus { Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused }

    public class ServiceController
    {
        public string ServiceName { get; private set; }
        public string DisplayName { get; private set; }
        public ServiceControllerStatus Status { get; private set; }

        public static ServiceController[] GetServices()
        {
            List<ServiceController> list = new List<ServiceController>();
            foreach (ManagementObject obj in ManagementObject.Read("Win32_Service"))
            {
                ServiceController sc = new ServiceController();
                sc.ServiceName = (string)obj["Name"];
                sc.DisplayName = (string)obj["DisplayName"];
                sc.Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), ((string)obj["State"] ?? "Stopped").Replace(" ", ""), true);
                list.Add(sc);
            }
            return list.ToArray();
        }
    }
}
