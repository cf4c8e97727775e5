using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace torneTec.Common.DeviceBaseObjectsLib
{
    internal sealed partial class _DsCaptureSettingsAddInEvents_EventProvider
    {
        ~_DsCaptureSettingsAddInEvents_EventProvider()
        {
            bool lockTaken = false;
            try
            {
                // The same lock as add and remove, so no sink is advised or unadvised meanwhile.
                Monitor.Enter(this, ref lockTaken);
                // Without a connection point nothing is advised, and there is nothing to release.
                if (this.m_ConnectionPoint == null)
                    return;
                int count = this.m_aEventSinkHelpers.Count;
                int index = 0;
                if (0 < count)
                {
                    do
                    {
                        _DsCaptureSettingsAddInEvents_SinkHelper aEventSinkHelper = (_DsCaptureSettingsAddInEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                        ++index;
                    }
                    while (index < count);
                }
                Marshal.ReleaseComObject(this.m_ConnectionPoint);
            }
            catch (Exception)
            {
                // This also runs on the finalizer thread, where the COM object may be gone already
                // and an exception that gets out would end the process.
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }
    }

    internal sealed partial class _DsCaptureSettingsEvents_EventProvider
    {
        ~_DsCaptureSettingsEvents_EventProvider()
        {
            bool lockTaken = false;
            try
            {
                // The same lock as add and remove, so no sink is advised or unadvised meanwhile.
                Monitor.Enter(this, ref lockTaken);
                // Without a connection point nothing is advised, and there is nothing to release.
                if (this.m_ConnectionPoint == null)
                    return;
                int count = this.m_aEventSinkHelpers.Count;
                int index = 0;
                if (0 < count)
                {
                    do
                    {
                        _DsCaptureSettingsEvents_SinkHelper aEventSinkHelper = (_DsCaptureSettingsEvents_SinkHelper)this.m_aEventSinkHelpers[index];
                        this.m_ConnectionPoint.Unadvise(aEventSinkHelper.m_dwCookie);
                        ++index;
                    }
                    while (index < count);
                }
                Marshal.ReleaseComObject(this.m_ConnectionPoint);
            }
            catch (Exception)
            {
                // This also runs on the finalizer thread, where the COM object may be gone already
                // and an exception that gets out would end the process.
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }
    }
}
