/// <summary>
/// Status of a licence request. The licence server sends the number; 0 is a request that has not
/// been checked yet, and is not valid.
/// </summary>
internal enum LicenseStatus
{
	Unknown = 0,
	OK,
	Eval_OK,
	Error,
	InvalidLicense,
	Licensed,
	Expired,
	Trial,
	TrialExpired,
	Invalid
}
