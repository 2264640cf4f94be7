// Stand-in for Revit's API (RevitAPIUI.dll): only what JCLoader and the PlugInJC stand-in call.
using System;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class UIControlledApplication { }

    public static class TaskDialog
    {
        // Revit shows a dialog; the stand-in writes it to the console.
        public static void Show(string title, string message) => Console.WriteLine(title + "\n" + message);
    }
}
