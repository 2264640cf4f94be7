using Autodesk.Revit.UI;
using JCLoader;
using System;
using System.IO;
using Xunit;

namespace JCLoader.Tests
{
    public class LoaderTests
    {
        private static readonly string PluginDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalleBex", "plugin");

        private readonly StringWriter _console = new();
        private readonly UIControlledApplication _revit = new();
        private readonly Loader _loader = new();

        public LoaderTests()
        {
            if (Directory.Exists(PluginDir)) Directory.Delete(PluginDir, true);
            Console.SetOut(_console);
        }

        [Fact]
        public void WithoutServerOrCachedPluginStartupFails()
        {
            Assert.Equal(Result.Failed, _loader.OnStartup(_revit));
            Assert.Contains("Não foi possível baixar o plugin", _console.ToString());
            Assert.Equal(Result.Succeeded, _loader.OnShutdown(_revit));
        }
    }
}
