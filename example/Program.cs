using System;
using BioBridgeSDKLib;
using BioBridgeSDKLib.Stubs;

/// <summary>
/// Attaches a handler to each of the control's eight events, raises through the stand-in control
/// the events whose DispIds are on the command line (207 takes the next argument as the key code),
/// then detaches the handlers.
/// </summary>
internal static class Program
{
    private static void Main(string[] args)
    {
        ControlStandIn control = new ControlStandIn();
        // Events builds the event provider once per control and caches it, so the same object
        // handles both the attaches and the detaches.
        IBioBridgeSDKEvents_Event events = control.Events;
        events.OnActivate += OnActivate;
        events.OnClick += OnClick;
        events.OnCreate += OnCreate;
        events.OnDblClick += OnDblClick;
        events.OnDestroy += OnDestroy;
        events.OnDeactivate += OnDeactivate;
        events.OnKeyPress += OnKeyPress;
        events.OnPaint += OnPaint;
        for (int i = 0; i < args.Length; i++)
        {
            int dispId = int.Parse(args[i]);
            if (dispId == 207)
            {
                // 207 consumes the next argument as the key, so "207 97" raises one key press with
                // 97; a missing argument makes args[++i] throw.
                object[] key = control.Raise(dispId, short.Parse(args[++i]));
                // key[0] is the args slot the handler wrote back through ref, so passing 97 prints
                // 65.
                Console.WriteLine("the control gets back key " + key[0]);
            }
            else
            {
                control.Raise(dispId);
            }
        }
        events.OnActivate -= OnActivate;
        events.OnClick -= OnClick;
        events.OnCreate -= OnCreate;
        events.OnDblClick -= OnDblClick;
        events.OnDestroy -= OnDestroy;
        events.OnDeactivate -= OnDeactivate;
        events.OnKeyPress -= OnKeyPress;
        events.OnPaint -= OnPaint;
        Console.WriteLine("connections left: " + control.Connections);
    }

    private static void OnActivate() { Console.WriteLine("OnActivate"); }
    private static void OnClick() { Console.WriteLine("OnClick"); }
    private static void OnCreate() { Console.WriteLine("OnCreate"); }
    private static void OnDblClick() { Console.WriteLine("OnDblClick"); }
    private static void OnDestroy() { Console.WriteLine("OnDestroy"); }
    private static void OnDeactivate() { Console.WriteLine("OnDeactivate"); }
    private static void OnPaint() { Console.WriteLine("OnPaint"); }

    private static void OnKeyPress(ref short key)
    {
        Console.WriteLine("OnKeyPress got key " + key);
        if (key >= 'a' && key <= 'z')
        {
            // 'a' - 'A' is 32, so 97 becomes 65; other keys pass unchanged.
            key -= 'a' - 'A';
        }
    }
}
