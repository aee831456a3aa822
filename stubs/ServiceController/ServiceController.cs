// Stand-in for the Windows service control manager as seen through
// System.ServiceProcess.ServiceController, which Mono does not implement on Linux. It controls no
// process: each service's state is kept in the file NAME.service-state in the temp folder
// (Path.GetTempPath(), i.e. $TMPDIR or /tmp), so separate runs see it. A missing file is Stopped.
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        readonly string StateFile;

        public ServiceController(string name)
        {
            StateFile = Path.Combine(Path.GetTempPath(), name + ".service-state");
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (File.Exists(StateFile) && File.ReadAllText(StateFile) == ServiceControllerStatus.Running.ToString())
                    return ServiceControllerStatus.Running;
                return ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            File.WriteAllText(StateFile, ServiceControllerStatus.Running.ToString());
        }

        public void Stop()
        {
            File.WriteAllText(StateFile, ServiceControllerStatus.Stopped.ToString());
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Service did not reach " + desiredStatus);
                Thread.Sleep(100);
            }
        }

        public void Close()
        {
        }
    }
}
