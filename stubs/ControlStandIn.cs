// Stand-in for the BioBridgeSDK control's COM server, for machines without COM (the control runs
// only on Windows). It does the control's part in events, its connection point for
// IBioBridgeSDKEvents and the raising of an event by DispId, and the runtime's part, creating the
// event provider that IBioBridgeSDKEvents_Event names; nothing more.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace BioBridgeSDKLib.Stubs
{
    public sealed class ControlStandIn : IConnectionPointContainer, IConnectionPoint
    {
        private readonly Dictionary<int, object> sinks = new Dictionary<int, object>();
        private int lastCookie;
        private IBioBridgeSDKEvents_Event events;

        public int Connections
        {
            get { return this.sinks.Count; }
        }

        /// <summary>
        /// What the runtime makes, once for each control, when a caller adds a handler to one of its
        /// events.
        /// </summary>
        public IBioBridgeSDKEvents_Event Events
        {
            get
            {
                if (this.events == null)
                {
                    Type provider = typeof(IBioBridgeSDKEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
                    this.events = (IBioBridgeSDKEvents_Event)Activator.CreateInstance(provider, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this }, null);
                }
                return this.events;
            }
        }

        /// <summary>
        /// Calls the event with this DispId on every advised sink, and returns args as the sinks
        /// left them.
        /// </summary>
        public object[] Raise(int dispId, params object[] args)
        {
            MethodInfo method = typeof(IBioBridgeSDKEvents).GetMethods().Single(m => m.GetCustomAttribute<DispIdAttribute>().Value == dispId);
            foreach (object sink in this.sinks.Values)
            {
                method.Invoke(sink, args);
            }
            return args;
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(IBioBridgeSDKEvents).GUID)
            {
                throw new COMException("CONNECT_E_NOCONNECTION", unchecked((int)0x80040200));
            }
            ppCP = this;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = ++this.lastCookie;
            this.sinks.Add(pdwCookie, pUnkSink);
        }

        public void Unadvise(int dwCookie)
        {
            this.sinks.Remove(dwCookie);
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            throw new NotImplementedException();
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            throw new NotImplementedException();
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotImplementedException();
        }
    }
}
