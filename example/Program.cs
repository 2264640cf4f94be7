/*
 * Runs the loader's startup then shutdown against an empty application, printing both results.
 */
using System;
using Autodesk.Revit.UI;
using JCLoader;

var application = new UIControlledApplication();
var loader = new Loader();
Console.WriteLine(loader.OnStartup(application));
Console.WriteLine(loader.OnShutdown(application));
