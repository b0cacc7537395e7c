// Stand-in for the device's launcher: starts the launcher activity of the app, as a tap on its
// icon does on the device.
using System.Reflection;

StandIn.Device.Launch(Assembly.Load("AceServe.Droid"));
