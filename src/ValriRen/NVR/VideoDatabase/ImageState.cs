/*
 * Outcome of a search image read: data, error, or past the end.
 */
namespace ValriRen.NVR.Networking
{
    public enum ImageState
    {
        ImageData,
        Error,
        AttemptToReadPastEndOfSearch
    }
}
