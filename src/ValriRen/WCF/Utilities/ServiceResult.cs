/*
 * Extends the non-generic ServiceResult with a typed ResultData value produced by a call.
 */
namespace ValriRen.WCF.Utilities
{
    public class ServiceResult<U> : ServiceResult
    {
		public U ResultData { get; set; }
    }
}
