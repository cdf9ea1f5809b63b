/*
 * Lists firmware install status codes. Negative values are failures and zero or positive values
 * are progress or success, grouped by stage in hundreds (validation 200s, file copy 300s,
 * stability test 400s), with upload at 5000.
 */
namespace IonConfigTool
{
	public enum FirmwareInstallCode
	{
		AlreadyInProgress = -1,
		MissingFirmware = -2,
		ServiceNotReady = -3,

		ValidationFailed = -200,
		ValidationCompatibilityFailed = -201,
		ValidationRequirementFailed = -202,

		FileCopyFailed = -300,

		StabilityTestFailed = -400,

		AuthorizationFailed = -500,

		UploadingFileFailed = -5000,

		ResumeUpdate = 0,
		UpdateSuccess = 1, // All tasks completed successfully
		UploadComplete = 100,

		ValidationStarted = 200,
		ValidationCompatibilityPassed = 201,
		ValidationRequirementPassed = 202,
		ValidationComplete = 203, // All Validation Complete

		FileCopyStarted = 300,
		FileCopyComplete = 301,

		StabilityTestStarted = 400,
		StabilityTestComplete = 401,

		UploadingFile = 5000
	}
}
