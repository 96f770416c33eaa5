/*
 * Runs the driver check in the worker domain, where the static logger settings must be set again.
 */
using System;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml {
    internal class DomainProxy : MarshalByRefObject {
        private int InnerRun(string[] args) {
            Logger.DefaultSource = Program.DebugName;
            return ProxyStub.DoTheStaff(args);
        }

        internal int Run(string[] args) => InnerRun(args);
    }
}
