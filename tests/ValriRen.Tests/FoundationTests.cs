/*
 * Covers settings storage and chunked file copying. ConfigurationStorage writes and reloads typed
 * keys in a given folder and is expected to still find a key after its main file is broken.
 * ApplicationConfigurationStorage and SystemStorage keep settings in files that a plain
 * ConfigurationStorage or a copy can restore. BinaryFile copies while reporting progress to a
 * handler that can cancel through a ref flag or a Cancel call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRen.NVR;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities;
using ValriRen.Utilities.StringManipulation;
using Xunit;

namespace ValriRen.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void ConfigurationStorage_SavesAndReloadsKeys_AndFallsBackToBackup()
        {
            string folder = TestFolders.NewFolder();
            // AutoSave makes each Set call reach the file, so a second instance in the same folder
            // sees the key with no explicit save.
            ConfigurationStorage cs = new ConfigurationStorage { AllUsers = true, ApplicationName = "APP", Filename = "t.cfg", AutoSave = true, BackupOnSave = true };
            cs.SetFolderName(folder);
            Assert.True(cs.SetPrivateEx("dt", new Dictionary<int, int> { { 1, 2 } }));
            cs.SetPrivate("System", "second");

            ConfigurationStorage again = new ConfigurationStorage { ApplicationName = "APP", Filename = "t.cfg" };
            again.SetFolderName(folder);
            Assert.Equal(2, again.GetPrivate<Dictionary<int, int>>("dt", null)[1]);
            // A key read as a type it was not stored as comes back as the given default, null
            // here.
            Assert.Null(again.GetPrivate<string>("dt", null));

            // The main file is overwritten with text that is not a valid store, then reloaded. dt
            // is still expected to be found, which the test name puts down to the backup written
            // on save.
            File.WriteAllText(Path.Combine(again.GetFolderName(), "t.cfg"), "broken");
            again.SetFolderName(folder);
            Assert.True(again.Exists("dt"));
        }

        enum Section { Display }

        // L27: a setting stored through ApplicationConfigurationStorage is in SystemStorage's file, read anew.
        [Fact]
        public void ApplicationConfigurationStorage_SettingIsThereAfterAReload()
        {
            ApplicationConfigurationStorage<Section> settings = new ApplicationConfigurationStorage<Section>();
            settings.Set(Section.Display, "columns", 4);
            settings.Commit();

            // A plain reader on application.cfg in the settings object's folder; each enum section
            // is expected under its name as a BasicPropertyBag.
            ConfigurationStorage reloaded = new ConfigurationStorage { AllUsers = true, Filename = "application.cfg" };
            reloaded.SetFolderName(settings.GetFolderName());
            Assert.True(reloaded.Load());
            Assert.Equal(4, reloaded.GetPrivate<BasicPropertyBag>("Display", null).Get<int>("columns", 0));
            Assert.Equal(4, settings.Get<int>(Section.Display, "columns", 0));

            // A copy put back as the current settings is what is read from then on
            string copy = Path.Combine(TestFolders.NewFolder(), "copy.cfg");
            SystemStorage.SetPrivate("restored", 1);
            SystemStorage.Commit();
            // The copy holds restored = 1. After 2 is committed, CopyToCurrent puts the copy back,
            // and the value read is 1 again.
            Assert.True(SystemStorage.CopyTo(copy));
            SystemStorage.SetPrivate("restored", 2);
            SystemStorage.Commit();
            Assert.True(SystemStorage.CopyToCurrent(copy));
            Assert.Equal(1, SystemStorage.GetPrivate<int>("restored", 0));
        }

        [Fact]
        public void BinaryFile_CopiesInChunksWithProgressAndStopsOnCancel()
        {
            string folder = TestFolders.NewFolder();
            string source = Path.Combine(folder, "a.bin"), target = Path.Combine(folder, "b.bin");
            byte[] data = new byte[200000];
            new Random(1).NextBytes(data);
            File.WriteAllBytes(source, data);
            List<int> percents = new List<int>();
            ValriRen.Utilities.File.BinaryFile copier = new ValriRen.Utilities.File.BinaryFile();
            // Every progress call records its percent; the last one must be 100 once the copy is
            // done.
            copier.CopyProgress += (int percent, long size, long copied, byte[] buffer, ref bool cancel) => percents.Add(percent);

            Assert.True(copier.CopyFile(source, target, true));
            Assert.Equal(data, File.ReadAllBytes(target));
            Assert.Equal(100, percents[percents.Count - 1]);

            // A handler that cancels stops the copy after its first chunk, and the copy reports failure.
            ValriRen.Utilities.File.BinaryFile cancelled = new ValriRen.Utilities.File.BinaryFile();
            cancelled.CopyProgress += (int percent, long size, long copied, byte[] buffer, ref bool cancel) => cancel = true;
            Assert.False(cancelled.CopyFile(source, Path.Combine(folder, "c.bin"), true));
            // Only part of the 200000 bytes reaches c.bin before the cancel takes effect.
            Assert.True(new FileInfo(Path.Combine(folder, "c.bin")).Length < data.Length);
            // A Cancel during one copy leaves the next copy on the same object whole
            bool stop = true;
            ValriRen.Utilities.File.BinaryFile reused = new ValriRen.Utilities.File.BinaryFile();
            // stop lets only the first callback call Cancel, so the first copy fails and the
            // second on the same object runs to the end. This shows that the cancel does not carry
            // over to the next copy.
            reused.CopyProgress += (int percent, long size, long copied, byte[] buffer, ref bool cancel) => { if (stop) reused.Cancel(); stop = false; };
            Assert.False(reused.CopyFile(source, target, true));
            Assert.True(reused.CopyFile(source, target, true));
            // An empty source is copied to an empty target
            File.WriteAllBytes(source, new byte[0]);
            Assert.True(reused.CopyFile(source, Path.Combine(folder, "d.bin"), true));
            Assert.Empty(File.ReadAllBytes(Path.Combine(folder, "d.bin")));
            // 200000 / 1024 is about 195.3, shown as 195 KB.
            Assert.Equal("195 KB", ((long)data.Length).FileSizeToString());
        }
    }
}
