/*
 * Holds string keys and system-type names for SDF sections, plus the managed side of two COM event
 * interfaces for capture-settings add-ins. For each interface, an event provider wraps a
 * connection-point container that it holds by weak reference. Adding a handler finds the
 * connection point on first use, creates a sink helper that holds the delegate, advises it, and
 * keeps it in a list with its cookie. COM calls into the sink helper, which forwards the call to
 * the stored delegate. Removing a handler unadvises the matching sink; after the last one, the
 * connection point is released so the next add runs Init again.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace torneTec.Common.DeviceBaseObjectsLib
{
    /// <summary>
    /// Section key names as constant strings; they are case-sensitive as written, so "state" is
    /// lower case unlike the other keys.
    /// </summary>
    [Guid("FF8E02DC-D59A-46FD-BC06-8A335CEA1704")]
    public static class SDFSectionTypes
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_VERSION = "Version";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_STATUS = "Status";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_SYSTEMTYPE = "SystemType";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_RTP = "RTP";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_BOARD = "Board";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_TYPE = "Type";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_SERVICEID = "ServiceId";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_BOARDNAME = "Boardname";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_FILE = "File";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_FILE_ABSPATH = "AbsolutFilePath";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_CONNECTEDTO = "ConnectedTo";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_PERIPHERAL = "Peripheral";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_STATE = "state";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_ISRREGISTER = "ISRRegister";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_OSRREGISTER = "OSRRegister";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_IOERROR = "IOError";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SECTION_KEY_IOMODULE = "IOModule";
    }

    /// <summary>
    /// Names of system types, kept as string constants next to the section keys.
    /// </summary>
    public static class SDFSystemTypes
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SYSTEM_TYPE_UNKNOWN = "Unknown";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SYSTEM_TYPE_SINGLEPS = "SingleProcessorSystem";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SYSTEM_TYPE_MULTIPS = "MultiProcessorSystem";

        [MarshalAs(UnmanagedType.LPStr)]
        public const string SDF_SYSTEM_TYPE_ALPHACOMBO = "AlphaCombo";
    }

    /// <summary>
    /// Reason passed with each AddInChanged notification; values count up from zero in declaration
    /// order, so item_Created is 0 and item_DeletedAll is 3.
    /// </summary>
    [Guid("9CA1FC94-5DDD-494D-96A8-D5932A33F829")]
    public enum ChangedReasonsTypes
    {
        item_Created,
        item_Deleted,
        item_Modified,
        item_DeletedAll
    }

    /// <summary>
    /// Handler signature for AddInChanged: the name arrives as a BSTR and the reason as the enum
    /// above.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DsCaptureSettingsAddInEvents_AddInChangedEventHandler(
        [MarshalAs(UnmanagedType.BStr), In] string bstrRasterName,
        [In] ChangedReasonsTypes reason);

    /// <summary>
    /// Dispatch-only COM event interface; the sink helper implements it so the COM source can call
    /// AddInChanged through DispId 2.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [Guid("8DD3856D-0C7C-4688-B608-49F6959EBF2D")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DsCaptureSettingsAddInEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void AddInChanged(
          [MarshalAs(UnmanagedType.BStr), In] string bstrRasterName,
          [In] ChangedReasonsTypes reason);
    }

    /// <summary>
    /// One instance per subscribed handler; this object is what gets advised on the connection
    /// point, and it keeps the cookie needed to unadvise it later.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _DsCaptureSettingsAddInEvents_SinkHelper : _DsCaptureSettingsAddInEvents
    {
        /// <summary>
        /// Cookie returned by Advise; it stays zero until the add accessor stores it.
        /// </summary>
        public int m_dwCookie;
        public _DsCaptureSettingsAddInEvents_AddInChangedEventHandler m_AddInChangedDelegate;

        public void AddInChanged(string bstrRasterName, ChangedReasonsTypes reason)
        {
            // Forwards the COM callback to the stored delegate; with no delegate the call is
            // ignored.
            if (this.m_AddInChangedDelegate != null)
            {
                this.m_AddInChangedDelegate(bstrRasterName, reason);
                return;
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly creates sinks; the cookie and delegate start
        /// empty and are filled in after Advise returns.
        /// </summary>
        internal _DsCaptureSettingsAddInEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_AddInChangedDelegate = null;
        }
    }

    /// <summary>
    /// Event-style view of the COM interface; the ComEventInterface attribute links it to the
    /// provider class that handles subscription.
    /// </summary>
    [ComEventInterface(typeof(_DsCaptureSettingsAddInEvents), typeof(_DsCaptureSettingsAddInEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _DsCaptureSettingsAddInEvents_Event
    {
        event _DsCaptureSettingsAddInEvents_AddInChangedEventHandler AddInChanged;
    }

    internal sealed partial class _DsCaptureSettingsAddInEvents_EventProvider : _DsCaptureSettingsAddInEvents_Event, IDisposable
    {
        /// <summary>
        /// A weak reference does not keep the COM source alive; Init reads its Target when the
        /// first handler is added.
        /// </summary>
        private WeakReference m_wkConnectionPointContainer;
        /// <summary>
        /// Sink helpers in subscription order; null before the first add and again after the last
        /// remove.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means Init must run before the next Advise.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            // Asks the container for the connection point whose interface id is built from this
            // byte array, then starts an empty sink list; both fields are set together, so add
            // only needs to test the connection point.
            Guid guid = new Guid(new byte[16]
            {
                109, 133, 211, 141, 124, 12, 136, 70, 182, 8, 73, 246, 149, 158, 191, 45
            });
            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)this.m_wkConnectionPointContainer.Target).FindConnectionPoint(ref guid, out this.m_ConnectionPoint);
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        public _DsCaptureSettingsAddInEvents_EventProvider(object objConnectionPointContainer)
        {
            // A non-null object that is not a connection-point container fails this cast at
            // construction, before any event is used.
            this.m_wkConnectionPointContainer = new WeakReference((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)objConnectionPointContainer, false);
        }

        public event _DsCaptureSettingsAddInEvents_AddInChangedEventHandler AddInChanged
        {
            add
            {
                // lockTaken records whether Monitor.Enter really got the lock, so finally only
                // exits a lock that is held.
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this, ref lockTaken);
                    // First subscription, or first after all were removed: set up the connection
                    // point and the list.
                    if (this.m_ConnectionPoint == null)
                        this.Init();
                    _DsCaptureSettingsAddInEvents_SinkHelper sinkHelper = new _DsCaptureSettingsAddInEvents_SinkHelper();
                    int pdwCookie = 0;
                    // Advise runs before the delegate is stored; if it throws, nothing is added to
                    // the list and finally still releases the lock.
                    this.m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
                    sinkHelper.m_dwCookie = pdwCookie;
                    sinkHelper.m_AddInChangedDelegate = value;
                    // Each add makes its own sink, so the same delegate added twice is advised
                    // twice and has two entries.
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(this);
                }
            }
            remove
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this, ref lockTaken);
                    // A null list means nothing is subscribed, so removal does nothing.
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            do
                            {
                                _DsCaptureSettingsAddInEvents_SinkHelper aEventSinkHelper = (_DsCaptureSettingsAddInEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                                // Delegate equality compares target and method; only the first
                                // matching sink is removed per call, so a delegate added twice
                                // needs two removes.
                                if (aEventSinkHelper.m_AddInChangedDelegate != null && aEventSinkHelper.m_AddInChangedDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                                    // count is the size before RemoveAt, so a count of 1 means the
                                    // list is now empty; the connection point is then released and
                                    // both fields are reset, so the next add calls Init again.
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                // No match here: move on until all count entries are checked; a
                                // delegate that was never added leaves every field unchanged.
                                ++index;
                            }
                            while (index < count);
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Invokes the protected Finalize declared on object through reflection on this instance,
        /// then tells the garbage collector not to finalize it later.
        /// </summary>
        public void Dispose()
        {
            typeof(object).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, null);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Registration key name for the capture-settings add-in, as a wide-string constant.
    /// </summary>
    public static class DeviceAddIn_KeyConstants
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string DeviceAddIn_CaptureSettings = "DsCaptureSettingsAddIn";
    }

    /// <summary>
    /// Handler for CaptureSettingsModified, which carries no arguments.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DsCaptureSettingsEvents_CaptureSettingsModifiedEventHandler();

    /// <summary>
    /// Dispatch-only COM event interface with a single notification at DispId 1.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [Guid("E28D8EE4-A5AA-4509-839E-0C71A4B7AE90")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DsCaptureSettingsEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void CaptureSettingsModified();
    }

    /// <summary>
    /// Same scheme as the AddInChanged sink: one per handler, holding its cookie and delegate.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _DsCaptureSettingsEvents_SinkHelper : _DsCaptureSettingsEvents
    {
        public int m_dwCookie;
        public _DsCaptureSettingsEvents_CaptureSettingsModifiedEventHandler m_CaptureSettingsModifiedDelegate;

        /// <summary>
        /// Calls the stored parameterless delegate, or does nothing if none is set.
        /// </summary>
        public void CaptureSettingsModified()
        {
            if (this.m_CaptureSettingsModifiedDelegate != null)
            {
                this.m_CaptureSettingsModifiedDelegate();
                return;
            }
        }

        internal _DsCaptureSettingsEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_CaptureSettingsModifiedDelegate = null;
        }
    }

    /// <summary>
    /// Event-style view that ties CaptureSettingsModified subscriptions to the provider below.
    /// </summary>
    [ComEventInterface(typeof(_DsCaptureSettingsEvents), typeof(_DsCaptureSettingsEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _DsCaptureSettingsEvents_Event
    {
        event _DsCaptureSettingsEvents_CaptureSettingsModifiedEventHandler CaptureSettingsModified;
    }

    internal sealed partial class _DsCaptureSettingsEvents_EventProvider : _DsCaptureSettingsEvents_Event, IDisposable
    {
        /// <summary>
        /// Same roles as in the AddInChanged provider: weak container, sink list, and a connection
        /// point that is null while nothing is subscribed.
        /// </summary>
        private WeakReference m_wkConnectionPointContainer;
        private System.Collections.ArrayList m_aEventSinkHelpers;
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            // Looks up the connection point using this interface's own id bytes; the list is
            // created in the same step so the two stay in step.
            Guid guid = new Guid(new byte[16]
            {
                228, 142, 141, 226, 170, 165, 9, 69, 131, 158, 12, 113, 164, 183, 174, 144
            });
            ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)this.m_wkConnectionPointContainer.Target).FindConnectionPoint(ref guid, out this.m_ConnectionPoint);
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        public _DsCaptureSettingsEvents_EventProvider(object objConnectionPointContainer)
        {
            this.m_wkConnectionPointContainer = new WeakReference((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)objConnectionPointContainer, false);
        }

        public event _DsCaptureSettingsEvents_CaptureSettingsModifiedEventHandler CaptureSettingsModified
        {
            add
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this, ref lockTaken);
                    // Lazily connects on the first add, or on the first add after the last remove.
                    if (this.m_ConnectionPoint == null)
                        this.Init();
                    _DsCaptureSettingsEvents_SinkHelper sinkHelper = new _DsCaptureSettingsEvents_SinkHelper();
                    int pdwCookie = 0;
                    // If Advise fails, the sink is dropped and the list stays unchanged.
                    this.m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
                    sinkHelper.m_dwCookie = pdwCookie;
                    sinkHelper.m_CaptureSettingsModifiedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(this);
                }
            }
            remove
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this, ref lockTaken);
                    // Nothing to remove if the list was never created or was already dropped.
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            do
                            {
                                _DsCaptureSettingsEvents_SinkHelper aEventSinkHelper = (_DsCaptureSettingsEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                                // Removes only the first sink whose delegate equals the given one;
                                // other copies stay advised.
                                if (aEventSinkHelper.m_CaptureSettingsModifiedDelegate != null && aEventSinkHelper.m_CaptureSettingsModifiedDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                                    // When the removed sink was the only one, releases the
                                    // connection point and clears both fields.
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                ++index;
                            }
                            while (index < count);
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Same disposal steps as the other provider: reflective Finalize call, then finalization
        /// suppressed.
        /// </summary>
        public void Dispose()
        {
            typeof(object).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, null);
            GC.SuppressFinalize(this);
        }
    }
}
