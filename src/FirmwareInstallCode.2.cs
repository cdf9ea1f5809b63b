namespace IonConfigTool
{
    /// <summary>
    /// Negative values are errors, and zero or positive values are progress or success. Each phase
    /// has its own range, e.g. validation uses 200 to 203.
    /// </summary>
    public enum FirmwareInstallCode
    {
        // error codes
        AlreadyInProgress = -1,
        MissingFirmware = -2,
        ValidationFailed = -200,
        ValidationCompatibilityFailed = -201,
        ValidationRequirementFailed = -202,
        FileCopyFailed = -300,
        StabilityTestFailed = -400,
        ServiceNotReady = -3,
        UploadingFileFailed = -5000,

        // non-error phase-specific codes
        ResumeUpdate = 0,
        UploadComplete = 100,
        ValidationStarted = 200,
        ValidationCompatibilityPassed = 201,
        ValidationRequirementPassed = 202,
        ValidationComplete = 203,
        FileCopyStarted = 300,
        FileCopyComplete = 301,
        StabilityTestStarted = 400,
        StabilityTestComplete = 401,

        // non-error final code
        UpdateSuccess = 1,

        UploadingFile =  5000
    }
}
