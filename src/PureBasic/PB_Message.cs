/*
 * The record queued by window and gadget handlers, with window, event, event type and gadget
 * numbers. Create fills all four fields in one call.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PureBasic
{
    /// <summary>
    /// Auto layout lets the runtime reorder fields, so this struct has no fixed memory layout for
    /// interop.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    public struct PB_Message
    {
        public int Window;
        public int Event;
        public int EventType;
        public int Gadget;
        public static PB_Message Create(int Window, int Event, int EventType, int Gadget)
        {
            PB_Message RetVal = new PB_Message();
            RetVal.Window = Window;
            RetVal.Event = Event;
            RetVal.EventType = EventType;
            RetVal.Gadget = Gadget;
            return RetVal;
        }
    }
}
