// Stand-in for the PlugInJC plugin.
using Autodesk.Revit.UI;
using System;

namespace PlugInJC
{
    public class App : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application) => Write("PlugInJC started");

        public Result OnShutdown(UIControlledApplication application) => Write("PlugInJC stopped");

        private static Result Write(string line)
        {
            Console.WriteLine(line);
            return Result.Succeeded;
        }
    }
}
