/*
 * Exercises file copying, directory and infection checks, mutex and process detection, OS queries
 * and small formatting helpers. Files live in TempFolder instances, which are removed on dispose.
 * Paths are written with a %TempFolder% placeholder and mixed separators, which the functions are
 * expected to resolve to the real temp directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Belrabex.Utilities.Tests
{
    public class SystemFunctionsTests
    {
        [Fact]
        public void SystemChecksFindFilesFoldersMutexesAndProcesses()
        {
            using (var source = new TempFolder())
            using (var target = new TempFolder())
            {
                var name = Path.GetFileName(source.Path);
                source.File("a.txt", "abc");
                Directory.CreateDirectory(Path.Combine(source.Path, "sub"));
                File.WriteAllText(Path.Combine(source.Path, "sub", "b.txt"), "b");
                // The copy is recursive: the file inside "sub" reaches the target.
                SystemFunctions.CopyFilesRecursively(new DirectoryInfo(source.Path), new DirectoryInfo(target.Path));
                Assert.Equal("b", File.ReadAllText(Path.Combine(target.Path, "sub", "b.txt")));
                Assert.True(SystemFunctions.CheckDirectory(target.Path));
                Assert.False(SystemFunctions.CheckDirectory(Path.Combine(target.Path, "missing")));

                string location;
                // The placeholder plus a forward-slash tail resolves to the real file, and that
                // full path is returned as the location.
                Assert.True(SystemFunctions.CheckInfection(@"%TempFolder%\" + name + "/a.txt", "", out location));
                Assert.Equal(Path.Combine(source.Path, "a.txt"), location);
                Assert.False(SystemFunctions.CheckInfection(@"%TempFolder%\" + name + "/missing.txt", "", out location));
                // On a miss, the location is an empty string rather than null.
                Assert.Equal(string.Empty, location);
            }

            var mutexName = "belrabex-test-" + Guid.NewGuid().ToString("N");
            string mutexLocation;
            // A fresh GUID-based name is absent until the Mutex is created. Once created, it is
            // found and reported with a "Mutex name: " prefix.
            Assert.False(SystemFunctions.CheckMutex(mutexName, out mutexLocation));
            using (new Mutex(false, mutexName))
            {
                Assert.True(SystemFunctions.CheckMutex(mutexName, out mutexLocation));
                Assert.Equal("Mutex name: " + mutexName, mutexLocation);
            }

            Assert.False(string.IsNullOrEmpty(SystemFunctions.GetLoggedUser()));
            // "all" accepts any OS, while a specific name that differs from the running system
            // fails.
            Assert.True(SystemFunctions.CheckOS("all", "all", "0"));
            Assert.False(SystemFunctions.CheckOS("Windows 95", "all", "0"));
            Assert.Equal("0", SystemFunctions.GetOSServicePack());
            // Each word gets an initial capital, and letters that are already uppercase stay as
            // they are.
            Assert.Equal("Gestor De FICHEIROS", SystemFunctions.NormalizeAppName("gestor de FICHEIROS"));

            // One row per folder, in list order, with a Name column. An empty input yields a table
            // without columns.
            var table = SystemFunctions.ConvertToDataTable(new List<KnownFolderID> { KnownFolderIds.Desktop, KnownFolderIds.Fonts });
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Fonts", table.Rows[1]["Name"]);
            Assert.Empty(SystemFunctions.ConvertToDataTable(new KnownFolderID[0]).Columns);
        }

        [Fact]
        public void ProcessesAreFoundAndKilledByName()
        {
            using (var folder = new TempFolder())
            {
                // A random name keeps IsProcessRunning and FindAndKillProcess from touching
                // unrelated processes. The program is a copy of the system sleep utility, kept
                // alive with a 30-second argument.
                var name = "bx" + new Random().Next(100000, 999999);
                var program = Path.Combine(folder.Path, name);
                File.Copy("/bin/sleep", program);
                using (var process = Process.Start(new ProcessStartInfo(program, "30") { UseShellExecute = false }))
                {
                    Assert.True(SystemFunctions.IsProcessRunning(name));
                    // A kill reports true, WaitForExit confirms the exit, and a second attempt
                    // finds nothing and returns false.
                    Assert.True(SystemFunctions.FindAndKillProcess(name));
                    Assert.True(process.WaitForExit(5000));
                    Assert.False(SystemFunctions.FindAndKillProcess(name));
                }
            }
        }

        [Fact]
        public void ChecksumsAndToolTipsFollowTheirRules()
        {
            using (var folder = new TempFolder())
            {
                var name = Path.GetFileName(folder.Path) + "/tool.bin";
                folder.File("tool.bin", "abc");
                // The checksum comparison ignores case, while a wrong checksum or a missing file
                // gives false.
                Assert.True(SystemFunctions.CheckBinaries(@"%TempFolder%\" + name, "900150983CD24FB0D6963F7D28E17F72", null));
                Assert.True(SystemFunctions.CheckBinaries(@"%TempFolder%\" + name, "900150983cd24fb0d6963f7d28e17f72", null));
                Assert.False(SystemFunctions.CheckBinaries(@"%TempFolder%\" + name, "00000000000000000000000000000000", null));
                Assert.False(SystemFunctions.CheckBinaries(@"%TempFolder%\missing.bin", "900150983CD24FB0D6963F7D28E17F72", null));
            }

            // Each word is emitted followed by a space. A newline comes after the word that pushes
            // the line past the limit, so the first line holds 40+1+40+1 = 82 characters and there
            // is no newline after the last line.
            var words = string.Join(" ", new string('a', 40), new string('b', 40), new string('c', 10));
            var lines = SystemFunctions.SplitToolTipText(words).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(new[] { new string('a', 40) + " " + new string('b', 40) + " ", new string('c', 10) + " " }, lines);
            Assert.Equal("short text ", SystemFunctions.SplitToolTipText("short text"));
        }
    }
}
