/*
 * Tests the library's Categories lookup and LogFile's setup and line writing. Each LogFileTests
 * instance works in its own temporary folder, named with a fresh GUID, and deletes it in Dispose.
 * The log tests check both the file's contents after a normal setup and what happens after a setup
 * that fails.
 */
using System;
using System.IO;
using Ixdalio.WPF.Windows;
using Ixdalio.WPF.Windows.PluginSupport;
using Xunit;

// LogFile and Orb's address are static, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALE.Tests
{
    public class CategoriesTests
    {
        [Fact]
        public void FindByKeyIgnoresCaseAndGivesNullWhenAbsent()
        {
            Categories categories = new Categories();
            categories.Add(new Category { Key = "home" });
            categories.Add(new Category { Key = "music" });

            // Assert.Same checks for the very object added second, the "music" entry. "Music"
            // finds it, so the key match ignores case.
            Assert.Same(categories[1], categories.FindByKey("Music"));
            Assert.Null(categories.FindByKey("tv"));
        }
    }

    public class LogFileTests : IDisposable
    {
        readonly string _Folder = Path.Combine(Path.GetTempPath(), "ALE.Tests." + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // No path: logging is left off for the tests that follow.
            LogFile.Setup(null);
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void SetupEmptiesAnExistingLogAndLogLineWritesFunctionTextAndException()
        {
            string path = Path.Combine(_Folder, "logs", "ale.log");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The old text lets the test tell emptying an existing log apart from appending to it.
            File.WriteAllText(path, "old run\n");

            LogFile.Setup(path);
            Assert.Equal(string.Empty, File.ReadAllText(path));

            LogFile.LogLine("MainWindow::Load", "threw an exception", new InvalidOperationException("bad state"));
            string log = File.ReadAllText(path);
            Assert.Contains("MainWindow::Load threw an exception - bad state", log);
            Assert.Contains("Call Stack:", log);
        }

        [Fact]
        public void SetupOnAPathThatCannotBeCreatedTurnsLoggingOff()
        {
            string good = Path.Combine(_Folder, "good.log");
            Directory.CreateDirectory(_Folder);
            LogFile.Setup(good);
            // A file named "blocked" sits where the next setup needs a folder, so that setup
            // cannot create its path.
            File.WriteAllText(Path.Combine(_Folder, "blocked"), "a file, not a folder");

            LogFile.Setup(Path.Combine(_Folder, "blocked", "sub", "ale.log"));
            LogFile.LogLine("after failed setup");

            // good.log stays empty, so after the failed setup the line went neither to the earlier
            // log nor anywhere else.
            Assert.Equal(string.Empty, File.ReadAllText(good));
        }
    }
}
