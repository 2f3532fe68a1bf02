/*
 * The three outcomes a service request can report: success, failure, access denied.
 */
namespace ValriRen.WCF.Utilities
{
    public enum ServiceResultType
    {
        RequestSuccess,
        RequestFailure,
        AccessDenied
    }
}
