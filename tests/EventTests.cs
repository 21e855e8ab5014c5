using System.Collections.Generic;
using BioBridgeSDKLib.Stubs;
using Xunit;

namespace BioBridgeSDKLib.Tests
{
    public class EventTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test starts with its
        /// own control, no sinks and an empty list.
        /// </summary>
        private readonly ControlStandIn control = new ControlStandIn();
        private readonly List<string> got = new List<string>();

        private object[] RaiseAll()
        {
            foreach (int dispId in new[] { 201, 202, 203, 204, 205, 206, 208 })
            {
                this.control.Raise(dispId);
            }
            // Key press is raised last and is the only one with an argument, which is boxed as
            // short to match the ref short parameter; the returned array holds whatever the
            // handlers wrote.
            return this.control.Raise(207, (short)'a');
        }

        [Fact]
        public void HandlersGetEventsByDispIdAndKeyPressChangesTheKey()
        {
            IBioBridgeSDKEvents_Event events = this.control.Events;
            IBioBridgeSDKEvents_OnActivateEventHandler onActivate = () => this.got.Add("Activate");
            IBioBridgeSDKEvents_OnClickEventHandler onClick = () => this.got.Add("Click");
            IBioBridgeSDKEvents_OnCreateEventHandler onCreate = () => this.got.Add("Create");
            IBioBridgeSDKEvents_OnDblClickEventHandler onDblClick = () => this.got.Add("DblClick");
            IBioBridgeSDKEvents_OnDestroyEventHandler onDestroy = () => this.got.Add("Destroy");
            IBioBridgeSDKEvents_OnDeactivateEventHandler onDeactivate = () => this.got.Add("Deactivate");
            IBioBridgeSDKEvents_OnKeyPressEventHandler onKeyPress = (ref short key) => { this.got.Add("KeyPress " + key); key = (short)'A'; };
            IBioBridgeSDKEvents_OnPaintEventHandler onPaint = () => this.got.Add("Paint");
            events.OnActivate += onActivate;
            events.OnClick += onClick;
            events.OnCreate += onCreate;
            events.OnDblClick += onDblClick;
            events.OnDestroy += onDestroy;
            events.OnDeactivate += onDeactivate;
            events.OnKeyPress += onKeyPress;
            events.OnPaint += onPaint;

            Assert.Equal(new object[] { (short)'A' }, this.RaiseAll());
            // The order follows raise order, so 201–206 and 208 map to Activate through Paint, and
            // 207 to KeyPress; 97 is 'a'.
            Assert.Equal(new[] { "Activate", "Click", "Create", "DblClick", "Destroy", "Deactivate", "Paint", "KeyPress 97" }, this.got);

            // Detaching needs the same delegate instances that were attached, which is why each
            // handler is kept in a local.
            events.OnActivate -= onActivate;
            events.OnClick -= onClick;
            events.OnCreate -= onCreate;
            events.OnDblClick -= onDblClick;
            events.OnDestroy -= onDestroy;
            events.OnDeactivate -= onDeactivate;
            events.OnKeyPress -= onKeyPress;
            events.OnPaint -= onPaint;
            this.got.Clear();
            this.RaiseAll();
            Assert.Empty(this.got);
            Assert.Equal(0, this.control.Connections);
        }

        [Fact]
        public void AnEventWithNoHandlerIsIgnored()
        {
            this.control.Events.OnClick += () => this.got.Add("Click");

            // With no key-press handler, the key comes back unchanged.
            Assert.Equal(new object[] { (short)'a' }, this.RaiseAll());
            Assert.Equal(new[] { "Click" }, this.got);
        }

        [Fact]
        public void DetachingRemovesThatHandlerOnly()
        {
            IBioBridgeSDKEvents_Event events = this.control.Events;
            IBioBridgeSDKEvents_OnClickEventHandler first = () => this.got.Add("first");
            events.OnClick += first;
            events.OnClick += () => this.got.Add("second");

            // A fresh lambda never equals an attached delegate, and OnPaint has no handler, so
            // neither removal may change the two connections, one per OnClick handler.
            events.OnClick -= () => this.got.Add("never attached");
            events.OnPaint -= null;
            Assert.Equal(2, this.control.Connections);

            events.OnClick -= first;
            this.control.Raise(202);
            Assert.Equal(new[] { "second" }, this.got);
            Assert.Equal(1, this.control.Connections);
        }
    }
}
