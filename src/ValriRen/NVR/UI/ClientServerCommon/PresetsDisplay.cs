namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// One PTZ preset as listed in a preset combo box.
    /// </summary>
    public class PresetsDisplay
    {
        public int PresetNumber { get; set; }
        public string PresetName { get; set; }
    }
}
