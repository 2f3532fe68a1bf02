namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// What the user window does with the account in the form.
    /// </summary>
    public enum EditMode
    {
        Add,
        Update,
        Delete
    }
}
