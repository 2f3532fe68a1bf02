namespace ValriRen.NVR.UI.InternalScheduler
{
    /// <summary>
    /// Where a schedule is. Started is first: a TriggerOn never set fires once per start.
    /// </summary>
    public enum ScheduleStateSwitch
    {
        Started,
        Running,
        Ended
    }
}
