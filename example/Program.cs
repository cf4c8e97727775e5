using System;
using torneTec.Common.DeviceBaseObjectsLib;
using torneTec.Common.DeviceBaseObjectsLib.Stubs;

// A caller's part: handlers added and taken away through the _Event interfaces, as on the COM object.
var captureSettings = new CaptureSettingsComObject();
var addInEvents = (_DsCaptureSettingsAddInEvents_Event)captureSettings;
var settingsEvents = (_DsCaptureSettingsEvents_Event)captureSettings;

_DsCaptureSettingsAddInEvents_AddInChangedEventHandler first = (raster, reason) => Console.WriteLine($"  first  heard AddInChanged: {raster}, {reason}");
_DsCaptureSettingsAddInEvents_AddInChangedEventHandler second = (raster, reason) => Console.WriteLine($"  second heard AddInChanged: {raster}, {reason}");
addInEvents.AddInChanged += first;
addInEvents.AddInChanged += second;
settingsEvents.CaptureSettingsModified += () => Console.WriteLine("  settings heard CaptureSettingsModified");

Console.WriteLine("Firing Raster1 created, Raster2 modified, and a settings change:");
captureSettings.FireAddInChanged("Raster1", ChangedReasonsTypes.item_Created);
captureSettings.FireAddInChanged("Raster2", ChangedReasonsTypes.item_Modified);
captureSettings.FireCaptureSettingsModified();

addInEvents.AddInChanged -= first;
Console.WriteLine("Handler first taken away; firing Raster3 deleted:");
captureSettings.FireAddInChanged("Raster3", ChangedReasonsTypes.item_Deleted);
