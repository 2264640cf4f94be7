// Stand-in for Revit's API (RevitAPIUI.dll). Dialogs go to the console.
using System;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    /// <summary>
    /// Empty here, unlike Revit's class, which has members.
    /// </summary>
    public class UIControlledApplication { }

    public static class TaskDialog
    {
        public static void Show(string title, string message) => Console.WriteLine(title + "\n" + message);
    }
}
