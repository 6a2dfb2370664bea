/*
 * Central user-facing message text: support contact strings, project and tree-editing prompts, and
 * license activation messages, all held as fixed strings.
 */
namespace LANNENIA.Common.Messages
{
    public static class UIMessages
    {
        /// <summary>
        /// SupportEmail is a const, so its value is fixed at compile time, and these fields see it
        /// even though they are declared above it.
        /// </summary>
        public static readonly string ContactAdmin = $"Please contact Calbezo Inc. at {SupportEmail} for assistance.";
        public static readonly string ContactAdminToRenew = $"Please contact Calbezo Inc. at {SupportEmail} to renew your subscription.";

        public const string SupportEmail = "support@calbezo.example";
        public const string CompanyName = "Calbezo Inc.";

        public const string NoProjectOpen =
            "No project is currently open.";
        public const string PleaseConfigureProject =
            "Please configure the project first.";
        public const string UnsavedChangesNewProject =
            "You have unsaved changes in the current project. " +
            "Do you want to save before creating a new project?";
        public const string UnsavedChangesOpenProject =
            "You have unsaved changes. " +
            "Do you want to save before opening another project?";
        public const string NoProjectToSave =
            "No project to save.";
        public const string CutOperation =
           "Cut operation";
        public const string CopyOperation =
           "Copy operation";
        public const string PasteOperation =
           "Paste operation";
        public const string TablesAlreadyLoaded =
           "Tables are already loaded.";
        public const string PleaseLoadTablesFirst =
           "Please load the project tables first.";
        public const string SelectParentForFolder =
          "Please select a parent node to add a folder.";
        public const string SelectParentForGroup =
          "Please select a parent node to add a group.";
        public const string CanOnlyCopyToFolders =
          "Can only copy files to folder nodes.";
        public const string TargetFolderNotExist =
          "Target folder does not exist.";
        public const string ProjectDeletedSuccess =
          "Project deleted successfully.";
        public const string LicenseValidationFailed =
         "License validation failed.";
        public const string ConfirmDeactivateMachine =
         "Are you sure you want to deactivate this machine? The application will need to be re-activated on that machine.";
        public const string MachineDeactivatedSuccess =
         "Machine deactivated successfully.";
        public const string MachineDeactivateFailed =
         "Failed to deactivate machine. Please try again.";
        public const string LicenseKeyUpdatedSuccess =
         "License key updated successfully.";
        public const string PleaseEnterLicenseKey =
         "Please enter a license key.";
        public const string InvalidLicenseKey =
         "Invalid license key.";
        /// <summary>
        /// The device count in this message is literal text, and the string ends with a space.
        /// </summary>
        public const string LimitMachineActivation =
          "This license supports up to 2 device activations. The limit has been reached. ";
        /// <summary>
        /// The two newlines put a blank line between the question and the note in the displayed
        /// text.
        /// </summary>
        public const string ConfirmClearAllErrors =
          "Are you sure you want to clear all validation errors?\n\n" +
          "Note: This will only clear the error list. Invalid data will remain in cells.";
        public const string CompanyWebsite = "www.calbezo.example";
        /// <summary>
        /// The company, website and support address are literal text here, so this string doesn't
        /// follow changes to SupportEmail or CompanyWebsite.
        /// </summary>
        public const string Copyright = "Calbezo Inc. | www.calbezo.example | support@calbezo.example";
    }
}
