/*
 * Exercises the runtime that converted programs call through Module: string helpers, PB_LL lists,
 * windows and event polling, gadgets, files, preference files, external programs, the message
 * requester and the PB_ID object registry. Each test calls the runtime as a converted program
 * would, then checks the result through the underlying Windows Forms objects, the file's bytes or
 * the returned handles. In the cases shown, a numbered object comes back as a handle one above its
 * number. An id of -1 gets an automatic id, which comes back negative.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using PureBasic;
using Xunit;

// The runtime as converted programs call it.
public class RuntimeTests
{
  [Fact]
  public void Strings()
  {
    Assert.Equal("Pure", Module.Left("PureBasic", 4));
    // Positions are 1-based, so Mid from 5 for 3 gives "Bas".
    Assert.Equal("Bas", Module.Mid("PureBasic", 5, 3));
    Assert.Equal("sic", Module.Right("PureBasic", 3));
    // Empty fields count, so in "a;;b" field 2 is empty and field 3 is "b".
    Assert.Equal("", Module.StringField("a;;b", 2, ";"));
    Assert.Equal("b", Module.StringField("a;;b", 3, ";"));
    Assert.Equal(5, Module.FindString("PureBasic", "Basic", 1));
    // FindString returns 0 when no match starts at or after the start position.
    Assert.Equal(0, Module.FindString("PureBasic", "Pure", 2));
    Assert.Equal(-12, Module.Val("-12"));
    Assert.Equal(1.5, Module.ValD("1.5"));
    Assert.Equal(2.25f, Module.ValF("2.25"));
    Assert.Equal(5000000000L, Module.ValQ("5000000000"));
    Assert.Equal("7", Module.Str(7));
    Assert.Equal("1.5", Module.StrD(1.5));
    Assert.Equal("2.25", Module.StrF(2.25f));
    Assert.Equal("5000000000", Module.StrQ(5000000000L));
    // With 0 as the second argument, only the low byte of 0xFFFF is printed, giving 255.
    Assert.Equal("255", Module.StrU(0xFFFF, 0));
    // Hex output is lowercase and has no prefix.
    Assert.Equal("ff", Module.Hex(255));
    Assert.Equal(65, Module.Asc("A"));
    Assert.Equal("A", Module.Chr(65));
    Assert.Equal("ABC", Module.UCase("aBc"));
    Assert.Equal("abc", Module.LCase("aBc"));
    Assert.Equal("a ", Module.LTrim(" a "));
    Assert.Equal(" a", Module.RTrim(" a "));
    Assert.Equal("a", Module.Trim(" a "));
    // LSet pads on the right and RSet on the left, up to the given width.
    Assert.Equal("ab  ", Module.LSet("ab", 4));
    Assert.Equal("  ab", Module.RSet("ab", 4));
    Assert.Equal("   ", Module.Space(3));
    Assert.Equal("a-b-c", Module.ReplaceString("a b c", " ", "-"));
  }

  [Fact]
  public void LinkedLists()
  {
    PB_LL list = new PB_LL();
    list.list = new ArrayList();
    list.ll_type = 0;
    // AddElement appends and makes the new element current, so ce indexes the slot just filled
    // with 1, 2 and then 3.
    for (int i = 1; i <= 3; i++) { Module.AddElement(list); list.list[list.ce] = i; }
    Module.FirstElement(list);
    Module.NextElement(list);
    // From index 1 (value 2), InsertElement puts a new element before the current one and selects
    // it, giving 1, 9, 2, 3.
    Module.InsertElement(list);
    list.list[list.ce] = 9;
    Assert.Equal(new object[] { 1, 9, 2, 3 }, list.list.ToArray());
    Module.LastElement(list);
    // Deleting the last element (3) moves the current position to the one before it, index 2.
    Module.DeleteElement(list);
    Assert.Equal(2, Module.ListIndex(list));
    Module.PreviousElement(list);
    Assert.Equal(9, list.list[list.ce]);
    Module.SelectElement(list, 0);
    Assert.Equal(1, list.list[list.ce]);
    // After ResetList, the next NextElement lands on index 0 and returns 0 here.
    Module.ResetList(list);
    Assert.Equal(0, Module.NextElement(list));
    Assert.Equal(3, Module.CountList(list));
    Module.ClearList(list);
    Assert.Equal(0, Module.CountList(list));
  }

  [Fact]
  public void WindowsAndEvents()
  {
    Module.InitWindow();
    // OpenWindow with number 0 returns 1, and position and size read back as given.
    Assert.Equal(1, Module.OpenWindow(0, 100, 50, 200, 120, "title"));
    Assert.Equal(100, Module.WindowX(0));
    Assert.Equal(50, Module.WindowY(0));
    Assert.Equal(200, Module.WindowWidth(0));
    Assert.Equal(120, Module.WindowHeight(0));
    Module.SetWindowTitle(0, "other");
    Assert.Equal("other", Module.GetWindowTitle(0));
    Assert.NotNull(Module.WindowOutput(0));
    Module.HideWindow(0, 1);
    Assert.False(((Form) Module._PB_Window_ID.Get(0)).Visible);

    // Number -1 gets an automatic, negative id, and flag 1 centres the window in the primary
    // screen's working area. For example, a 200-wide window on a 1920-wide area starts at X 860.
    int any = Module.OpenWindow(-1, 0, 0, 200, 100, "centred", 1);
    Assert.True(any < 0);
    Rectangle screen = Screen.PrimaryScreen.WorkingArea;
    Assert.Equal((screen.Width - 200) / 2, Module.WindowX(any) - screen.X);
    Assert.Equal((screen.Height - 100) / 2, Module.WindowY(any) - screen.Y);
    ((Form) Module._PB_Window_ID.Get(any)).Close();
    int e;
    // Closing the Form queues event 16 for that window. The loop polls with a 2000 ms timeout and
    // skips other events until it sees 16 or 0, and only 16 passes.
    do e = Module.WaitWindowEvent(2000); while (e != 16 && e != 0);
    Assert.Equal(16, e);
    Assert.Equal(any, Module.EventWindow());
    Module.CloseWindow(any);
    Module.CloseWindow(0);
  }

  [Fact]
  public void Gadgets()
  {
    Module.InitWindow();
    Module.InitGadget();
    Module.OpenWindow(0, 0, 0, 400, 300, "gadgets");
    // CreateGadgetList makes window 0 the parent of the gadgets that follow.
    Module.CreateGadgetList(Module.WindowID(0));
    Module.ButtonGadget(0, 0, 0, 50, 20, "button");
    Module.CalendarGadget(1, 0, 0, 50, 20);
    Module.CheckBoxGadget(2, 0, 0, 50, 20, "check");
    Module.ComboBoxGadget(3, 0, 0, 50, 20);
    Module.DateGadget(4, 0, 0, 50, 20);
    Module.EditorGadget(5, 0, 0, 50, 20);
    Module.Frame3DGadget(6, 0, 0, 50, 20, "frame");
    Module.IPAddressGadget(7, 0, 0, 50, 20);
    Module.ListIconGadget(8, 0, 0, 50, 20, "first", 30);
    Module.ListViewGadget(9, 0, 0, 60, 40);
    Module.OptionGadget(10, 0, 0, 50, 20, "option");
    Module.ProgressBarGadget(11, 0, 0, 50, 20, 0, 10);
    Module.StringGadget(12, 0, 0, 50, 20, "string");
    Module.TrackBarGadget(13, 0, 0, 50, 20, 0, 10);
    Module.TreeGadget(14, 0, 0, 50, 20);
    Module.TextGadget(15, 0, 0, 50, 20, "text");
    Module.WebGadget(21, 0, 0, 50, 20, "about:blank");
    // Gadgets created after ContainerGadget go inside it until CloseGadgetList returns to the
    // previous parent, here the window.
    Module.ContainerGadget(16, 0, 0, 100, 100);
    Module.TextGadget(17, 0, 0, 50, 20, "in container");
    Module.CloseGadgetList();
    Module.PanelGadget(18, 0, 0, 100, 100);
    // AddGadgetItem on a panel adds a tab page, which becomes the parent of gadget 19.
    Module.AddGadgetItem(18, -1, "tab");
    Module.TextGadget(19, 0, 0, 50, 20, "in tab");
    Module.CloseGadgetList();
    Module.TextGadget(20, 0, 0, 50, 20, "after");

    Form window = (Form) Module._PB_Window_ID.Get(0);
    Assert.Same(window, ((Control) Module.GadgetClassHandle(7)).Parent);
    // The ListView is sized so that its client area, not its outer frame, is 60 wide.
    Assert.Equal(60, ((Control) Module.GadgetClassHandle(9)).ClientSize.Width);
    Assert.Same(Module.GadgetClassHandle(16), ((Control) Module.GadgetClassHandle(17)).Parent);
    Assert.Same(((TabControl) Module.GadgetClassHandle(18)).TabPages[0], ((Control) Module.GadgetClassHandle(19)).Parent);
    Assert.Same(window, ((Control) Module.GadgetClassHandle(20)).Parent);

    Module.SetGadgetText(12, "new");
    Assert.Equal("new", Module.GetGadgetText(12));
    int e;
    // Changing the string gadget's text raises an event. The loop drains events until one has type
    // 768, and that must be event 13100 from gadget 12.
    do e = Module.WaitWindowEvent(2000); while (e != 0 && Module.EventType() != 768);
    Assert.Equal(13100, e);
    Assert.Equal(12, Module.EventGadget());
    Module.SetGadgetState(11, 7);
    Assert.Equal(7, ((ProgressBar) Module.GadgetClassHandle(11)).Value);
    Module.AddGadgetItem(3, -1, "b");
    // Position 0 inserts before the existing items and -1 appends, so the combo box reads a, b.
    Module.AddGadgetItem(3, 0, "a");
    Assert.Equal(new object[] { "a", "b" }, new ArrayList(((ComboBox) Module.GadgetClassHandle(3)).Items).ToArray());
    Module.AddGadgetItem(14, -1, "node");
    Assert.Equal("node", ((TreeView) Module.GadgetClassHandle(14)).Nodes[0].Text);
    Module.AddGadgetColumn(8, 1, "second", 40);
    Assert.Equal("second", ((ListView) Module.GadgetClassHandle(8)).Columns[1].Text);
    // Colour 0x0000FF reads back unchanged but shows as red, so the low byte carries the red part.
    Module.SetGadgetColor(15, 1, 0x0000FF);
    Assert.Equal(0x0000FF, Module.GetGadgetColor(15, 1));
    Assert.Equal(Color.Red.ToArgb(), ((Control) Module.GadgetClassHandle(15)).ForeColor.ToArgb());
    Module.GadgetToolTip(0, "tip");
    Module.SetActiveGadget(12);
    // FreeGadget disposes the control, while the registry still returns the object.
    Module.FreeGadget(0);
    Assert.True(((Control) Module.GadgetClassHandle(0)).IsDisposed);
    Module.CloseWindow(0);
  }

  [Fact]
  public void Files()
  {
    Module.InitFile();
    string name = Path.GetTempFileName();
    Assert.Equal(1, Module.CreateFile(0, name));
    // WriteStringN ends the line with CR LF and WriteString adds nothing, so the file starts with
    // "one\r\ntwo".
    Module.WriteStringN(0, "one");
    Module.WriteString(0, "two");
    Module.FlushFileBuffers(0);
    Module.CloseFile(0);
    int file = Module.OpenFile(-1, name);
    Assert.True(file < 0);
    // Seeking to Lof positions writes at the end. The euro sign is then written as the single byte
    // 0xA4, followed by CR LF.
    Module.FileSeek(file, Module.Lof(file));
    Module.WriteStringN(file, "\u20ac");
    Module.CloseFile(file);
    // Bytes 5 to 10 skip "one\r\n" and hold "two", that byte and CR LF.
    Assert.Equal(new byte[] { (byte) 't', (byte) 'w', (byte) 'o', 0xA4, 13, 10 }, new ArraySegment<byte>(File.ReadAllBytes(name), 5, 6));
    Assert.Equal(2, Module.ReadFile(1, name));
    Assert.Equal("one", Module.ReadString(1));
    // ReadString also consumes the line end, so Loc is 5 after reading "one".
    Assert.Equal(5, Module.Loc(1));
    // Seeking to offset 1 reads the rest of the first line, "ne".
    Module.FileSeek(1, 1);
    Assert.Equal("ne", Module.ReadString(1));
    Module.ReadString(1);
    // Once the last line has been read, Eof returns 1.
    Assert.Equal(1, Module.Eof(1));
    Module.CloseFile(1);
    // A missing file makes ReadFile return 0.
    Assert.Equal(0, Module.ReadFile(1, name + ".missing"));
  }

  [Fact]
  public void Preferences()
  {
    string name = Path.GetTempFileName();
    // Keys match without regard to case and values are trimmed, so "s = text " yields "text" for
    // key "S".
    File.WriteAllText(name, "[Section]\ns = text \nl=12\nq=5000000000\nf=1.5\nd=2.25\n");
    Assert.Equal(1, Module.OpenPreferences(name));
    Assert.Equal("text", Module.ReadPreferenceString("S", "none"));
    Assert.Equal(12, Module.ReadPreferenceLong("l", 0));
    Assert.Equal(5000000000L, Module.ReadPreferenceQuad("q", 0));
    Assert.Equal(1.5f, Module.ReadPreferenceFloat("f", 0));
    Assert.Equal(2.25, Module.ReadPreferenceDouble("d", 0));
    // A missing key returns the default given.
    Assert.Equal(3, Module.ReadPreferenceLong("missing", 3));
    Module.ClosePreferences();
    // a settings file that can't be written (immutable even for root) still opens for reading
    Process chattr = Process.Start("chattr", "+i \"" + name + "\"");
    chattr.WaitForExit();
    Assert.Equal(0, chattr.ExitCode);
    try
    {
      Assert.Equal(1, Module.OpenPreferences(name));
      Assert.Equal(12, Module.ReadPreferenceLong("l", 0));
    }
    finally
    {
      Module.ClosePreferences();
      Process.Start("chattr", "-i \"" + name + "\"").WaitForExit();
    }
    // A failed open returns 0, and later reads give their defaults.
    Assert.Equal(0, Module.OpenPreferences(name + ".missing"));
    Assert.Equal(4.5, Module.ReadPreferenceDouble("d", 4.5));
  }

  [Fact]
  public void Programs()
  {
    Module.InitProcess();
    // The shell prints two lines and exits with 3. The assertions expect it to have ended before
    // ProgramRunning is asked, with its output still readable line by line.
    int program = Module.RunProgram("sh", "-c \"echo one; echo two; exit 3\"", "", 1 | 8);
    Assert.NotEqual(0, program);
    Assert.Equal(0, Module.ProgramRunning(program));
    Assert.Equal(1, Module.AvailableProgramOutput(program));
    Assert.Equal("one", Module.ReadProgramString(program));
    Assert.Equal("two", Module.ReadProgramString(program));
    // Once both lines are read, AvailableProgramOutput drops from 1 to 0.
    Assert.Equal(0, Module.AvailableProgramOutput(program));
    Assert.Equal(3, Module.ProgramExitCode(program));
    // A program that can't be started gives 0 instead of a handle.
    Assert.Equal(0, Module.RunProgram("no-such-program", "", "", 1));
    int start = Module.ElapsedMilliseconds();
    Module.Delay(20);
    // Delay waits at least its argument in milliseconds, as measured by ElapsedMilliseconds.
    Assert.True(Module.ElapsedMilliseconds() - start >= 20);
  }

  [Fact]
  public void MessageRequesterAnswersThroughItsDialog()
  {
    // The Forms timer ticks on the thread that runs the modal requester, so it can find the
    // dialog's No button (with the & mnemonic stripped) and click it.
    Timer timer = new Timer();
    timer.Interval = 200;
    timer.Tick += delegate
    {
      foreach (Form form in Application.OpenForms)
        foreach (Control control in form.Controls)
          if (control is Button && control.Text.Replace("&", "") == "No") { timer.Stop(); ((Button) control).PerformClick(); return; }
    };
    timer.Start();
    // With flags 4 the requester shows a No button, and clicking it makes the call return 7.
    Assert.Equal(7, Module.MessageRequester("title", "question", 4));
  }

  [Fact]
  public void ObjectRegistry()
  {
    PB_ID ids = new PB_ID();
    // Number 2 is stored under handle 3, and the entry can be found by either.
    Assert.Equal(3, ids.Add(2, "numbered"));
    int any = ids.Add(-1, "any");
    // The automatic id returned here is -1. Get finds that entry, but Get_Direct doesn't.
    Assert.Equal(-1, any);
    Assert.Equal("numbered", ids.Get(2));
    Assert.Equal("numbered", ids.Get_ByHandle(3));
    Assert.Equal("any", ids.Get(any));
    Assert.Null(ids.Get_Direct(any));
    // The enumerator starts on the automatic entry and then moves to the numbered one, for which
    // GetID gives 3.
    PB_ID_Enum walk = new PB_ID_Enum(ids);
    Assert.Equal("any", walk.Get());
    Assert.Equal(any, walk.GetID());
    walk.Next();
    Assert.Equal("numbered", walk.Get());
    Assert.Equal(3, walk.GetID());
    // Delete removes the current entry, and stepping past the last entry leaves Get returning
    // null.
    walk.Delete();
    walk.Next();
    Assert.Null(walk.Get());
  }
}
