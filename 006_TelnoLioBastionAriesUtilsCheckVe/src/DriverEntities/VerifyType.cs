/*
 * Defines verification kinds, each tagged with a Description text such as allowedStates.
 */
using System.ComponentModel;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.DriverEntities
{
	public enum VerifyType
	{
		/// <summary>
		/// Allowed states.
		/// </summary>
		[Description("allowedStates")]
		AllowedStates = 0,
	}
}
