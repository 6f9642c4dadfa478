/*
 * Starts the program by registering a resolver for referenced assemblies, then shows a splash
 * image and opens the main window. The resolver loads those assemblies from resources embedded in
 * this executable, and it is in place before MainWindow is created.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows;

namespace SpeedMonitor
{
    public partial class App : System.Windows.Application
    {

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppDomain.CurrentDomain.AssemblyResolve += (s, args) =>
            {
                // A request for GoogleChartSharp looks up the resource
                // "SpeedMonitor.dll.GoogleChartSharp.dll"; returning null lets the load fail as
                // usual.
                String resourceName = "SpeedMonitor.dll." + new AssemblyName(args.Name).Name + ".dll";
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    if (stream == null) return null;
                    byte[] assemblyData = new byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            };

            SplashScreen ss = new SplashScreen("/res/ss.png");
            // Show(false) keeps the splash up until the explicit Close below, which fades it out
            // over half a second.
            ss.Show(false);
            WebRequest.Create("http://www.google.com").BeginGetResponse(null, null);
            ss.Close(TimeSpan.FromSeconds(0.5));
            MainWindow mw = new MainWindow();
            mw.Show();

        }
    }
}
