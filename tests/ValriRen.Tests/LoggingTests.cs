/*
 * Checks the logging pipeline end to end, plus two helpers. Entries written through Log with a
 * LogFolderStructureWriter are read back by walking the reader's folder trees and parsing the
 * files found, filtered by a per-run key; the test polls until both logs show them. The other
 * tests run DataParsing rule lists against short strings and convert IP addresses and byte counts
 * to text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValriRen.NVR;
using ValriRen.NVR.Logging;
using ValriRen.NVR.LogReader;
using ValriRen.Utilities.Net.IPAddress;
using ValriRen.Utilities.StringManipulation;
using ValriRen.Utilities.StringManipulation.Parsing;
using Xunit;

namespace ValriRen.Tests
{
    public class LoggingTests
    {
        // L4; a message keeps the field separator it holds
        [Fact]
        public void ApplicationAndDebugEntriesAreWrittenAndReadBackFromTheFolderStructure()
        {
            // The writer is added to the static Log, so it stays registered for the rest of the
            // process; the Error type is enabled so the debug entry is written.
            Log.AddWriter(new LogFolderStructureWriter());
            Log.EnableLog(LoggingBase.LogActivityType.Error, true);
            // A fresh key per run separates these entries from any already in the log folders.
            string key = Guid.NewGuid().ToString("N");
            Log.WriteToApplicationLog("LoggingTests", key, "application | entry");
            Log.WriteToLog("LoggingTests", LoggingBase.LogActivityType.Error, key, "debug entry");

            LogFolderStructureReader reader = new LogFolderStructureReader();
            List<LoggingBase.LogActivity> app = new List<LoggingBase.LogActivity>(), debug = new List<LoggingBase.LogActivity>();
            // Polls every 100 ms for up to 50 rounds, about 5 seconds, until the application log
            // has an entry and the debug log has two.
            for (int i = 0; i < 50 && (app.Count == 0 || debug.Count < 2); i++)
            {
                Thread.Sleep(100);
                app = _Entries(reader, reader.GetApplicationLogFolderInfo(), key);
                debug = _Entries(reader, reader.GetDebugLogFolderInfo(), key);
            }

            Assert.Equal(new[] { "application | entry" }, app.Select(a => a.ActivityMessage));
            // The debug log is expected to hold the application entry as well as its own, and the
            // message keeps its " | " text intact.
            Assert.Equal(new[] { "application | entry", "debug entry" }, debug.Select(a => a.ActivityMessage).OrderBy(m => m));
            Assert.Equal("Error", debug.Single(a => a.ActivityMessage == "debug entry").ActivityType);
        }

        static List<LoggingBase.LogActivity> _Entries(LogFolderStructureReader reader, List<FolderInfo> roots, string key)
        {
            List<FileItem> files = new List<FileItem>();
            // A depth-first walk with an explicit stack: each folder's files are collected and its
            // subfolders pushed, so files at every depth are found.
            Stack<FolderInfo> stack = new Stack<FolderInfo>(roots);
            while (stack.Count > 0)
            {
                FolderInfo folder = stack.Pop();
                files.AddRange(folder.GetFiles());
                folder.GetFolders().ForEach(stack.Push);
            }
            // Hour folders are the fourth numbered level below the root: year, month, day, hour.
            Assert.All(files, f => Assert.Equal(DatePart.Minute, f.DateTimePartType));
            return reader.ReadParseLogFile(files).Where(a => a.ActivityKey == key).ToList();
        }

        [Fact]
        public void DataParsingAppliesItsRulesInOrder()
        {
            DataParsing parsing = new DataParsing();
            List<string> sent = new List<string>();
            // Records each trigger as text->Value2, to check which pieces fired and in what order.
            parsing.OnActionTrigger += (action, text, value1, value2) => sent.Add(text + "->" + value2);
            DataParsingCriteria[] rules =
            {
                new DataParsingCriteria { Enabled = true, ParseAction = DataParseActions.SplitAt, Value1 = "[:44]" },
                new DataParsingCriteria { Enabled = false, ParseAction = DataParseActions.AppendToEnd, Value1 = "!" },
                new DataParsingCriteria { Enabled = true, ParseAction = DataParseActions.ReplaceWith, Value1 = "b", Value2 = "B" },
                new DataParsingCriteria { Enabled = true, ParseAction = DataParseActions.IfContainsSend, Value1 = "B", Value2 = "alarm" },
            };

            // Worked through: the split cuts "ab,cd,bb" at its commas into ab, cd and bb. The
            // disabled append is skipped. ReplaceWith turns b into B, giving aB, cd and BB.
            // IfContainsSend then fires alarm for aB and BB but not for cd.
            ArrayList result = parsing.Parse(rules, "ab,cd,bb");

            Assert.Equal(new object[] { "aB", "cd", "BB" }, result.ToArray());
            Assert.Equal(new[] { "aB->alarm", "BB->alarm" }, sent);
            // An action is expected to round-trip through its display text.
            Assert.Equal(DataParseActions.ReplaceWith, parsing.GetParseAction(parsing.GetText(DataParseActions.ReplaceWith)));

            // A second split reaches every piece of the first
            DataParsingCriteria[] splits =
            {
                new DataParsingCriteria { Enabled = true, ParseAction = DataParseActions.SplitAt, Value1 = "[:44]" },
                new DataParsingCriteria { Enabled = true, ParseAction = DataParseActions.SplitAt, Value1 = ";" },
            };
            // The second rule splits each piece of the first: a;b and c;d become a, b, c and d.
            Assert.Equal(new object[] { "a", "b", "c", "d" }, parsing.Parse(splits, "a;b,c;d").ToArray());
            // An empty start marker ends the extraction
            DataParsingCriteria[] extract = { new DataParsingCriteria { Enabled = true, ParseAction = DataParseActions.ExtractWithEndWith, Value1 = "", Value2 = "x" } };
            // Its own thread, as the pool may be held by other tests
            Assert.True(Task.Factory.StartNew(() => parsing.Parse(extract, "xabc"), TaskCreationOptions.LongRunning).Wait(5000));
        }

        [Fact]
        public void IpAndSizeConversionsRoundTrip()
        {
            Assert.Equal("192.168.1.20", IpHelpers.ToIpString(IpHelpers.ParseIp("192.168.1.20")));
            Assert.Equal(0x7F000001, IpHelpers.IPToInt("127.0.0.1"));
            // 1572864 is 1.5 × 1048576, shown with two decimals as 1.50 MB.
            Assert.Equal("1.50 MB", (1572864L).FileSizeToString());
        }
    }
}
