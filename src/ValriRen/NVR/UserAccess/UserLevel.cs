/*
 * Three user levels; an uninitialised UserLevel is Standard.
 */
namespace ValriRen.NVR.UserAccess
{
    public enum UserLevel
    {
        Standard,
        Disabled,
        Administrator
    }
}
