/*
 * Wraps a COM ActiveX control for .NET code: a creatable class with a Font property and eight
 * events, plus the plumbing that turns the control's event calls into delegate calls. Adding a
 * handler to any event makes the event provider look up the control's connection point for the
 * events interface, which happens on the first successful add. It then advises a new sink on that
 * connection point and stores the handler in the sink's field for that event. When the control
 * fires an event, it calls the sink's method for that dispatch ID, and the sink forwards to its
 * stored delegate if one is set. Removing a handler unadvises the first sink holding it, using the
 * cookie saved at advise time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace BioBridgeSDKLib
{
    /// <summary>
    /// The event provider creates one instance of this class per added handler, and it sets only
    /// one of the eight delegate fields on each sink, so the other seven events reach that sink and
    /// do nothing.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class IBioBridgeSDKEvents_SinkHelper : IBioBridgeSDKEvents
    {
        /// <summary>
        /// Public so the provider's attach and lookup lambdas can write and read them; a null field
        /// makes its event a no-op for this sink.
        /// </summary>
        public IBioBridgeSDKEvents_OnActivateEventHandler m_OnActivateDelegate;
        public IBioBridgeSDKEvents_OnClickEventHandler m_OnClickDelegate;
        public IBioBridgeSDKEvents_OnCreateEventHandler m_OnCreateDelegate;
        public IBioBridgeSDKEvents_OnDblClickEventHandler m_OnDblClickDelegate;
        public IBioBridgeSDKEvents_OnDestroyEventHandler m_OnDestroyDelegate;
        public IBioBridgeSDKEvents_OnDeactivateEventHandler m_OnDeactivateDelegate;
        public IBioBridgeSDKEvents_OnKeyPressEventHandler m_OnKeyPressDelegate;
        public IBioBridgeSDKEvents_OnPaintEventHandler m_OnPaintDelegate;

        /// <summary>
        /// Filled in by Advise through its out argument; Unadvise needs this exact value to detach
        /// the sink, so nothing should change it after advising.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Internal, so only code in this assembly, such as the event provider, creates sinks; each
        /// starts with no handler and cookie 0 until Advise and the attach step fill them in.
        /// </summary>
        internal IBioBridgeSDKEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnActivateDelegate = null;
            this.m_OnClickDelegate = null;
            this.m_OnCreateDelegate = null;
            this.m_OnDblClickDelegate = null;
            this.m_OnDestroyDelegate = null;
            this.m_OnDeactivateDelegate = null;
            this.m_OnKeyPressDelegate = null;
            this.m_OnPaintDelegate = null;
        }

        public void OnActivate()
        {
            // The field is read once into a local, so a change to the field between the null test
            // and the call can't cause a call through null. The field is null in the window after
            // Advise and before the handler is attached.
            IBioBridgeSDKEvents_OnActivateEventHandler onActivateDelegate = this.m_OnActivateDelegate;
            if (onActivateDelegate != null)
            {
                onActivateDelegate();
            }
        }

        public void OnClick()
        {
            IBioBridgeSDKEvents_OnClickEventHandler onClickDelegate = this.m_OnClickDelegate;
            if (onClickDelegate != null)
            {
                onClickDelegate();
            }
        }

        public void OnCreate()
        {
            IBioBridgeSDKEvents_OnCreateEventHandler onCreateDelegate = this.m_OnCreateDelegate;
            if (onCreateDelegate != null)
            {
                onCreateDelegate();
            }
        }

        public void OnDblClick()
        {
            IBioBridgeSDKEvents_OnDblClickEventHandler onDblClickDelegate = this.m_OnDblClickDelegate;
            if (onDblClickDelegate != null)
            {
                onDblClickDelegate();
            }
        }

        public void OnDestroy()
        {
            IBioBridgeSDKEvents_OnDestroyEventHandler onDestroyDelegate = this.m_OnDestroyDelegate;
            if (onDestroyDelegate != null)
            {
                onDestroyDelegate();
            }
        }

        public void OnDeactivate()
        {
            IBioBridgeSDKEvents_OnDeactivateEventHandler onDeactivateDelegate = this.m_OnDeactivateDelegate;
            if (onDeactivateDelegate != null)
            {
                onDeactivateDelegate();
            }
        }

        /// <summary>
        /// Key is passed by reference both ways: if a handler changes it, the new value goes back
        /// to the control through the [In][Out] marshalling on the events interface.
        /// </summary>
        public void OnKeyPress(ref short Key)
        {
            IBioBridgeSDKEvents_OnKeyPressEventHandler onKeyPressDelegate = this.m_OnKeyPressDelegate;
            if (onKeyPressDelegate != null)
            {
                onKeyPressDelegate(ref Key);
            }
        }

        public void OnPaint()
        {
            IBioBridgeSDKEvents_OnPaintEventHandler onPaintDelegate = this.m_OnPaintDelegate;
            if (onPaintDelegate != null)
            {
                onPaintDelegate();
            }
        }
    }

    /// <summary>
    /// The runtime creates this once for each control, with the control as its argument, and hands
    /// it every handler added to or removed from IBioBridgeSDKEvents_Event. Each handler gets a sink
    /// of its own, advised on the control's connection point for IBioBridgeSDKEvents.
    /// </summary>
    internal sealed class IBioBridgeSDKEvents_EventProvider : IBioBridgeSDKEvents_Event
    {
        private readonly IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds every advised sink in the order added, and also serves as the lock object, so Add
        /// and Remove never interleave.
        /// </summary>
        private readonly List<IBioBridgeSDKEvents_SinkHelper> m_aEventSinkHelpers;
        /// <summary>
        /// Null until the first Add looks it up; Remove only reaches it once a sink is listed, and
        /// that requires a successful Add, so it is set there.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        public IBioBridgeSDKEvents_EventProvider(object control)
        {
            // The cast queries the control for connection point support and throws
            // InvalidCastException if the object lacks it.
            this.m_ConnectionPointContainer = (IConnectionPointContainer)control;
            this.m_aEventSinkHelpers = new List<IBioBridgeSDKEvents_SinkHelper>();
        }

        public event IBioBridgeSDKEvents_OnActivateEventHandler OnActivate
        {
            // Each add builds a fresh sink, so adding the same handler twice advises two sinks and
            // the event calls the handler twice; each remove takes off one of those sinks.
            add { this.Add(sink => sink.m_OnActivateDelegate = value); }
            remove { this.Remove(value, sink => sink.m_OnActivateDelegate); }
        }

        public event IBioBridgeSDKEvents_OnClickEventHandler OnClick
        {
            add { this.Add(sink => sink.m_OnClickDelegate = value); }
            remove { this.Remove(value, sink => sink.m_OnClickDelegate); }
        }

        public event IBioBridgeSDKEvents_OnCreateEventHandler OnCreate
        {
            add { this.Add(sink => sink.m_OnCreateDelegate = value); }
            remove { this.Remove(value, sink => sink.m_OnCreateDelegate); }
        }

        public event IBioBridgeSDKEvents_OnDblClickEventHandler OnDblClick
        {
            add { this.Add(sink => sink.m_OnDblClickDelegate = value); }
            remove { this.Remove(value, sink => sink.m_OnDblClickDelegate); }
        }

        public event IBioBridgeSDKEvents_OnDestroyEventHandler OnDestroy
        {
            add { this.Add(sink => sink.m_OnDestroyDelegate = value); }
            remove { this.Remove(value, sink => sink.m_OnDestroyDelegate); }
        }

        public event IBioBridgeSDKEvents_OnDeactivateEventHandler OnDeactivate
        {
            add { this.Add(sink => sink.m_OnDeactivateDelegate = value); }
            remove { this.Remove(value, sink => sink.m_OnDeactivateDelegate); }
        }

        public event IBioBridgeSDKEvents_OnKeyPressEventHandler OnKeyPress
        {
            add { this.Add(sink => sink.m_OnKeyPressDelegate = value); }
            remove { this.Remove(value, sink => sink.m_OnKeyPressDelegate); }
        }

        public event IBioBridgeSDKEvents_OnPaintEventHandler OnPaint
        {
            add { this.Add(sink => sink.m_OnPaintDelegate = value); }
            remove { this.Remove(value, sink => sink.m_OnPaintDelegate); }
        }

        /// <summary>
        /// The order is: find the connection point, advise the sink, attach the handler, record the
        /// sink. If FindConnectionPoint or Advise throws, no sink is recorded. Because the sink is
        /// advised before the handler is attached, an event arriving in between meets a null field
        /// and is dropped.
        /// </summary>
        private void Add(Action<IBioBridgeSDKEvents_SinkHelper> attach)
        {
            lock (this.m_aEventSinkHelpers)
            {
                if (this.m_ConnectionPoint == null)
                {
                    // The GUID in the events interface's Guid attribute tells the control which of
                    // its connection points to return.
                    Guid iid = typeof(IBioBridgeSDKEvents).GUID;
                    this.m_ConnectionPointContainer.FindConnectionPoint(ref iid, out this.m_ConnectionPoint);
                }
                IBioBridgeSDKEvents_SinkHelper sink = new IBioBridgeSDKEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(sink, out sink.m_dwCookie);
                attach(sink);
                this.m_aEventSinkHelpers.Add(sink);
            }
        }

        /// <summary>
        /// A null handler matches no sink: the sinks of the other events hold null in this field.
        /// </summary>
        private void Remove(Delegate handler, Func<IBioBridgeSDKEvents_SinkHelper, Delegate> field)
        {
            lock (this.m_aEventSinkHelpers)
            {
                // Returns the oldest sink whose field for this event equals the handler by
                // delegate equality, or -1, including when the list is empty. Example: with sinks
                // for OnClick A, OnPaint B and OnClick A again, removing A from OnClick matches
                // index 0, unadvises that sink and leaves the second A connected.
                int index = this.m_aEventSinkHelpers.FindIndex(sink => handler != null && field(sink) == handler);
                if (index >= 0)
                {
                    // Unadvise runs before RemoveAt, so if it throws, the sink stays listed along
                    // with its cookie.
                    this.m_ConnectionPoint.Unadvise(this.m_aEventSinkHelpers[index].m_dwCookie);
                    this.m_aEventSinkHelpers.RemoveAt(index);
                }
            }
        }
    }

    /// <summary>
    /// Runtime wrapper for the control's COM class, created by the class ID in its Guid attribute.
    /// ComSourceInterfaces ties its events to IBioBridgeSDKEvents. The extern members have no
    /// managed body, so every call goes to the COM object.
    /// </summary>
    [Guid("D897BABB-38EF-417E-B7AC-477294D0772E")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("BioBridgeSDKLib.IBioBridgeSDKEvents\0\0")]
    [ComImport]
    public class BioBridgeSDKClass : IBioBridgeSDK, BioBridgeSDK, IBioBridgeSDKEvents_Event
    {
        /// <summary>
        /// All three Font accessors share dispatch ID -512, so they reach one property of the
        /// control.
        /// </summary>
        [DispId(-512)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [return: ComAliasName("stdole.IFontDisp")]
        public virtual extern stdole.IFontDisp get_Font();

        /// <summary>
        /// let_Font passes the font object as a value and set_Font passes it by reference; both use
        /// the dispatch ID that get_Font reads.
        /// </summary>
        [DispId(-512)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void let_Font([In][MarshalAs(UnmanagedType.Interface)][ComAliasName("stdole.IFontDisp")] stdole.IFontDisp Value);

        [DispId(-512)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void set_Font([In][MarshalAs(UnmanagedType.Interface)][ComAliasName("stdole.IFontDisp")] ref stdole.IFontDisp Value);

        /// <summary>
        /// The runtime routes adds and removes on these events to the event provider named on
        /// IBioBridgeSDKEvents_Event, so each added handler costs one advised sink.
        /// </summary>
        public virtual extern event IBioBridgeSDKEvents_OnActivateEventHandler OnActivate;

        public virtual extern event IBioBridgeSDKEvents_OnClickEventHandler OnClick;

        public virtual extern event IBioBridgeSDKEvents_OnCreateEventHandler OnCreate;

        public virtual extern event IBioBridgeSDKEvents_OnDblClickEventHandler OnDblClick;

        public virtual extern event IBioBridgeSDKEvents_OnDestroyEventHandler OnDestroy;

        public virtual extern event IBioBridgeSDKEvents_OnDeactivateEventHandler OnDeactivate;

        public virtual extern event IBioBridgeSDKEvents_OnKeyPressEventHandler OnKeyPress;

        public virtual extern event IBioBridgeSDKEvents_OnPaintEventHandler OnPaint;
    }

    /// <summary>
    /// Dual interface: callers can bind through the vtable or through IDispatch. Vtable binding
    /// follows declaration order, so the accessors must keep this order and signature.
    /// </summary>
    [Guid("BE82A6EB-DB7E-4A79-BACD-7DB7FDDDFDFB")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FOleAutomation)]
    [ComImport]
    public interface IBioBridgeSDK
    {
        [DispId(-512)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [return: ComAliasName("stdole.IFontDisp")]
        stdole.IFontDisp get_Font();
        [DispId(-512)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void let_Font([In][MarshalAs(UnmanagedType.Interface)][ComAliasName("stdole.IFontDisp")] stdole.IFontDisp Value);
        [DispId(-512)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void set_Font([In][MarshalAs(UnmanagedType.Interface)][ComAliasName("stdole.IFontDisp")] ref stdole.IFontDisp Value);
    }

    /// <summary>
    /// Shares IBioBridgeSDK's GUID and names BioBridgeSDKClass as its coclass. Writing new
    /// BioBridgeSDK() in C# therefore creates the COM class and types the result with both the Font
    /// members and the events.
    /// </summary>
    [Guid("BE82A6EB-DB7E-4A79-BACD-7DB7FDDDFDFB")]
    [CoClass(typeof(BioBridgeSDKClass))]
    [ComImport]
    public interface BioBridgeSDK : IBioBridgeSDK, IBioBridgeSDKEvents_Event
    {
    }

    /// <summary>
    /// Dispatch-only source interface: the control fires each event by calling Invoke with the
    /// DispId listed here, so these numbers, not the method order, decide which sink method runs.
    /// </summary>
    [Guid("C33ACC2D-CEBA-4DDF-A773-32E875791C4F")]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface IBioBridgeSDKEvents
    {
        [DispId(201)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void OnActivate();
        [DispId(202)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void OnClick();
        [DispId(203)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void OnCreate();
        [DispId(204)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void OnDblClick();
        [DispId(205)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void OnDestroy();
        [DispId(206)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void OnDeactivate();
        [DispId(207)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void OnKeyPress([In][Out] ref short Key);
        [DispId(208)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void OnPaint();
    }

    /// <summary>
    /// ComEventInterface pairs the source interface with the provider class that implements these
    /// events; ComVisible(false) keeps this managed-only interface from being exposed to COM.
    /// </summary>
    [ComEventInterface(typeof(IBioBridgeSDKEvents), typeof(IBioBridgeSDKEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface IBioBridgeSDKEvents_Event
    {
        event IBioBridgeSDKEvents_OnActivateEventHandler OnActivate;
        event IBioBridgeSDKEvents_OnClickEventHandler OnClick;
        event IBioBridgeSDKEvents_OnCreateEventHandler OnCreate;
        event IBioBridgeSDKEvents_OnDblClickEventHandler OnDblClick;
        event IBioBridgeSDKEvents_OnDestroyEventHandler OnDestroy;
        event IBioBridgeSDKEvents_OnDeactivateEventHandler OnDeactivate;
        event IBioBridgeSDKEvents_OnKeyPressEventHandler OnKeyPress;
        event IBioBridgeSDKEvents_OnPaintEventHandler OnPaint;
    }

    /// <summary>
    /// Each signature matches its method in IBioBridgeSDKEvents, because the sink passes its
    /// arguments straight to the delegate.
    /// </summary>
    [ComVisible(false)]
    public delegate void IBioBridgeSDKEvents_OnActivateEventHandler();
    [ComVisible(false)]
    public delegate void IBioBridgeSDKEvents_OnClickEventHandler();
    [ComVisible(false)]
    public delegate void IBioBridgeSDKEvents_OnCreateEventHandler();
    [ComVisible(false)]
    public delegate void IBioBridgeSDKEvents_OnDblClickEventHandler();
    [ComVisible(false)]
    public delegate void IBioBridgeSDKEvents_OnDeactivateEventHandler();
    [ComVisible(false)]
    public delegate void IBioBridgeSDKEvents_OnDestroyEventHandler();
    [ComVisible(false)]
    public delegate void IBioBridgeSDKEvents_OnKeyPressEventHandler([In][Out] ref short Key);
    [ComVisible(false)]
    public delegate void IBioBridgeSDKEvents_OnPaintEventHandler();

    /// <summary>
    /// Each member's number is the value that crosses the COM boundary, so the values must stay as
    /// listed.
    /// </summary>
    [Guid("A9FD3FB3-C78A-4CB0-A306-00A0E631DBC1")]
    public enum TxActiveFormBorderStyle
    {
        afbNone = 0,
        afbSingle = 1,
        afbSunken = 2,
        afbRaised = 3
    }

    [Guid("F6F9E5A5-73E8-4172-89A0-8AF2C974BFFD")]
    public enum TxMouseButton
    {
        mbLeft = 0,
        mbRight = 1,
        mbMiddle = 2
    }

    [Guid("A0B9B726-CD58-4C26-A4F4-F98D0E926849")]
    public enum TxPrintScale
    {
        poNone = 0,
        poProportional = 1,
        poPrintToFit = 2
    }
}
