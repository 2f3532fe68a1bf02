/*
 * Declares CommonEnums, a class with no members.
 */
namespace ValriRen.NVR.UI.PTZ.RS485Protocols
{
    public class CommonEnums
    {
    }
}
