/*
 * Checks that handlers added through either event interface are called by the matching Fire method
 * in the order they were added, stop being called once they are taken away, and are no longer
 * called after Release. xUnit builds a new class instance for each test, so every test gets a
 * fresh object and an empty heard list. Each handler appends a name:raster:reason entry, so one
 * Assert.Equal checks both which handler heard and in what order.
 */
using System.Collections.Generic;
using torneTec.Common.DeviceBaseObjectsLib;
using torneTec.Common.DeviceBaseObjectsLib.Stubs;
using Xunit;

public class EventTests
{
    private readonly CaptureSettingsComObject captureSettings = new CaptureSettingsComObject();
    private readonly List<string> heard = new List<string>();

    private _DsCaptureSettingsAddInEvents_Event AddInEvents => captureSettings;

    private _DsCaptureSettingsEvents_Event SettingsEvents => captureSettings;

    /// <summary>
    /// Each call makes a new closure object, so handlers from two calls never compare equal, even
    /// with the same name. Removal therefore matches only the exact delegate that was added.
    /// </summary>
    private _DsCaptureSettingsAddInEvents_AddInChangedEventHandler AddInHandler(string name) =>
        (raster, reason) => heard.Add($"{name}:{raster}:{reason}");

    [Fact]
    public void AddInChangedReachesEveryHandlerUntilItIsTakenAway()
    {
        var first = AddInHandler("first");
        AddInEvents.AddInChanged += first;
        AddInEvents.AddInChanged += AddInHandler("second");

        captureSettings.FireAddInChanged("R1", ChangedReasonsTypes.item_Created);
        captureSettings.FireAddInChanged("R2", ChangedReasonsTypes.item_DeletedAll);
        AddInEvents.AddInChanged -= first;
        captureSettings.FireAddInChanged("R3", ChangedReasonsTypes.item_Modified);

        Assert.Equal(new[] { "first:R1:item_Created", "second:R1:item_Created", "first:R2:item_DeletedAll",
            "second:R2:item_DeletedAll", "second:R3:item_Modified" }, heard);
    }

    [Fact]
    public void CaptureSettingsModifiedReachesEveryHandlerUntilItIsTakenAway()
    {
        _DsCaptureSettingsEvents_CaptureSettingsModifiedEventHandler first = () => heard.Add("first");
        SettingsEvents.CaptureSettingsModified += first;
        SettingsEvents.CaptureSettingsModified += () => heard.Add("second");

        captureSettings.FireCaptureSettingsModified();
        SettingsEvents.CaptureSettingsModified -= first;
        captureSettings.FireCaptureSettingsModified();

        Assert.Equal(new[] { "first", "second", "second" }, heard);
    }

    [Fact]
    public void TakingAwayAHandlerThatWasNeverAddedChangesNothing()
    {
        AddInEvents.AddInChanged -= AddInHandler("never");
        AddInEvents.AddInChanged += AddInHandler("added");
        AddInEvents.AddInChanged -= AddInHandler("never");

        captureSettings.FireAddInChanged("R1", ChangedReasonsTypes.item_Deleted);

        Assert.Equal(new[] { "added:R1:item_Deleted" }, heard);
    }

    [Fact]
    public void AHandlerAddedTwiceAndTakenAwayOnceHearsOnce()
    {
        var twice = AddInHandler("twice");
        AddInEvents.AddInChanged += twice;
        AddInEvents.AddInChanged += twice;
        // The same delegate is added twice. The test expects one -= to take away only one of those
        // registrations, leaving a single call per firing.
        AddInEvents.AddInChanged -= twice;

        captureSettings.FireAddInChanged("R1", ChangedReasonsTypes.item_Created);

        Assert.Equal(new[] { "twice:R1:item_Created" }, heard);
    }

    [Fact]
    public void AfterReleaseNoHandlerHearsTheSource()
    {
        AddInEvents.AddInChanged += AddInHandler("first");
        AddInEvents.AddInChanged += AddInHandler("second");
        SettingsEvents.CaptureSettingsModified += () => heard.Add("settings");

        // Release disposes every provider this object created. The asserts expect that to stop
        // every handler of both interfaces from hearing later firings.
        captureSettings.Release();
        captureSettings.FireAddInChanged("R1", ChangedReasonsTypes.item_Modified);
        captureSettings.FireCaptureSettingsModified();

        Assert.Empty(heard);
    }
}
