/*
 * Found by installers through RunInstaller(true); InitializeComponent registers Service1 to start
 * automatically under LocalSystem.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace lorvitra
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : System.Configuration.Install.Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
