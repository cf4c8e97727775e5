/*
 * Drives the capture-settings object through both event interfaces: it adds two AddInChanged
 * handlers and one CaptureSettingsModified handler, fires events, takes one handler away, fires
 * again, and after Release compares the counter heard to see whether any handler still ran. Every
 * handler increments the shared counter heard before it prints. The printed numbers therefore give
 * the order in which the handlers heard the events.
 */
using System;
using torneTec.Common.DeviceBaseObjectsLib;
using torneTec.Common.DeviceBaseObjectsLib.Stubs;

// A caller's part: handlers added and taken away through the _Event interfaces, as on the COM object.
var captureSettings = new CaptureSettingsComObject();
// The casts reach the explicit event implementations, which pass each += and -= to the provider
// for that interface.
var addInEvents = (_DsCaptureSettingsAddInEvents_Event)captureSettings;
var settingsEvents = (_DsCaptureSettingsEvents_Event)captureSettings;
var heard = 0;

_DsCaptureSettingsAddInEvents_AddInChangedEventHandler first = (raster, reason) => Console.WriteLine($"  first {++heard}:  heard AddInChanged: {raster}, {reason}");
_DsCaptureSettingsAddInEvents_AddInChangedEventHandler second = (raster, reason) => Console.WriteLine($"  second {++heard}: heard AddInChanged: {raster}, {reason}");
addInEvents.AddInChanged += first;
addInEvents.AddInChanged += second;
settingsEvents.CaptureSettingsModified += () => Console.WriteLine($"  settings {++heard}: heard CaptureSettingsModified");

Console.WriteLine("Firing Raster1 created, Raster2 modified, and a settings change:");
captureSettings.FireAddInChanged("Raster1", ChangedReasonsTypes.item_Created);
captureSettings.FireAddInChanged("Raster2", ChangedReasonsTypes.item_Modified);
captureSettings.FireCaptureSettingsModified();

addInEvents.AddInChanged -= first;
Console.WriteLine("Handler first taken away; firing Raster3 deleted:");
captureSettings.FireAddInChanged("Raster3", ChangedReasonsTypes.item_Deleted);

captureSettings.Release();
var heardBeforeRelease = heard;
Console.WriteLine("Object released; firing Raster4 deleted all and a settings change:");
captureSettings.FireAddInChanged("Raster4", ChangedReasonsTypes.item_DeletedAll);
captureSettings.FireCaptureSettingsModified();
Console.WriteLine(heard == heardBeforeRelease ? "  no handler heard them" : "  a handler still heard them");
