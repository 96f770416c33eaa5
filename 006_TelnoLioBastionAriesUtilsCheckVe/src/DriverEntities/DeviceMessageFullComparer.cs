using System.Collections.Generic;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.DriverEntities
{
    /// <summary>
    /// Сравнивает все свойства сообщений.
    /// </summary>
    class DeviceMessageFullComparer : IEqualityComparer<DeviceMessage>
    {
        /// <summary>
        /// Null never equals anything, even another null, so a null entry is never treated as a
        /// duplicate.
        /// </summary>
        public bool Equals(DeviceMessage x, DeviceMessage y) =>
            x != null && y != null &&
            x.Code == y.Code &&
            x.NewState == y.NewState &&
            x.Priority == y.Priority &&
            x.Text == y.Text &&
            x.UseInCtrlAreas == y.UseInCtrlAreas &&
            x.Direction == y.Direction &&
            x.CredentialCheckResult == y.CredentialCheckResult &&
            x.CredentialCheckResultGroup == y.CredentialCheckResultGroup &&
            x.NeedCheckCredential == y.NeedCheckCredential;

        /// <summary>
        /// Hashes the same nine properties Equals compares, so messages equal under Equals always
        /// hash alike. Only CredentialCheckResultGroup is guarded against null here.
        /// </summary>
        public int GetHashCode(DeviceMessage codeh)
        {
            // Seed 17 and multiplier 23 make field order matter: swapping two field values usually
            // changes the hash.
            var hash = 17;
            hash = hash * 23 + codeh.Code.GetHashCode();
            hash = hash * 23 + codeh.NewState.GetHashCode();
            hash = hash * 23 + codeh.Priority.GetHashCode();
            hash = hash * 23 + codeh.Text.GetHashCode();
            hash = hash * 23 + codeh.UseInCtrlAreas.GetHashCode();
            hash = hash * 23 + codeh.Direction.GetHashCode();
            hash = hash * 23 + codeh.CredentialCheckResult.GetHashCode();
            hash = hash * 23 + (codeh.CredentialCheckResultGroup ?? string.Empty).GetHashCode();
            hash = hash * 23 + codeh.NeedCheckCredential.GetHashCode();
            return hash;
        }
    }
}
