/*
 * Runs the versioning initialization when the WPF application starts.
 */
using System.Windows;

namespace ZenteRa
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            Utility.Versioning.Initialize();
        }
    }
}
