/*
 * A text box whose native window is created as the Win32 IP address control instead of an edit
 * box.
 */
using System.Windows.Forms;

namespace PureBasic
{
	public class IPAddressControl : TextBox
	{
		protected override CreateParams CreateParams
		{
			get
			{
                CreateParams RetVal = base.CreateParams;
                RetVal.ClassName = "SysIPAddress32";
                RetVal.Style = 0x50000000;
                return RetVal;
			}
		}
	}
}
