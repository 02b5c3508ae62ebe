/*
 * Turns Windows Forms window and control events into PB_Message records on the shared
 * Module._PB_Window_MsgQueue, so a loop reading that queue sees them instead of handling events
 * directly. The window number comes from this form's Tag and the gadget number from the sending
 * control's Tag. Both Tags must hold boxed ints, or the casts throw. The handlers are internal and
 * are not attached here, so the code that builds the form and its controls must subscribe them.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PureBasic
{
	public class PB_Form : Form
	{
        private const int EventRepaint = 15;
        private const int EventCloseWindow = 16;
        private const int EventGadget = 13100;
        private const int EventType_LeftClick = 0;
        private const int EventType_RightClick = 1;
        private const int EventType_LeftDoubleClick = 2;
        private const int EventType_RightDoubleClick = 3;
        private const int EventType_Change = 768;
        private const int EventType_GadgetGotFocus = 14000;
        private const int EventType_GadgetLostFocus = 14001;

		public PB_Form(int x, int y, int width, int height, string title)
		{
			Text = title;
			// Manual placement is needed, or Windows Forms ignores the Left and Top set next and
			// picks its own start position.
			StartPosition = FormStartPosition.Manual;
			Left = x;
			Top = y;
            // ClientSize is used so that width and height cover the inner area, not the borders
            // and title bar.
            ClientSize = new System.Drawing.Size(width, height);
        }

		internal void _PBWindow_Closing(System.Object sender, CancelEventArgs e)
		{
            // Cancelling keeps the window open, and only a close event is queued, so whoever reads
            // the queue decides whether it really closes.
            e.Cancel = true;
            Module._PB_Window_MsgQueue.Enqueue(PB_Message.Create((int)Tag, EventCloseWindow, 0, 0));
		}
        internal void _PBGadget_MouseDown(System.Object sender, MouseEventArgs e)
        {
            // Buttons other than left or right keep 0, so they are reported as a left click.
            int type = 0;
            if (e.Clicks == 2)
            {
                if (e.Button == MouseButtons.Left) type = EventType_LeftDoubleClick;
                if (e.Button == MouseButtons.Right) type = EventType_RightDoubleClick;
            }
            else
            {
                if (e.Button == MouseButtons.Left) type = EventType_LeftClick;
                if (e.Button == MouseButtons.Right) type = EventType_RightClick;
            }
            // The gadget number is read from the sender's Tag.
            Module._PB_Window_MsgQueue.Enqueue(PB_Message.Create((int)Tag, EventGadget, type, (int)((Control)sender).Tag));
        }
        internal void _PBGadget_GotFocus(System.Object sender, EventArgs e)
        {
            Module._PB_Window_MsgQueue.Enqueue(PB_Message.Create((int)Tag, EventGadget, EventType_GadgetGotFocus, (int)((Control)sender).Tag));
        }
        internal void _PBGadget_LostFocus(System.Object sender, EventArgs e)
        {
            Module._PB_Window_MsgQueue.Enqueue(PB_Message.Create((int)Tag, EventGadget, EventType_GadgetLostFocus, (int)((Control)sender).Tag));
        }
        internal void _PBWindow_Paint(System.Object sender, PaintEventArgs e)
        {
            // Nothing is drawn here; each paint only queues a repaint event.
            Module._PB_Window_MsgQueue.Enqueue(PB_Message.Create((int)Tag, EventRepaint, 0, 0));
        }
        internal void _PBGadget_TextChanged(System.Object sender, EventArgs e)
        {
            Module._PB_Window_MsgQueue.Enqueue(PB_Message.Create((int)Tag, EventGadget, EventType_Change, (int)((Control)sender).Tag));
        }
    }
}
