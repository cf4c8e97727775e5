// Stand-in, not the real thing: plays the COM capture-settings object (a connection-point
// container with one connection point per event source interface) and the runtime's COM event
// wiring, which on Windows creates the provider named by an _Event interface's ComEventInterface
// attribute once per interface, hands += and -= to it, and disposes it when the wrapper is released.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace torneTec.Common.DeviceBaseObjectsLib.Stubs
{
    public sealed class CaptureSettingsComObject : IConnectionPointContainer, _DsCaptureSettingsAddInEvents_Event, _DsCaptureSettingsEvents_Event
    {
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        private readonly ConnectionPoint m_AddInEvents = new ConnectionPoint();
        private readonly ConnectionPoint m_CaptureSettingsEvents = new ConnectionPoint();
        private readonly Dictionary<Type, object> m_Providers = new Dictionary<Type, object>();

        public void FireAddInChanged(string bstrRasterName, ChangedReasonsTypes reason)
        {
            foreach (_DsCaptureSettingsAddInEvents sink in this.m_AddInEvents.Sinks())
                sink.AddInChanged(bstrRasterName, reason);
        }

        public void FireCaptureSettingsModified()
        {
            foreach (_DsCaptureSettingsEvents sink in this.m_CaptureSettingsEvents.Sinks())
                sink.CaptureSettingsModified();
        }

        public void Release()
        {
            lock (this.m_Providers)
            {
                foreach (IDisposable provider in this.m_Providers.Values)
                    provider.Dispose();
                this.m_Providers.Clear();
            }
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid == typeof(_DsCaptureSettingsAddInEvents).GUID)
                ppCP = this.m_AddInEvents;
            else if (riid == typeof(_DsCaptureSettingsEvents).GUID)
                ppCP = this.m_CaptureSettingsEvents;
            else
                throw new COMException("No connection point for " + riid, CONNECT_E_NOCONNECTION);
        }

        /// <summary>
        /// EnumConnectionPoints throws NotImplementedException in this stub, unlike a COM
        /// connection-point container, which returns an enumerator over its connection points.
        /// </summary>
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotImplementedException();

        event _DsCaptureSettingsAddInEvents_AddInChangedEventHandler _DsCaptureSettingsAddInEvents_Event.AddInChanged
        {
            add { this.Provider<_DsCaptureSettingsAddInEvents_Event>().AddInChanged += value; }
            remove { this.Provider<_DsCaptureSettingsAddInEvents_Event>().AddInChanged -= value; }
        }

        event _DsCaptureSettingsEvents_CaptureSettingsModifiedEventHandler _DsCaptureSettingsEvents_Event.CaptureSettingsModified
        {
            add { this.Provider<_DsCaptureSettingsEvents_Event>().CaptureSettingsModified += value; }
            remove { this.Provider<_DsCaptureSettingsEvents_Event>().CaptureSettingsModified -= value; }
        }

        private T Provider<T>()
        {
            lock (this.m_Providers)
            {
                if (!this.m_Providers.TryGetValue(typeof(T), out object provider))
                {
                    Type providerType = typeof(T).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
                    provider = Activator.CreateInstance(providerType, this);
                    this.m_Providers.Add(typeof(T), provider);
                }
                return (T)provider;
            }
        }

        private sealed class ConnectionPoint : IConnectionPoint
        {
            private readonly SortedDictionary<int, object> m_Sinks = new SortedDictionary<int, object>();
            private int m_LastCookie;

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                lock (this.m_Sinks)
                {
                    pdwCookie = ++this.m_LastCookie;
                    this.m_Sinks.Add(pdwCookie, pUnkSink);
                }
            }

            public void Unadvise(int dwCookie)
            {
                lock (this.m_Sinks)
                    this.m_Sinks.Remove(dwCookie);
            }

            public List<object> Sinks()
            {
                lock (this.m_Sinks)
                    return new List<object>(this.m_Sinks.Values);
            }

            /// <summary>
            /// These three methods throw NotImplementedException here. A COM connection point
            /// instead returns its interface IID, its container and an enumerator of its current
            /// connections.
            /// </summary>
            public void GetConnectionInterface(out Guid pIID) => throw new NotImplementedException();

            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => throw new NotImplementedException();

            public void EnumConnections(out IEnumConnections ppEnum) => throw new NotImplementedException();
        }
    }
}
