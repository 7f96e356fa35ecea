using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;

namespace eMonSvc
{
    [RunInstaller(true)]
    public class WindowsServiceInstaller : Installer
    {
        /// <summary>
        /// Public Constructor for WindowsServiceInstaller.
        /// </summary>
        public WindowsServiceInstaller()
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();

            //# Service Account Information
            processInstaller.Account = ServiceAccount.LocalSystem;
            // LocalSystem needs no credentials; a user name and password matter only with
            // ServiceAccount.User.
            processInstaller.Username = null;
            processInstaller.Password = null;



            //# Service Information
            serviceInstaller.DisplayName = "eMonitor";
            serviceInstaller.Description = "eMonitor System Monitoring Utilitty - Written by Jordan Example";
            // Automatic start means the service begins at boot without a logon.
            serviceInstaller.StartType = ServiceStartMode.Automatic;


            //# This must be identical to the WindowsService.ServiceBase name
            //# set in the constructor of WindowsService.cs
            serviceInstaller.ServiceName = "eMonitor";

            // Both installers are needed: the process installer sets the account, the service
            // installer registers the service itself.
            this.Installers.Add(processInstaller);
            this.Installers.Add(serviceInstaller);
        }
    }
}
