namespace RalriNia.GatewayAgent.GatewayAgentLIB
{
    /// <summary>
    /// The commands a transaction can carry
    /// </summary>
    public enum enmJobType
    {
        GetVersionInfo,
        AddJob,
        UpdateJob,
        DeleteJob,
        GetData,
        Sync,
        GetAgentVersion2
    }
}
