namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.DriverEntities
{
	/// <summary>
	/// Outcome of checking a pass. NotSet is zero, so a default or unassigned value reads as no
	/// result rather than as a verdict; the other values are explicit numbers.
	/// </summary>
	public enum CredentialCheckResult
	{
		/// <summary>
		/// Undefined value.
		/// </summary>
		NotSet = 0,

		/// <summary>
		/// Access verified.
		/// </summary>
		AccessVerified = 1,

		/// <summary>
		/// Access denied.
		/// </summary>
		AccessDenied = 2,

		/// <summary>
		/// Unknown credential.
		/// </summary>
		UnknownCredential = 3,

		/// <summary>
		/// Personnel credential network pass has been blocked.
		/// </summary>
		BlockedPass = 4,

		/// <summary>
		/// Personnel credential network pass has expired.
		/// </summary>
		ExpiredPass = 5,

		/// <summary>
		/// Time & Time Zone Violation.
		/// </summary>
		TimeZoneViolation = 6,
	}
}
