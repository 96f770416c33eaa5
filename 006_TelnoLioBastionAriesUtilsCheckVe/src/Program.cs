/*
 * Starts the tool by running the driver check in a separate application domain whose probing path
 * covers every subfolder of the working directory, then returns that check's exit code. Any
 * exception while setting up or running the domain is logged and becomes -1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Policy;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml {
    internal static class Program {
        internal const string DebugName = "CheckVersionAppXml";

        [STAThread]
        private static int Main(string[] args) {
            Logger.DefaultSource = DebugName;
            Logger.LogInfo("Checking drivers versions started");
            try {
                var pathList = new List<string>();
                var currentPath = Directory.GetCurrentDirectory();
                if (Directory.Exists(currentPath)) {
                    // All nested subfolders are added so assemblies stored anywhere below the
                    // working directory can be resolved.
                    pathList.AddRange(Directory.EnumerateDirectories(currentPath, "*", SearchOption.AllDirectories));
                }

                var domainSetup = new AppDomainSetup {
                    ApplicationBase = Directory.GetCurrentDirectory(),
                    PrivateBinPath = string.Join(";", pathList)
                };

                var ad = AppDomain.CreateDomain("WorkDomain", AppDomain.CurrentDomain.Evidence, domainSetup);
                try {
                    // DomainProxy derives from MarshalByRefObject, so Unwrap returns a proxy and
                    // Run executes inside WorkDomain.
                    var shell = (DomainProxy)ad.CreateInstanceFrom(Assembly.GetExecutingAssembly().Location, typeof(DomainProxy).FullName).Unwrap();
                    return shell.Run(args);
                }
                finally {
                    // Unloading in finally frees the domain even when Run throws.
                    AppDomain.Unload(ad);
                }
            }
            catch (Exception ex)
            {
                Logger.LogInfo("Checking drivers versions failed: " + ex.Message);
                return -1;
            }
        }
    }
}
