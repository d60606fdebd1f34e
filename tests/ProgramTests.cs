/*
 * Runs the built console program as a child process against the local storage emulator, then
 * checks the blobs in container buku and the logs the program writes. Each test instance gets its
 * own temporary working folder and a fresh id that prefixes every blob name it expects. Input
 * files are written into that folder before a run, and results are read back after the process
 * exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Azure.Storage.Blobs;
using Xunit;

namespace BuKuBlobConsoleApp1.Tests
{
    // Runs the built program against Azurite (started by npm test, with the container buku),
    // in a temporary folder that also holds its logs. Blob names start with a name of the test's own.
    public class ProgramTests
    {
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, which are prepended directly to blob
        /// names.
        /// </summary>
        private readonly string id = Guid.NewGuid().ToString("N");
        private readonly BlobContainerClient buku = new BlobContainerClient("UseDevelopmentStorage=true", "buku");

        private void Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "BuKuBlobConsoleApp1.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            start.Environment["AZURE_STORAGE_CONNECTION_STRING"] = "UseDevelopmentStorage=true";
            // Redirects the program's data home into the test folder, where LogPath expects the
            // logs to appear.
            start.Environment["XDG_DATA_HOME"] = Directory.CreateDirectory(Path.Combine(dir, "data")).FullName;
            using (Process process = Process.Start(start))
                process.WaitForExit();
        }

        private string LogPath(string name) =>
            Path.Combine(dir, @"data\Packages\33737AltaDexPrivateLi.BuKu_by28eyqcvpcxg\BuKuUtilitiesApp\BukuUpload\" + name);

        private string Local(string name, string content)
        {
            File.WriteAllText(Path.Combine(dir, name), content);
            return name;
        }

        private string Blob(string name)
        {
            BlobClient blob = buku.GetBlobClient(id + name);
            // Null stands for a missing blob, so tests can assert that an item was not uploaded.
            return blob.Exists() ? blob.DownloadContent().Value.Content.ToString() : null;
        }

        [Fact]
        public void UploadsEachItemAndLogsIt()
        {
            // Items are comma-separated, each as blob name, '#', then a local file name relative
            // to the working folder.
            Run($"{id}a.txt#{Local("one.txt", "one")},{id}b/c.txt#{Local("two.txt", "two")}");

            Assert.Equal("one", Blob("a.txt"));
            Assert.Equal("two", Blob("b/c.txt"));
            Assert.Contains("Command Received => " + id, File.ReadAllText(LogPath("log.txt")));
            Assert.Contains("File uploaded succesfully one.txt", File.ReadAllText(LogPath("upload.txt")));
            Assert.Contains("File uploaded succesfully two.txt", File.ReadAllText(LogPath("upload.txt")));
        }

        [Fact]
        public void JoinsSeveralArgumentsWithSpaces()
        {
            Directory.CreateDirectory(Path.Combine(dir, "docs"));
            // Local returns "docs/my file.txt", and splitting at the space passes "…#docs/my" and
            // "file.txt" as two arguments that must be rejoined into the real path.
            Run($"{id}sp/a.txt#docs/my", Local("docs/my file.txt", "spaced").Split(' ')[1]);

            Assert.Equal("spaced", Blob("sp/a.txt"));
            // A blob name starting with a space would mean the separator was added in front of the
            // first argument.
            Assert.False(buku.GetBlobClient(" " + id + "sp/a.txt").Exists());
        }

        [Fact]
        public void NoArgumentsOnlyAppendsToTheLog()
        {
            File.WriteAllText(LogPath("log.txt"), "earlier line\n");
            // The whole container is counted because a run with no arguments has no id prefix to
            // filter on.
            int blobs = buku.GetBlobs().Count();

            Run();

            Assert.Contains("earlier line", File.ReadAllText(LogPath("log.txt")));
            Assert.Contains("No Arguments received", File.ReadAllText(LogPath("log.txt")));
            Assert.Equal(blobs, buku.GetBlobs().Count());
        }

        [Fact]
        public void BadItemStopsTheRestAndMissingFileOnlyItself()
        {
            // "{id}bad" has no '#', so that error is expected to stop c.txt even though its file
            // exists.
            Run($"{id}a.txt#{Local("one.txt", "one")},{id}bad,{id}c.txt#one.txt");

            Assert.Contains("Exception =>", File.ReadAllText(LogPath("log.txt")));
            Assert.Equal("one", Blob("a.txt"));
            Assert.Null(Blob("c.txt"));

            // This run reuses one.txt from the first run, and only the item with the missing file
            // should fail.
            Run($"{id}d.txt#missing.txt,{id}e.txt#one.txt");

            Assert.Contains("Upload Blob Exception =>", File.ReadAllText(LogPath("upload.txt")));
            Assert.Null(Blob("d.txt"));
            Assert.Equal("one", Blob("e.txt"));
        }
    }
}
