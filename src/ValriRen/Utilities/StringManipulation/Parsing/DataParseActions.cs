namespace ValriRen.Utilities.StringManipulation.Parsing
{
    /// <summary>
    /// The order is the list order DataParsing.GetParseAction casts back from.
    /// </summary>
    public enum DataParseActions
    {
        Undefined,
        SplitAt,
        ReplaceWith,
        IfContainsSend,
        InsertAtBeginning,
        AppendToEnd,
        ExtractWithEndWith,
        ExtractWithEndWithLength,
        InsertAtPosition,
        ExtraxtAtPositionEndWithLength
    }

    /// <summary>
    /// Raised for an IfContainsSend match: the action, the matched text and the rule's two values.
    /// </summary>
    public delegate void OnActionTriggerDelegate(DataParseActions action, string text, string value1, string value2);
}
