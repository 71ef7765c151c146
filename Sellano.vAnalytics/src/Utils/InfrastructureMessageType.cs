namespace Sellano.vAnalytics.Utils
{
    /// <summary>
    /// The messages that InfrastructureConfigManager.GetMessage looks up in the
    /// InfrastructuresConfig section, matched by name ignoring case. A "_withParamN" suffix means
    /// the text has N string.Format slots, "_withParam" one.
    /// </summary>
    public enum InfrastructureMessageType
    {
        Default,
        ValidationError_ApiOveruse,
        ValidationError_DatabaseConnection_withParams3,
        ValidationError_DatabaseDoesNotContainNecessaryInfo,
        ValidationError_IdentifyInstalledProviderFailed,
        ValidationError_InvalidAPICredentials,
        ValidationError_InvalidDatabaseCredentials_withParam,
        ValidationError_IsNotDatabaseServer,
        ValidationError_ServerIsNotReachable_withParams3,
        ValidationError_UnableToConnectNecessaryAPI,
        ValidationError_UnableToGetCdrList,
        ValidationError_Unknown_withParam,
        ValidationError_UnsuccessfulValidationTitle,
        ValidationWarning_AppDuplicates_withParam,
        ValidationWarning_DBDuplicates_withParam,
        ValidationWarning_DuplicatesTitle,
        ValidationWarning_InputValidationFailed,
        ValidationWarning_ReValidate,
        ValidationWarning_WarningTitle,
        ValidationWarning_WindowsAuthEnabled_withParam
    }
}
