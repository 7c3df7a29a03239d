/*
 * Runs a license check through the declared provider before App is first used.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.ServiceModel;
using System.Management;
using System.ServiceModel.Description;

namespace Wellevia.HardwareId
{
    [LicenseProvider(typeof(Licensing.ResourceLicenseProvider))]
    public partial class App : Application
    {
        static App()
        {
            // Throws if no valid license is granted.
            LicenseManager.Validate(typeof(App));
        }
    }
}
