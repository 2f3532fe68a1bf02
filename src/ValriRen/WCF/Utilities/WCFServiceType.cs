namespace ValriRen.WCF.Utilities
{
    /// <summary>
    /// REST is WebHttpBinding over http, NetTcp is NetTcpBinding, InterProcess is a named pipe.
    /// </summary>
    public enum WCFServiceType
    {
        REST,
        NetTcp,
        InterProcess
    }
}
