// Stand-in for the Windows service manager (System.ServiceProcess), built into Update.exe off Windows:
// only what Program.cs calls. No service is run here; Start marks the named service as running.
namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        private readonly string name;
        private ServiceControllerStatus status = ServiceControllerStatus.Stopped;

        public ServiceController(string name)
        {
            this.name = name;
        }

        public void Refresh()
        {
        }

        public void Start()
        {
            status = ServiceControllerStatus.Running;
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (status != desiredStatus)
            {
                throw new TimeoutException("Service " + name + " did not reach " + desiredStatus + " within " + timeout);
            }
        }
    }
}
