/*
 * Holds one step for DataParsing.Parse: the action to run, whether it runs, and two string
 * operands whose meaning depends on the action, such as a separator, a search text and its
 * replacement, or a 1-based position and a length.
 */
namespace ValriRen.Utilities.StringManipulation.Parsing
{
    public class DataParsingCriteria
    {
        bool _Enabled;
        DataParseActions _ParseAction;

        string _Value1;
        string _Value2;

        public string Value2
        {
            get { return _Value2; }
            set { _Value2 = value; }
        }

        public string Value1
        {
            get { return _Value1; }
            set { _Value1 = value; }
        }

        public DataParseActions ParseAction
        {
            get { return _ParseAction; }
            set { _ParseAction = value; }
        }

        public bool Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        public DataParsingCriteria()
        {

        }
    }
}
