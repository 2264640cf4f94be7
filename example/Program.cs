using System;
using Autodesk.Revit.UI;
using JCLoader;

// Does Revit's part: starts the add-in, then stops it.
var application = new UIControlledApplication();
var loader = new Loader();
Console.WriteLine(loader.OnStartup(application));
Console.WriteLine(loader.OnShutdown(application));
