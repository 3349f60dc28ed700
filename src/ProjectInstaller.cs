/*
 * Installation tools find this class through RunInstaller(true); it installs the service as
 * LocalSystem with delayed automatic start.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace FaceTimeTraceWinService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
