/*
 * Tests the loader's startup and shutdown against a local HTTP server and a plugin folder under
 * the user's application data. Each test starts with that folder deleted, sets the version URL
 * environment variable to the local server, and captures console output to check messages. The
 * cases are: no server and no cache, a download that installs version 2.0 and is reused without a
 * second zip request, and offline loading of a DLL already in the folder.
 */
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace JCLoader.Tests
{
    public class LoaderTests
    {
        private const string Server = "http://127.0.0.1:8766/";

        private static readonly string PluginDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalleBex", "plugin");

        private readonly StringWriter _console = new();
        private readonly UIControlledApplication _revit = new();
        private readonly Loader _loader = new();

        /// <summary>
        /// xUnit creates a new instance for each test, so this reset runs before every test.
        /// </summary>
        public LoaderTests()
        {
            if (Directory.Exists(PluginDir)) Directory.Delete(PluginDir, true);
            Environment.SetEnvironmentVariable("JCLOADER_API", Server + "api/version");
            Console.SetOut(_console);
        }

        [Fact]
        public void WithoutServerOrCachedPluginStartupFails()
        {
            Assert.Equal(Result.Failed, _loader.OnStartup(_revit));
            Assert.Contains("Não foi possível baixar o plugin", _console.ToString());
            Assert.Equal(Result.Succeeded, _loader.OnShutdown(_revit));
        }

        [Fact]
        public void UpdatesPluginAndHandsItStartAndStop()
        {
            var zip = new MemoryStream();
            // Passing true leaves the memory stream open after the archive is disposed, and
            // disposing the archive is what finishes the zip data.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                archive.CreateEntryFromFile(Path.Combine(AppContext.BaseDirectory, "PlugInJC.dll"), "PlugInJC.dll");
            var json = Encoding.UTF8.GetBytes($"{{\"version\": \"2.0\", \"url\": \"{Server}PlugInJC.zip\"}}");
            var zipRequests = 0;
            using var server = new HttpListener();
            server.Prefixes.Add(Server);
            server.Start();
            // Paths ending in .zip get the archive and every other path gets the JSON. Counting
            // the zip requests lets the final assertion confirm that the second startup did not
            // download again.
            Task.Run(() =>
            {
                while (true)
                {
                    var context = server.GetContext();
                    var isZip = context.Request.RawUrl!.EndsWith(".zip");
                    if (isZip) zipRequests++;
                    context.Response.OutputStream.Write(isZip ? zip.ToArray() : json);
                    context.Response.Close();
                }
            });

            Assert.Equal(Result.Succeeded, _loader.OnStartup(_revit));
            Assert.Equal("2.0", File.ReadAllText(Path.Combine(PluginDir, "version.txt")));
            Assert.Contains("PlugInJC started", _console.ToString());
            Assert.Equal(Result.Succeeded, _loader.OnShutdown(_revit));
            Assert.Contains("PlugInJC stopped", _console.ToString());

            // This fresh loader finds version.txt already at 2.0, and zipRequests stays at 1.
            Assert.Equal(Result.Succeeded, new Loader().OnStartup(_revit));
            Assert.Equal(1, zipRequests);
        }

        /// <summary>
        /// The second case copies the loader's own DLL under the plugin's file name, so a file
        /// exists but the class lookup fails.
        /// </summary>
        [Theory]
        [InlineData("PlugInJC.dll", Result.Succeeded, "PlugInJC started")]
        [InlineData("JCLoader.dll", Result.Failed, "Classe PlugInJC.App não encontrada.")]
        public void OfflineLoadsCachedPlugin(string cached, Result expected, string output)
        {
            Directory.CreateDirectory(PluginDir);
            File.Copy(Path.Combine(AppContext.BaseDirectory, cached), Path.Combine(PluginDir, "PlugInJC.dll"));
            Assert.Equal(expected, _loader.OnStartup(_revit));
            Assert.Contains(output, _console.ToString());
        }
    }
}
