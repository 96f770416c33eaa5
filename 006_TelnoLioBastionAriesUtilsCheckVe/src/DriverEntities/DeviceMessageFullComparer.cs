/*
 * Treats two DeviceMessage objects as equal when all nine listed properties match, for use in
 * hash-based collections or LINQ set operations. The hash mixes the same properties, so equal
 * messages get equal hashes.
 */
using System.Collections.Generic;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.DriverEntities
{
    /// <summary>
    /// Сравнивает все свойства сообщений.
    /// </summary>
    class DeviceMessageFullComparer : IEqualityComparer<DeviceMessage>
    {
        /// <summary>
        /// Any null argument yields false, so two nulls are not equal here.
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

        public int GetHashCode(DeviceMessage obj)
        {
            // Starts at 17, then folds in each property as hash * 23 + its hash. In the default
            // unchecked context, overflow wraps around.
            var hash = 17;
            hash = hash * 23 + obj.Code.GetHashCode();
            hash = hash * 23 + obj.NewState.GetHashCode();
            hash = hash * 23 + obj.Priority.GetHashCode();
            hash = hash * 23 + obj.Text.GetHashCode();
            hash = hash * 23 + obj.UseInCtrlAreas.GetHashCode();
            hash = hash * 23 + obj.Direction.GetHashCode();
            hash = hash * 23 + obj.CredentialCheckResult.GetHashCode();
            // A null group hashes like an empty string instead of throwing.
            hash = hash * 23 + (obj.CredentialCheckResultGroup ?? string.Empty).GetHashCode();
            hash = hash * 23 + obj.NeedCheckCredential.GetHashCode();
            return hash;
        }
    }
}
