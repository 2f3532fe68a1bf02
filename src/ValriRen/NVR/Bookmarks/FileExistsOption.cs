/*
 * Four named choices, valued 0 to 3 in declaration order, so default(FileExistsOption) is Cancel.
 */
namespace ValriRen.NVR.Bookmarks
{
    public enum FileExistsOption
    {
        Cancel,
        Overwrite,
        CreateNew,
        DownloadExisting
    }
}
