using System.ComponentModel;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.DriverEntities
{
	/// <summary>
	/// Data type of a device parameter. The Description text is the type name as written, and
	/// NotSet has no Description.
	/// </summary>
	public enum ParameterType
	{
		/// <summary>
		/// Undefined value.
		/// </summary>
		NotSet = 0,

		/// <summary>
		/// Integer.
		/// </summary>
		[Description("integer")]
		Integer = 1,

		/// <summary>
		/// String.
		/// </summary>
		[Description("string")]
		String = 2,

		/// <summary>
		/// Boolean.
		/// </summary>
		[Description("boolean")]
		Bool = 3,

		/// <summary>
		/// Real.
		/// </summary>
		[Description("real")]
		Real = 4,
	}
}
