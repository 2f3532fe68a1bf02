/*
 * Runs a caller-supplied list of DataParsingCriteria over a string and returns the pieces left at
 * the end. It treats the text as a list of pieces, and each enabled criterion rewrites, splits,
 * extracts from or reports on every piece in turn. Parse ties this together: for each piece it
 * expands [:nn] character codes in the criterion's operands, then dispatches to a private Action_
 * helper. For the extract actions it also records the text before and after the matches in two
 * instance fields that persist between calls. Pieces that match the send action are passed out
 * through the OnActionTrigger event and are not changed. The static members check characters for
 * text input and paths, and the Utilities region maps actions to and from display text.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;

namespace ValriRen.Utilities.StringManipulation.Parsing
{
    public class DataParsing
    {
        /// <summary>
        /// Raised by Parse for an IfContainsSend criterion when a piece contains Value1, with the
        /// action, the piece and both expanded operands; nothing is raised when no handler is
        /// attached.
        /// </summary>
        public event OnActionTriggerDelegate OnActionTrigger;

        /// <summary>
        /// Text found before the first extract match. Parse writes it only while it is empty, so it
        /// keeps the first value across pieces and across Parse calls until it is reset through
        /// BalancePreceedingAnExtract.
        /// </summary>
        string _BalancePreceedingAnExtract = string.Empty;
        /// <summary>
        /// Text left after the extract matches, filled under the same only-while-empty rule as the
        /// preceding balance.
        /// </summary>
        string _BalanceProceedingAnExtract = string.Empty;

        public string BalanceProceedingAnExtract
        {
            get { return _BalanceProceedingAnExtract; }
            set { _BalanceProceedingAnExtract = value; }
        }

        public string BalancePreceedingAnExtract
        {
            get { return _BalancePreceedingAnExtract; }
            set { _BalancePreceedingAnExtract = value; }
        }

        #region Static Utilities
        /// <summary>
        /// True when no character falls outside a-z, A-Z and 0-9, so only ASCII letters and digits
        /// pass; an empty string returns true, and a null string makes IsMatch throw.
        /// </summary>
        public static bool IsAlphaNumeric(string text)
        {
            Regex r_check = new Regex("[^a-zA-Z0-9]");
            bool result = r_check.IsMatch(text) == false;
            return result;
        }

        /// <summary>
        /// Builds one string from the platform's invalid path and file name characters, then stops
        /// at the first character of text found in it; null or empty text returns false.
        /// </summary>
        public static bool HasRestrictedPathAndFilenameCharacters(string text)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(text))
            {
                char[] badchars = System.IO.Path.GetInvalidPathChars();
                string badCharString = string.Empty;

                for (int i = 0; i < badchars.Length; i++)
                {
                    badCharString += badchars[i].ToString();
                }

                badchars = System.IO.Path.GetInvalidFileNameChars();
                for (int i = 0; i < badchars.Length; i++)
                {
                    badCharString += badchars[i].ToString();
                }

                for (int i = 0; i < text.Length; i++)
                {
                    if (badCharString.Contains(text[i].ToString()))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a key-press handled flag, where true rejects the key. Letters, digits (Unicode,
        /// through char.IsLetterOrDigit) and control keys pass, and once the TextBox holds
        /// max_length characters only control keys such as backspace pass. Example with max_length
        /// 8: at TextLength 8 the test 8 &gt; 7 holds, so 'a' is rejected. sender must be a TextBox
        /// or the cast throws.
        /// </summary>
        public static bool RestrictUserPassTextboxCharacters(object sender, char keychar, int max_length)
        {
            bool handled = true;

            if (char.IsLetterOrDigit(keychar) || char.IsControl(keychar))
            {
                handled = false;
            }
            else
            {
                handled = true;
            }

            System.Windows.Forms.TextBox txtbox = (System.Windows.Forms.TextBox)sender;

            if (txtbox.TextLength > max_length - 1)
            {

                if (!char.IsControl(keychar))
                {
                    handled = true;
                }
            }

            return handled;
        }

        /// <summary>
        /// Same rule as RestrictUserPassTextboxCharacters, but the current length is passed in
        /// instead of being read from a TextBox.
        /// </summary>
        public static bool RestrictUserPassCharacters(int current_length, char keychar, int max_length)
        {
            bool handled = true;

            if (char.IsLetterOrDigit(keychar) || char.IsControl(keychar))
            {
                handled = false;
            }
            else
            {
                handled = true;
            }

            if (current_length > max_length - 1)
            {

                if (!char.IsControl(keychar))
                {
                    handled = true;
                }
            }

            return handled;
        }

        #endregion Static Utilities

        #region Parsing

        /// <summary>
        /// Starts with the whole input as the only piece and applies each enabled criterion, in
        /// array order, to every piece present while it runs; a null or empty criteria array
        /// returns an empty list, not the input. The split and extract actions change the list's
        /// length while it is being walked, so each of those cases adjusts str_list_index so that
        /// the loop's increment lands on the intended next piece.
        /// </summary>
        public ArrayList Parse(DataParsingCriteria[] criteria, string string_to_parse)
        {
            ArrayList str_list = new ArrayList();
            int criteria_length = 0;

            if (criteria != null)
            {
                criteria_length = criteria.Length;
            }

            if (criteria_length > 0)
            {
                str_list.Add(string_to_parse);

                for (int criteria_index = 0; criteria_index < criteria_length; criteria_index++)
                {
                    DataParseActions action = criteria[criteria_index].ParseAction;
                    if (criteria[criteria_index].Enabled)
                    {
                        for (int str_list_index = 0; str_list_index < str_list.Count; str_list_index++)
                        {
                            string value1 = string.Empty;
                            string value2 = string.Empty;
                            // Operands are expanded for each piece, so a code such as [:44]
                            // becomes the character with that decimal value before the action sees
                            // it; null or empty operands stay empty.
                            if (!string.IsNullOrEmpty(criteria[criteria_index].Value1))
                            {
                                value1 = ReplaceAllSpecialValues(criteria[criteria_index].Value1);
                            }
                            if (!string.IsNullOrEmpty(criteria[criteria_index].Value2))
                            {
                                value2 = ReplaceAllSpecialValues(criteria[criteria_index].Value2);
                            }
                            switch (action)
                            {
                                case DataParseActions.SplitAt:
                                    
                                    // A piece without the separator comes back as a single empty
                                    // entry and is dropped. The index steps back so that the piece
                                    // moving into this slot is visited next.
                                    string[] parsed = Action_SplitAt((string)str_list[str_list_index], value1);
                                    if(parsed.Length == 1 && parsed[0] == string.Empty)
                                    {
                                        str_list.RemoveAt(str_list_index);
                                        str_list_index--;
                                    }
                                    
                                    int additional_count = 0;
                                    // The piece is replaced by its parts in place. Example:
                                    // ["a,b"] split at "," becomes ["a","b"]; the index goes 0,
                                    // then -1, then +2 to 1, and the loop increment moves past
                                    // both parts, so this criterion does not split them again.
                                    if (parsed.Length > 1)
                                    {
                                        str_list.RemoveAt(str_list_index);
                                        for (additional_count = 0; additional_count < parsed.Length; additional_count++)
                                        {
                                            str_list.Insert(str_list_index + additional_count, parsed[additional_count]);
                                        }
                                        str_list_index--;
                                    }
                                    //Index to the last element that is added due to the split or continue on the next
                                    str_list_index += additional_count;

                                    break;
                                case DataParseActions.ReplaceWith:
                                    str_list[str_list_index] = Action_ReplaceWith((string)str_list[str_list_index], value1, value2);
                                    break;
                                case DataParseActions.IfContainsSend:
                                    // The piece is left unchanged; a match only raises
                                    // OnActionTrigger.
                                    if (((string)str_list[str_list_index]).Contains(value1))
                                    {
                                        if (OnActionTrigger != null)
                                        {
                                            OnActionTrigger(criteria[criteria_index].ParseAction, (string)str_list[str_list_index], value1, value2);
                                        }
                                    }
                                    break;
                                case DataParseActions.InsertAtBeginning:
                                    str_list[str_list_index] = value1 + str_list[str_list_index];
                                    break;
                                case DataParseActions.AppendToEnd:
                                    str_list[str_list_index] = str_list[str_list_index] + value1;
                                    break;
                                case DataParseActions.ExtractWithEndWith:
                                    // The piece is removed, and only the entries from slot 3 on
                                    // are inserted at its position. The remainder in slot 0 does
                                    // not return to the list, and slots 1 and 2 only feed the
                                    // balance fields.
                                    parsed = Action_ExtractWithEndWith((string)str_list[str_list_index], value1, value2);
                                    str_list.RemoveAt(str_list_index);

                                    //Parsed array should contain a minimum of 3 entries
                                    //0 - Future Parse Criteria String
                                    //1 - String Parsed before the extract
                                    //2 - String Parsed after the extract
                                    _BalancePreceedingAnExtract = string.IsNullOrEmpty(_BalancePreceedingAnExtract) ? parsed[1] : _BalancePreceedingAnExtract;
                                    _BalanceProceedingAnExtract = string.IsNullOrEmpty(_BalanceProceedingAnExtract) ? parsed[2] : _BalanceProceedingAnExtract;

                                    if (parsed.Length > 3)
                                    {
                                        for (additional_count = 3; additional_count < parsed.Length; additional_count++)
                                        {
                                            str_list.Insert(str_list_index + additional_count - 3, parsed[additional_count]);
                                        }
                                    }
                                    else
                                    {
                                        str_list_index--;   //Reparse the current position if no additional criteria exists
                                    }
                                    break;
                                case DataParseActions.ExtractWithEndWithLength:
                                    // Handled the same way as ExtractWithEndWith, with Value2 read
                                    // as a total character count instead of an end marker.
                                    parsed = Action_ExtractWithEndWithLength((string)str_list[str_list_index], value1, value2);
                                    str_list.RemoveAt(str_list_index);
                                    
                                    //Parsed array should contain a minimum of 3 entries
                                    //0 - Future Parse Criteria String
                                    //1 - String Parsed before the extract
                                    //2 - String Parsed after the extract
                                    _BalancePreceedingAnExtract = string.IsNullOrEmpty(_BalancePreceedingAnExtract) ? parsed[1] : _BalancePreceedingAnExtract;
                                    _BalanceProceedingAnExtract = string.IsNullOrEmpty(_BalanceProceedingAnExtract) ? parsed[2] : _BalanceProceedingAnExtract;

                                    if (parsed.Length > 3)
                                    {
                                        for (additional_count = 3; additional_count < parsed.Length; additional_count++)
                                        {
                                            str_list.Insert(str_list_index + additional_count - 3, parsed[additional_count]);
                                        }
                                    }
                                    else
                                    {
                                        str_list_index--;   //Reparse the current position if no additional criteria exists
                                    }
                                    break;
                                case DataParseActions.InsertAtPosition:
                                    str_list[str_list_index] = Action_InsertAtPosition((string)str_list[str_list_index], value1, value2);
                                    break;
                                case DataParseActions.ExtraxtAtPositionEndWithLength:
                                    str_list[str_list_index] = Action_ExtractAtPositionWithLength((string)str_list[str_list_index], value1, value2);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            return str_list;
        }

        /// <summary>
        /// Takes the first start_with and the next end_with after it, cuts out that span including
        /// both markers, and repeats on the text that follows. The result holds the final
        /// remainder, the text before the first match, the remainder again if any text was
        /// consumed, and then the matches. Example: "xx&lt;a&gt;yy&lt;b&gt;zz" with "&lt;" and
        /// "&gt;" gives ["zz", "xx", "zz", "&lt;a&gt;", "&lt;b&gt;"].
        /// </summary>
        private string[] Action_ExtractWithEndWith(string source_string, string start_with, string end_with)
        {
            string[] str_array;
            int start_with_int;
            int end_with_int;
            bool continue_to_find = true;
            string str_prepend = string.Empty;
            string str_append = string.Empty;
            string orig_string = source_string;
            ArrayList str_list = new ArrayList();

            while (source_string.Contains(start_with) && source_string.Contains(end_with) && continue_to_find)
            {
                start_with_int = source_string.IndexOf(start_with, 0);
                // The end marker is searched from one past the start, so its index is either after
                // the start or -1.
                end_with_int = source_string.IndexOf(end_with, start_with_int + 1);

                if (end_with_int > start_with_int)
                {
                    str_list.Add(source_string.Substring(start_with_int, end_with_int - start_with_int + end_with.Length));
                    end_with_int += end_with.Length;

                    // Only the text before the first match is kept.
                    if(start_with_int > 0 && string.IsNullOrEmpty(str_prepend))
                    {
                        str_prepend = source_string.Substring(0, start_with_int);
                    }
                }
                else
                {
                    // With no end marker after this start, the text skips past the start marker.
                    // Math.Max keeps an empty start_with moving at least one character, so the
                    // loop ends.
                    end_with_int = start_with_int + System.Math.Max(start_with.Length, 1); //Increment the string
                }

                source_string = source_string.Substring(end_with_int);
                
                if(string.IsNullOrEmpty(source_string))
                {
                    continue_to_find = false;
                }
            }

            if (!string.IsNullOrEmpty(source_string))
            {
                str_list.Insert(0, source_string);
            }
            else
            {
                str_list.Insert(0, string.Empty);
            }

            str_list.Insert(1, str_prepend);
            // Slot 2 repeats the remainder only if some text was consumed, including text skipped
            // past an unmatched start marker; otherwise it stays empty, so untouched input appears
            // only in slot 0.
            if (string.Compare(orig_string, source_string) != 0)
            {
                str_append = source_string;
            }
            str_list.Insert(2, str_append);

            str_array = new string[str_list.Count];
            str_list.CopyTo(str_array);

            return str_array;
        }

        /// <summary>
        /// Treats start_at_pos as 1-based and returns that many characters. It returns empty when
        /// the text is empty, either value is not an integer, the length is not positive, or the
        /// span runs past the end. Example: "ABCDEF" with "2" and "3" gives start 1 and "BCD".
        /// </summary>
        private string Action_ExtractAtPositionWithLength(string source_string, string start_at_pos, string end_with_length)
        {
            string result = string.Empty;

            if(!string.IsNullOrEmpty(source_string))
            {
                try
                {
                    int start_pos = Convert.ToInt32(start_at_pos) - 1;
                    int length = Convert.ToInt32(end_with_length);
                    if(start_pos > -1 && (length + start_pos) <= source_string.Length && length > 0)
                    {
                        result = source_string.Substring(start_pos, length);
                    }
                }
                catch(Exception ex)
                {

                }
            }

            return result;
        }

        /// <summary>
        /// Works like Action_ExtractWithEndWith, but each match is start_with plus the characters
        /// after it, up to extract_length in total, and the result uses the same slot layout.
        /// Example: "ab#123#456" with "#" and "4" gives ["", "ab", "", "#123", "#456"].
        /// </summary>
        private string[] Action_ExtractWithEndWithLength(string source_string, string start_with, string end_with_length)
        {
            string[] str_array;
            int start_with_int;
            bool continue_to_find = true;
            string str_prepend = string.Empty;
            string str_append = string.Empty;
            string orig_string = source_string;
            ArrayList str_list = new ArrayList();
            int extract_length = 0;

            try
            {
                extract_length = Convert.ToInt32(end_with_length);
            }
            catch(Exception ex)
            {
                // A length that is not an integer falls back to 1000000, so an extract only
                // happens when that many characters follow the marker.
                extract_length = 1000000;
            }

            while (source_string.Contains(start_with) && continue_to_find)
            {
                start_with_int = source_string.IndexOf(start_with, 0);
                // The loop ends at the first marker without enough characters after it, which
                // leaves that marker and all later text in the remainder; a zero or negative
                // length extracts nothing.
                if (extract_length > 0 && extract_length <= source_string.Length - start_with_int)
                {
                    str_list.Add(source_string.Substring(start_with_int, extract_length));

                    if (start_with_int > 0 && string.IsNullOrEmpty(str_prepend))
                    {
                        str_prepend = source_string.Substring(0, start_with_int);
                    }

                    source_string = source_string.Substring(start_with_int + extract_length);
                }
                else
                {
                    continue_to_find = false;
                }

                if (string.IsNullOrEmpty(source_string))
                {
                    continue_to_find = false;
                }
            }

            if (!string.IsNullOrEmpty(source_string))
            {
                str_list.Insert(0, source_string);
            }
            else
            {
                str_list.Insert(0, string.Empty);
            }

            str_list.Insert(1, str_prepend);
            if (string.Compare(orig_string, source_string) != 0)
            {
                str_append = source_string;
            }
            str_list.Insert(2, str_append);

            str_array = new string[str_list.Count];
            str_list.CopyTo(str_array);

            return str_array;
        }

        /// <summary>
        /// Splits on the whole separator string and drops empty parts. When the separator is
        /// absent, the single part equals the input and is replaced with an empty string, which
        /// Parse treats as removing the piece. Example: "a,,b" at "," gives ["a","b"].
        /// </summary>
        private string[] Action_SplitAt(string source_string, string seperator)
        {
            string[] sep = new string[1];
            sep[0] = seperator;
            string[] parsed = source_string.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            if (parsed.Length == 1 && string.Compare(parsed[0], source_string) == 0)
            {
                parsed[0] = string.Empty;
            }

            return parsed;
        }

        private string Action_ReplaceWith(string source_string, string string_to_find, string replace_with)
        {
            // An empty source or search text returns the source unchanged; an empty replacement is
            // turned into null, which string.Replace treats as deleting every match.
            if (!string.IsNullOrEmpty(source_string) && !string.IsNullOrEmpty(string_to_find))
            {
                if (string.IsNullOrEmpty(replace_with))
                {
                    replace_with = null;
                }
                source_string = source_string.Replace(string_to_find, replace_with);
            }

            return source_string;
        }

        /// <summary>
        /// Inserts insert_value before the 1-based position_value. Example: "ABCD" with "x" at "3"
        /// gives "ABxCD". The source is returned unchanged when it is empty, when the position is
        /// above its length, or when the value is not an integer or gives a negative index.
        /// </summary>
        private string Action_InsertAtPosition(string source_string, string insert_value, string position_value)
        {
            try
            {
                int position = Convert.ToInt32(position_value) - 1;
                if (!string.IsNullOrEmpty(source_string))
                {
                    if (position < source_string.Length)
                    {
                        source_string = source_string.Insert(position, insert_value);
                    }
                }
                
            }
            catch(Exception ex)
            {
            }

            return source_string;
        }
        #endregion Parsing

        #region Utilities

        /// <summary>
        /// Display text for each action, listed by GetParseActionTextList and searched by
        /// GetParseAction; any other value gives "Undefined".
        /// </summary>
        public string GetText(DataParseActions parse_actions)
        {
            string result = string.Empty;

            switch (parse_actions)
            {
                case DataParseActions.SplitAt:
                    result = "Split Data At Value1";
                    break;
                case DataParseActions.ReplaceWith:
                    result = "Replace Value1 with Value2";
                    break;
                case DataParseActions.IfContainsSend:
                    result = "If Data Contains Value1 Send to Port At Value2";
                    break;
                case DataParseActions.InsertAtBeginning:
                    result = "Insert Value1 at the beginning";
                    break;
                case DataParseActions.AppendToEnd:
                    result = "Append value1 at the end";
                    break;
                case DataParseActions.ExtractWithEndWith:
                    result = "Extract data starting with Value1 ending with Value2";
                    break;
                case DataParseActions.ExtractWithEndWithLength:
                    result = "Extract data starting at Value1 with a character count of Value2";
                    break;
                case DataParseActions.InsertAtPosition:
                    result = "Insert Value1 at a position count of Value2";
                    break;
                case DataParseActions.ExtraxtAtPositionEndWithLength:
                    result = "Extract data starting at a position of Value1 with a character count of Value2";
                    break;
                default:
                    result = "Undefined";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Keeps the position, in Enum.GetValues order, of the last action whose GetText contains
        /// the given text, then casts that position to DataParseActions; when nothing matches it
        /// returns Undefined.
        /// </summary>
        public DataParseActions GetParseAction(string parse_action_text)
        {
            Array values = System.Enum.GetValues(typeof(DataParseActions));
            int result = -1;

            int[] value_ints = new int[values.Length];
            values.CopyTo(value_ints, 0);
            for (int index = 0; index < value_ints.Length; index++)
            {
                if (GetText((DataParseActions)value_ints[index]).Contains(parse_action_text))
                {
                    result = index;
                }
            }

            DataParseActions retval = DataParseActions.Undefined;
            if (result > -1)
            {
                retval = (DataParseActions)result;
            }

            return retval;
        }

        /// <summary>
        /// One GetText entry per enum value, in the same Enum.GetValues order that GetParseAction
        /// walks.
        /// </summary>
        public string[] GetParseActionTextList()
        {
            Array values = System.Enum.GetValues(typeof(DataParseActions));

            string[] str_texts = new string[values.Length];
            for (int index = 0; index < values.Length; index++)
            {
                str_texts[index] = GetText((DataParseActions)values.GetValue(index));
            }

            return str_texts;
        }
        #endregion Utilities

        #region Special Meaning Utilities

        /// <summary>
        /// Replaces [:nn] codes one distinct code at a time until none remain. Example:
        /// "[:13][:10]" becomes a carriage return followed by a line feed. The equality check stops
        /// the loop when a code cannot be converted, because the text would otherwise never change.
        /// </summary>
        private string ReplaceAllSpecialValues(string source_string)
        {
            string ascii = GetSpecialAsciiValue(source_string);
            while (!string.IsNullOrEmpty(ascii))
            {
                string replaced = ReplaceSpecialAsciiValue(source_string, ascii);
                if (replaced == source_string)
                {
                    break;
                }
                source_string = replaced;
                ascii = GetSpecialAsciiValue(source_string);
            }
            return source_string;
        }

        /// <summary>
        /// Finds a string value to maintain a special ascii character [:xx] and returns the xx
        /// </summary>
        private string GetSpecialAsciiValue(string source_string)
        {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(source_string))
            {
                // Both searches start at the beginning of the text, so a ']' before the first '[:'
                // gives an empty result and no later code is expanded.
                int start_pos = source_string.IndexOf("[:");
                int end_pos = source_string.IndexOf("]");
                if (start_pos > -1 && end_pos > -1 && end_pos > start_pos)
                {
                    start_pos += "[:".Length;
                    int length = end_pos - start_pos;
                    result = source_string.Substring(start_pos, length);
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces every occurrence of the given code with the character of that decimal value. A
        /// code that is not an integer, or is outside the char range, throws inside the try, and
        /// the text comes back unchanged.
        /// </summary>
        private string ReplaceSpecialAsciiValue(string source_string, string ascii_value)
        {
            try
            {
                string value_to_replace = "[:" + ascii_value + "]";
                int int_value = Convert.ToInt32(ascii_value);
                string replace_with = Convert.ToChar(int_value).ToString();
                source_string = source_string.Replace(value_to_replace, replace_with);
            }
            catch (Exception ex)
            {
            }

            return source_string;
        }
        #endregion Special Meaning Utilities
    }

    /// <summary>
    /// Extension form of DataParsing.IsAlphaNumeric, so it can be called as text.IsAlphaNumeric().
    /// </summary>
    public static class DataParsingExtensions
    {
        public static bool IsAlphaNumeric(this string text)
        {
            return DataParsing.IsAlphaNumeric(text);
        }
    }
}
