/*
 * Reads an assembly source file named by the first command-line argument into a list of lines,
 * removes two kinds of redundant instruction sequences, writes the result out and can then run a
 * further program on it. Main loads settings from an ini file, opens a small progress window, then
 * walks the line list with a current-element cursor. An unconditional JMP whose next code line is
 * its own target label is deleted. A PUSH of a 32-bit register is deleted together with its
 * matching POP when only MOV lines that leave the register alone come between them, and ESP
 * offsets in those lines are lowered by 4. Procedure2 through Procedure5 log each change to the
 * window and an optional log file and keep three counters current. The rest of the class is a
 * small runtime over Windows Forms and System.IO: list-cursor helpers, string helpers with 1-based
 * positions, and gadget, window, file, preference and process registries keyed by numeric IDs,
 * whose Init methods must run before any of them is used.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Threading;
using System.ComponentModel;
using Microsoft.Win32;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using System.Diagnostics;
using PureBasic;


/// <summary>
/// All state lives in static fields and every member is static, so Main and the helpers share the
/// same registries and cursors.
/// </summary>
class Module
{
  /// <summary>
  /// Path of the log file from the LogFile preference; null when the preference is empty or
  /// missing, which turns file logging off in Procedure2.
  /// </summary>
  public static string v_LogFile;
  /// <summary>
  /// Program run on the written file when set; null skips that step.
  /// </summary>
  public static string v_FasmExe;
  /// <summary>
  /// Nonzero enables the optimizing pass; preference Optimize, default 1.
  /// </summary>
  public static int v_Optimize;
  /// <summary>
  /// Nonzero makes Procedure1 and Procedure2 update the window and pump its events; when zero the
  /// window is hidden.
  /// </summary>
  public static int v_ShowProgressbar;
  /// <summary>
  /// Result of OpenPreferences: 1 when the ini file opened, 0 when it was missing.
  /// </summary>
  public static int v_LoadfromIni;
  /// <summary>
  /// Where the result is written; defaults to the source path, so the input is overwritten in
  /// place.
  /// </summary>
  public static string v_DestinationAsmFile;
  /// <summary>
  /// File ID of the log; 0 until Procedure2 opens it on first use.
  /// </summary>
  public static int v_File_Log;
  /// <summary>
  /// Tick count taken before processing, subtracted for the summary's millisecond figure.
  /// </summary>
  public static int v_StartTime;
  /// <summary>
  /// Nonzero recreates the log on each run; zero appends to it.
  /// </summary>
  public static int v_OverwriteLog;
  /// <summary>
  /// Lines of the source file; its ce field is the cursor that Procedure3, Procedure4 and
  /// Procedure5 act on.
  /// </summary>
  public static PB_LL gll_Org_Asm;
  /// <summary>
  /// Counts of deleted, added and modified lines, mirrored into text gadgets 2, 4 and 3.
  /// </summary>
  public static int v_Opt_Statistic_Delete;
  public static int v_Opt_Statistic_Add;
  public static int v_Opt_Statistic_Modify;
  public static int v_Opt_Main_String_Type;
  /// <summary>
  /// Pending JMP: its list index plus 1, so 0 means none pending even when the JMP sits at index 0;
  /// cleared after the next code line is checked.
  /// </summary>
  public static int v_Opt_JMPRemove;
  /// <summary>
  /// Operand of that JMP, compared with the next code line after a colon is appended.
  /// </summary>
  public static string v_Opt_JMPRemove_Label;
  public static int v_Opt_SYS_StringEqual;
  public static string v_Opt_SYS_StringEqual_Label;
  /// <summary>
  /// Nonzero while a PUSH of a register is being followed toward a matching POP.
  /// </summary>
  public static int v_Opt_PUSHPOPRemove;
  /// <summary>
  /// Uppercase name of the pushed register, e.g. "EAX".
  /// </summary>
  public static string v_Opt_PUSHPOPRemove_Register;
  /// <summary>
  /// Index of the PUSH line, deleted when the POP matches.
  /// </summary>
  public static int v_Opt_PUSHPOPRemove_StartLine;
  /// <summary>
  /// Indices of MOV lines between PUSH and POP that address memory at ESP plus an offset of 4 or
  /// more; these offsets are lowered by 4 once the pair is removed.
  /// </summary>
  public static PB_LL gll_Opt_PUSHPOPRemove_EspModify;
  /// <summary>
  /// Set to 1 by each line that lets the tracking go on; a line that leaves it 0 ends tracking.
  /// </summary>
  public static int v_Opt_PUSHPOPRemove_Continue;
  /// <summary>
  /// Set when a MOV writes the tracked register or one of its 16- or 8-bit parts; ends tracking.
  /// </summary>
  public static int v_Opt_PUSHPOPRemove_RegisterChange;
  // Interne Definitionen
  internal static PB_Form _PB_GadgetList_CurrentWindow;
  /// <summary>
  /// Stack of containers; new gadgets go into the last entry, ContainerGadget and tab items push,
  /// CloseGadgetList pops.
  /// </summary>
  internal static ArrayList _PB_GadgetList_GadgetLists;
  /// <summary>
  /// Registries mapping program IDs to files, fonts, gadgets, images, sprites and windows, created
  /// by the Init methods.
  /// </summary>
  internal static PB_ID _PB_File_ID;
  internal static PB_ID _PB_Font_ID;
  internal static PB_ID _PB_Gadget_ID;
  internal static PB_ID _PB_Image_ID;
  internal static PB_ID _PB_Sprite_ID;
  internal static PB_ID _PB_Window_ID;
  /// <summary>
  /// Queue of PB_Message items consumed one per call by WindowEvent.
  /// </summary>
  internal static Queue _PB_Window_MsgQueue;
  /// <summary>
  /// Details of the event last returned by WindowEvent, read back through EventGadget, EventWindow
  /// and EventType.
  /// </summary>
  internal static int _PB_EventGadget;
  internal static int _PB_EventWindow;
  internal static int _PB_EventType;
  /// <summary>
  /// Open ini stream, null when none is open; each ReadPreference lookup rewinds it.
  /// </summary>
  internal static FileStream _PB_CurrentPreference;
  /// <summary>
  /// Started processes; a handle from RunProgram is the list index plus 1.
  /// </summary>
  internal static ArrayList _PB_Process;
  /// <summary>
  /// Last index used by the parameterless ProgramParameter; starts at 0 so the first call yields
  /// the first real argument.
  /// </summary>
  internal static int _PB_ProgramParameter_Index;

  /// <summary>
  /// Returns the text before the first ';', i.e. the line without its assembler comment; a line
  /// with no ';' comes back whole, e.g. "mov eax,1 ; x" gives "mov eax,1 ".
  /// </summary>
  public static string Procedure0(string p_string)
  {
    return StringField( p_string, 1, ";" );
  }

  /// <summary>
  /// Moves the progress bar to p_state (0 to 100), then drains every pending window event so the
  /// window repaints during the long loop; the events themselves are dropped.
  /// </summary>
  public static int Procedure1(int p_state)
  {

    if (v_ShowProgressbar != 0)
    {
      SetGadgetState(0, p_state);
      // Do
      while (WindowEvent() != 0);
      // Loop
    }

    return 0;
  }

  public static int Procedure2(string p_string)
  {

    if (v_ShowProgressbar != 0)
    {
      // Only the last 430 characters of the shown log are kept before appending, so the label text
      // stays bounded.
      SetGadgetText(1, Right(GetGadgetText(1), 430) + "\r\n" + p_string);
      // Do
      while (WindowEvent() != 0);
      // Loop
    }

    // The log file is opened on the first message and then stays open until Main closes it at
    // exit.
    if (v_LogFile != null)
    {
      if (v_File_Log == 0)
      {
        // With OverwriteLog set, CreateFile deletes any existing log first; otherwise OpenFile
        // opens or creates it and FileSeek moves to its end so messages are appended.
        if (v_OverwriteLog != 0) v_File_Log = CreateFile(-1, v_LogFile); else
        {
          v_File_Log = OpenFile(-1, v_LogFile);
          FileSeek(v_File_Log, Lof(v_File_Log));
        }
        // EndIf
      }

      if (v_File_Log != 0)
      {
        WriteStringN(v_File_Log, p_string);
        // Flushing after every line puts each message into the file as soon as it is logged.
        FlushFileBuffers(v_File_Log);
      }
      // EndIf
    }

    return 0;
  }

  /// <summary>
  /// Logs and deletes the current line; the caller must select it first. DeleteElement steps the
  /// cursor back one, so the next NextElement lands on the line that followed the deleted one.
  /// </summary>
  public static int Procedure3()
  {

    Procedure2("Deleting '" + (string) gll_Org_Asm.list[gll_Org_Asm.ce] + "'");
    DeleteElement(gll_Org_Asm);
    v_Opt_Statistic_Delete++;
    SetGadgetText(2, Str(v_Opt_Statistic_Delete));

    return 0;
  }

  /// <summary>
  /// Logs p_line, advances the cursor and inserts p_line at the new position, so it lands after the
  /// former current line and becomes current.
  /// </summary>
  public static int Procedure4(string p_line)
  {

    Procedure2("Adding '" + p_line + "'");
    NextElement(gll_Org_Asm);
    InsertElement(gll_Org_Asm);
    gll_Org_Asm.list[gll_Org_Asm.ce] = p_line;
    v_Opt_Statistic_Add++;
    SetGadgetText(4, Str(v_Opt_Statistic_Add));

    return 0;
  }

  /// <summary>
  /// Logs and replaces the current line's text with p_line; the cursor does not move.
  /// </summary>
  public static int Procedure5(string p_line)
  {

    Procedure2("Modify '" + (string) gll_Org_Asm.list[gll_Org_Asm.ce] + "' to '" + p_line + "'");
    gll_Org_Asm.list[gll_Org_Asm.ce] = p_line;
    v_Opt_Statistic_Modify++;
    SetGadgetText(3, Str(v_Opt_Statistic_Modify));

    return 0;
  }

  /// <summary>
  /// Windows Forms controls and dialogs need the main thread in a single-threaded apartment.
  /// Returns the exit code: 1 when the source can't be read or the program can't be started,
  /// otherwise 0 or the exit code of the program run on the output.
  /// </summary>
  [STAThread]
  public static int Main()
  {
    string v_SourceAsmFile;
    string v_Parameters;
    string v_Code;
    string v_Opcode;
    string v_Operand;
    string v_String;
    string v_Number;
    int v_Line;
    int v_Pos;
    int v_Program;
    int v_ExitCode;
    int i;

    // These create the registries that every later gadget, window, file and process call indexes
    // into, so they must run first.
    InitGadget();
    InitWindow();
    InitFile();
    InitProcess();
    // ll_type is the value AddElement and InsertElement store in a new element: an empty string
    // here, 0 for the index list below; ce = -1 means no current element.
    gll_Org_Asm = new PB_LL();
    gll_Org_Asm.list = new ArrayList();
    gll_Org_Asm.ll_type = "";
    gll_Org_Asm.ce = -1;
    gll_Opt_PUSHPOPRemove_EspModify = new PB_LL();
    gll_Opt_PUSHPOPRemove_EspModify.list = new ArrayList();
    gll_Opt_PUSHPOPRemove_EspModify.ll_type = 0;
    gll_Opt_PUSHPOPRemove_EspModify.ce = -1;

    // First command-line argument, or "" when there is none, in which case ReadFile fails and only
    // the error is logged.
    v_SourceAsmFile = ProgramParameter(0);

    // The ini file is looked up by a relative name, so it comes from the current working
    // directory; when it is missing every ReadPreference call returns its default.
    v_LoadfromIni = OpenPreferences("PureBasic.ini");
    v_LogFile = ReadPreferenceString("LogFile", "");
    // An empty value becomes null so later checks only test for null.
    if (v_LogFile == "") v_LogFile = null;
    // EndIf
    v_FasmExe = ReadPreferenceString("FasmExe", "");
    if (v_FasmExe == "") v_FasmExe = null;
    // EndIf
    v_Optimize = ReadPreferenceLong("Optimize", 1);
    v_ShowProgressbar = ReadPreferenceLong("ShowProgressbar", 1);
    v_OverwriteLog = ReadPreferenceLong("OverwriteLog", 0);
    v_DestinationAsmFile = ReadPreferenceString("DestinationAsmFile", "");
    if (v_DestinationAsmFile == "") v_DestinationAsmFile = v_SourceAsmFile;
    // EndIf
    ClosePreferences();

    v_StartTime = ElapsedMilliseconds();

    // Procedure3-5 write their counts also when the window is hidden
    OpenWindow(0, 0, 0, 460, 250, "Optimizing '" + v_SourceAsmFile + "'", 1);
    if (v_ShowProgressbar == 0) HideWindow(0, 1);
    // EndIf
    CreateGadgetList(WindowID(0));
    // Gadget IDs are fixed: 0 is the progress bar (0 to 100), 1 the bordered log label, 2, 3 and 4
    // the deleted, modified and added counters, 5 to 7 their captions.
    ProgressBarGadget(0, 10, 10, 440, 20, 0, 100);
    TextGadget(1, 10, 40, 440, 140, "", 0x20000);
    TextGadget(5, 10, 190, 80, 20, "Deleted:");
    TextGadget(2, 90, 190, 60, 20, "0");
    TextGadget(6, 160, 190, 80, 20, "Modified:");
    TextGadget(3, 240, 190, 60, 20, "0");
    TextGadget(7, 310, 190, 80, 20, "Added:");
    TextGadget(4, 390, 190, 60, 20, "0");

    // Stays 1 unless the source file is read; the success paths overwrite it below.
    v_ExitCode = 1;
    // ReadFile returns 0 on any open failure instead of throwing.
    if (ReadFile(0, v_SourceAsmFile) != 0)
    {
      // Do
      while (Eof(0) == 0)
      {
        // AddElement appends at the end and makes the new element current, so each line read goes
        // to the next index. ReadString swallows runs of CR, LF and NUL bytes, so blank lines are
        // not stored and are absent from the output.
        AddElement(gll_Org_Asm);
        gll_Org_Asm.list[gll_Org_Asm.ce] = ReadString(0);
      }
      // Loop
      CloseFile(0);

      if (v_Optimize != 0)
      {
        // ResetList puts the cursor at -1 so the first NextElement selects index 0; the loop stops
        // at the last index, and deletions shrink CountList as it goes.
        ResetList(gll_Org_Asm);
        // Do
        while (ListIndex(gll_Org_Asm) < CountList(gll_Org_Asm) - 1)
        {
          NextElement(gll_Org_Asm);
          // Percentage of lines reached, e.g. index 49 of 200 lines gives 50 * 100 / 200 = 25.
          Procedure1((ListIndex(gll_Org_Asm) + 1) * 100 / CountList(gll_Org_Asm));
          // Only the code part before any ';' is examined; lines empty after trimming are skipped
          // entirely, so they neither start nor cancel either optimization.
          v_Code = Trim(Procedure0((string) gll_Org_Asm.list[gll_Org_Asm.ce]));
          if (v_Code != "")
          {
            v_Line = ListIndex(gll_Org_Asm);
            // The opcode is the first space-separated word, uppercased, and the operand is the
            // rest, trimmed, e.g. "mov eax, [esp+8]" gives MOV and "eax, [esp+8]".
            v_Opcode = UCase(StringField(v_Code, 1, " "));
            v_Operand = Trim(Mid(v_Code, Len(v_Opcode) + 1, Len(v_Code)));

            // JMP removal
            if (v_Opt_JMPRemove != 0)
            {
              // A pending JMP is removed only when the very next code line is its target label
              // written exactly as the operand plus a colon; the match is case-sensitive.
              if (v_Code == v_Opt_JMPRemove_Label + ":")
              {
                // Subtracting 1 from the stored index + 1 selects the JMP line. After it is
                // deleted the label has moved up one place, so v_Line is lowered and reselected to
                // keep the cursor on the label.
                SelectElement(gll_Org_Asm, v_Opt_JMPRemove - 1);
                Procedure3();
                v_Line = v_Line - 1;
                SelectElement(gll_Org_Asm, v_Line);
              }
              // EndIf
              v_Opt_JMPRemove = 0;
            }
            // EndIf
            if (v_Opcode == "JMP")
            {
              // Stored as index + 1 so a JMP at index 0 still counts as pending, e.g. "jmp l_5"
              // followed by the code line "l_5:" deletes the jmp.
              v_Opt_JMPRemove = v_Line + 1;
              v_Opt_JMPRemove_Label = v_Operand;
            }
            // EndIf

            // PUSH/POP removal
            if (v_Opt_PUSHPOPRemove != 0)
            {
              // Cleared for every code line while tracking; only an accepted MOV sets it again, so
              // any other instruction, the matched POP included, ends the tracking at the bottom
              // of this block.
              v_Opt_PUSHPOPRemove_Continue = 0;
              // The POP must name the same register, compared uppercase, and no MOV since the PUSH
              // may have written to it.
              if (v_Opcode == "POP" && UCase(v_Operand) == v_Opt_PUSHPOPRemove_Register && v_Opt_PUSHPOPRemove_RegisterChange == 0)
              {
                // Without the PUSH, the stack is 4 bytes higher for each recorded MOV, so its ESP
                // offset is lowered by 4. For "mov eax,[esp+8]", v_Number is "+8", Val gives 8,
                // the new operand is "+4" and the line becomes "mov eax,[esp+4]"; an offset of
                // exactly 4 becomes "[esp]".
                for (i = 0; i < CountList(gll_Opt_PUSHPOPRemove_EspModify); i++)
                {
                  SelectElement(gll_Opt_PUSHPOPRemove_EspModify, i);
                  SelectElement(gll_Org_Asm, (int) gll_Opt_PUSHPOPRemove_EspModify.list[gll_Opt_PUSHPOPRemove_EspModify.ce]);
                  v_String = (string) gll_Org_Asm.list[gll_Org_Asm.ce];
                  // ESP is searched in the uppercased code part only, but the position is applied
                  // to the full line, which starts with the same text; the number is what lies
                  // between ESP and the next ']'.
                  v_Pos = FindString(UCase(Procedure0(v_String)), "ESP", 1);
                  v_Number = StringField(Mid(v_String, v_Pos + 3, Len(v_String)), 1, "]");
                  // Left keeps the text through "ESP", the new offset follows, and Mid appends
                  // whatever came after the old number.
                  if (Val(v_Number) > 4) v_Operand = "+" + Str(Val(v_Number) - 4); else v_Operand = "";
                  // EndIf
                  Procedure5(Left(v_String, v_Pos + 2) + v_Operand + Mid(v_String, v_Pos + 3 + Len(v_Number), Len(v_String)));
                }
                // Next
                SelectElement(gll_Org_Asm, v_Line);
                // The POP is deleted before the PUSH because it has the higher index. Both
                // deletions move every later line up by two, so v_Line - 2 sits just before the
                // line that followed the POP, which the next NextElement reaches.
                Procedure3();
                SelectElement(gll_Org_Asm, v_Opt_PUSHPOPRemove_StartLine);
                Procedure3();
                v_Line = v_Line - 2;
                SelectElement(gll_Org_Asm, v_Line);
              } else if (v_Opcode == "MOV")
              {
                // Destination operand of the MOV, the text before the first comma, uppercased.
                v_String = UCase(Trim(StringField(v_Operand, 1, ",")));
                // Matches the register itself, its 16-bit name (the last two letters, e.g. AX for
                // EAX, SI for ESI), and for registers ending in X their low and high bytes, e.g.
                // AL and AH for EAX.
                if (v_String == v_Opt_PUSHPOPRemove_Register || v_String == Right(v_Opt_PUSHPOPRemove_Register, 2) || (Right(v_Opt_PUSHPOPRemove_Register, 1) == "X" && (v_String == Mid(v_Opt_PUSHPOPRemove_Register, 2, 1) + "L" || v_String == Mid(v_Opt_PUSHPOPRemove_Register, 2, 1) + "H")))
                {
                  v_Opt_PUSHPOPRemove_RegisterChange = 1;
                } else
                {
                  // Another MOV may stay between PUSH and POP when it has no ESP at all, or
                  // exactly one ESP followed by an explicit "+N" with N at least 4 up to a ']';
                  // the latter are recorded. "[esp+8]" qualifies; "[esp]", "[esp+04]" and
                  // "[esp-4]" do not, because "+" + Str(Val) must give back the same text.
                  v_Pos = FindString(UCase(v_Code), "ESP", 1);
                  v_Number = StringField(Mid(UCase(v_Code), v_Pos + 3, Len(v_Code)), 1, "]");
                  if (v_Pos == 0) v_Opt_PUSHPOPRemove_Continue = 1; else if ("+" + Str(Val(v_Number)) == v_Number && Val(v_Number) >= 4 && FindString(UCase(v_Code), "ESP", v_Pos + 1) == 0)
                  {
                    AddElement(gll_Opt_PUSHPOPRemove_EspModify);
                    gll_Opt_PUSHPOPRemove_EspModify.list[gll_Opt_PUSHPOPRemove_EspModify.ce] = v_Line;
                    v_Opt_PUSHPOPRemove_Continue = 1;
                  }
                  // EndIf
                }
                // EndIf
              }
              // EndIf
              if (v_Opt_PUSHPOPRemove_Continue == 0 || v_Opt_PUSHPOPRemove_RegisterChange != 0) v_Opt_PUSHPOPRemove = 0;
              // EndIf
            }
            // EndIf
            if (v_Opcode == "PUSH" && Len(v_Operand) == 3 && FindString(" EAX EBX ECX EDX ESI EDI EBP ", " " + UCase(v_Operand) + " ", 1) != 0)
            {
              // Only a 3-letter operand from the listed registers, ESP excluded, starts tracking;
              // a PUSH met while tracking has already ended the previous tracking above, since it
              // is not a MOV.
              v_Opt_PUSHPOPRemove = 1;
              v_Opt_PUSHPOPRemove_Register = UCase(v_Operand);
              v_Opt_PUSHPOPRemove_StartLine = v_Line;
              // ClearList leaves the cursor alone; AddElement sets it to the appended index
              // anyway.
              ClearList(gll_Opt_PUSHPOPRemove_EspModify);
              v_Opt_PUSHPOPRemove_Continue = 1;
              v_Opt_PUSHPOPRemove_RegisterChange = 0;
            }
            // EndIf
          }
          // EndIf
        }
        // Loop
      }
      // EndIf

      CreateFile(0, v_DestinationAsmFile);
      // Every line, changed or not, is written with CR LF. CreateFile deletes any existing
      // destination first; the source is already closed, so the default of writing over it works.
      for (i = 0; i < CountList(gll_Org_Asm); i++)
      {
        SelectElement(gll_Org_Asm, i);
        WriteStringN(0, (string) gll_Org_Asm.list[gll_Org_Asm.ce]);
      }
      // Next
      CloseFile(0);
      // The summary goes to the window and log even when optimizing is off, with all counters then
      // 0.
      Procedure2("Deleted: " + Str(v_Opt_Statistic_Delete) + ", modified: " + Str(v_Opt_Statistic_Modify) + ", added: " + Str(v_Opt_Statistic_Add) + ", in " + Str(ElapsedMilliseconds() - v_StartTime) + " ms");

      v_ExitCode = 0;
      if (v_FasmExe != null)
      {
        // Arguments for the program: the output path, then every command-line argument after the
        // source path, each wrapped in double quotes.
        v_Parameters = Chr(34) + v_DestinationAsmFile + Chr(34);
        for (i = 1; i < CountProgramParameters(); i++)
        {
          v_Parameters = v_Parameters + " " + Chr(34) + ProgramParameter(i) + Chr(34);
        }
        // Next
        v_Program = RunProgram(v_FasmExe, v_Parameters, "", 1);
        // RunProgram with flag 1 waits for the program to finish, so its exit code can be read; it
        // returns 0 when the program could not be started.
        if (v_Program != 0)
        {
          v_ExitCode = ProgramExitCode(v_Program);
          Procedure2("'" + v_FasmExe + "' ended with exit code " + Str(v_ExitCode));
        } else
        {
          Procedure2("Can't start '" + v_FasmExe + "'");
          v_ExitCode = 1;
        }
        // EndIf
      }
      // EndIf
    } else
    {
      // The exit code stays 1 here.
      Procedure2("Can't read '" + v_SourceAsmFile + "'");
    }
    // EndIf

    CloseWindow(0);
    // The log is only open if Procedure2 ran with a log file set.
    if (v_File_Log != 0) CloseFile(v_File_Log);
    // EndIf

    return v_ExitCode;
  }


  // Zugriff auf Linked-Listen
  public static int AddElement(PB_LL LL)
  {
    // Appends a new element holding ll_type at the end, whatever the cursor, and makes it current;
    // the index ArrayList.Add returns is both cursor and result.
    return LL.ce = LL.list.Add(LL.ll_type);
  }
  /// <summary>
  /// Empties the list without touching ce.
  /// </summary>
  public static void ClearList(PB_LL LL)
  {
    LL.list.Clear();
  }
  public static int CountList(PB_LL LL)
  {
    return LL.list.Count;
  }
  /// <summary>
  /// Removes the current element and steps the cursor back one, so after deleting index 0 it is -1
  /// and NextElement then yields the new index 0.
  /// </summary>
  public static void DeleteElement(PB_LL LL)
  {
    LL.list.RemoveAt(LL.ce);
    LL.ce--;
  }
  /// <summary>
  /// Selects index 0 and returns 0 on both paths, also for an empty list.
  /// </summary>
  public static int FirstElement(PB_LL LL)
  {
    LL.ce = 0;
    if (LL.ce < LL.list.Count) return LL.ce;
    LL.ce = 0;
    return 0;
  }
  /// <summary>
  /// Inserts a new element at the cursor's index, moving the old current element one place later;
  /// the new element is current.
  /// </summary>
  public static int InsertElement(PB_LL LL)
  {
    LL.list.Insert(LL.ce, LL.ll_type);
    return LL.ce;
  }
  /// <summary>
  /// Selects the last index; -1 for an empty list.
  /// </summary>
  public static int LastElement(PB_LL LL)
  {
    return LL.ce = LL.list.Count - 1;
  }
  public static int ListIndex(PB_LL LL)
  {
    return LL.ce;
  }
  /// <summary>
  /// Stepping past the end wraps the cursor to 0 and returns 0, the same result as reaching index
  /// 0, so callers compare ListIndex with CountList instead.
  /// </summary>
  public static int NextElement(PB_LL LL)
  {
    LL.ce++;
    if (LL.ce < LL.list.Count) return LL.ce;
    LL.ce = 0;
    return 0;
  }
  /// <summary>
  /// Moves back with no lower bound.
  /// </summary>
  public static int PreviousElement(PB_LL LL)
  {
    return --LL.ce;
  }
  /// <summary>
  /// Cursor before the first element, so the next NextElement selects index 0.
  /// </summary>
  public static void ResetList(PB_LL LL)
  {
    LL.ce = -1;
  }
  /// <summary>
  /// No range check; the cursor takes Position as given.
  /// </summary>
  public static void SelectElement(PB_LL LL, int Position)
  {
    LL.ce = Position;
  }
  // Ende Zugriff auf Linked-Listen

  // Funktionen
  public static sbyte Asc(string character)
  {
    // Null or empty input gives 0; otherwise the first character's code, which Convert.ToByte
    // requires to be below 256.
    if ((character == null) || (character.Length == 0)) return 0;
    else return (sbyte) Convert.ToByte(character[0]);
  }
  /// <summary>
  /// Only the low 8 bits of CharCode are kept, so the result is a character from 0 to 255.
  /// </summary>
  public static string Chr(int CharCode)
  {
    return Convert.ToString(Convert.ToChar((byte) CharCode));
  }
  /// <summary>
  /// Positions are 1-based: start 1 searches from the first character and the result is 1-based, 0
  /// when not found, e.g. FindString("PUSH EAX", "EAX", 1) is 6.
  /// </summary>
  public static int FindString(string text, string stringtofind, int start)
  {
    if (text == null) return 0;
    else return text.IndexOf(stringtofind, start - 1) + 1;
  }
  /// <summary>
  /// Lowercase hexadecimal without prefix; negative values give their 8-digit two's complement
  /// form.
  /// </summary>
  public static string Hex(int Value)
  {
    return string.Format("{0:x}", Value);
  }
  /// <summary>
  /// Returns "" instead of throwing when len exceeds the text, is negative, or text is null.
  /// </summary>
  public static string Left(string text, int len)
  {
    try { return text.Substring(0, len); }
    catch (Exception) { }
    return "";
  }
  public static int Len(string text)
  {
    if (text == null) return 0;
    else return text.Length;
  }
  public static string LCase(string text)
  {
    if (text == null) return "";
    else return text.ToLower();
  }
  public static string LSet(string text, int Length)
  {
    if (text == null) return "";
    else return text.PadRight(Length);
  }
  public static string LTrim(string text)
  {
    if (text == null) return "";
    else return text.TrimStart(null);
  }
  /// <summary>
  /// start is 1-based and len is clipped at the end of the text, e.g. Mid("PUSH EAX", 5, 8) gives "
  /// EAX".
  /// </summary>
  public static string Mid(string text, int start, int len)
  {
    if (text == null) return "";
    start--;
    if (start + len > text.Length) len = text.Length - start;
    return text.Substring(start, len);
  }
  /// <summary>
  /// Returns the whole text when len is at least its length, e.g. Right("EAX", 2) is "AX".
  /// </summary>
  public static string Right(string text, int len)
  {
    if (text == null) return "";
    int pos = text.Length - len;
    if (pos <= 0) return text;
    return text.Substring(pos);
  }
  public static string RSet(string text, int Length)
  {
    if (text == null) return "";
    else return text.PadLeft(Length);
  }
  public static string RTrim(string text)
  {
    if (text == null) return "";
    else return text.TrimEnd(null);
  }
  public static string ReplaceString(string text, string searchstring, string replacestring)
  {
    if (text == null) return "";
    else return text.Replace(searchstring, replacestring);
  }
  /// <summary>
  /// Splits on the first character of seperator only and returns the index-th field, 1-based; a
  /// missing field, null text or empty separator gives "". Adjacent separators yield empty fields,
  /// e.g. field 2 of "a  b" split on " " is "".
  /// </summary>
  public static string StringField(string text, int index, string seperator)
  {
    try { return text.Split(seperator.Substring(0, 1).ToCharArray())[index - 1]; }
    catch (Exception) { };
    return "";
  }
  public static string Str(int Val)
  {
    return Val.ToString();
  }
  /// <summary>
  /// Formatted with en-us culture so the decimal separator is '.' whatever the system locale.
  /// </summary>
  public static string StrD(double Val)
  {
    return Val.ToString(CultureInfo.CreateSpecificCulture("en-us"));
  }
  public static string StrF(float Val)
  {
    return Val.ToString(CultureInfo.CreateSpecificCulture("en-us"));
  }
  public static string StrQ(long Val)
  {
    return Val.ToString();
  }
  /// <summary>
  /// flag 0, 1 and 2 truncate Val to 8, 16 and 32 bits before formatting, e.g. StrU(300, 0) is
  /// "44"; any other flag formats the full value.
  /// </summary>
  public static string StrU(ulong Val, int flag)
  {
    if (flag == 0) return ((byte)Val).ToString();
    if (flag == 1) return ((ushort)Val).ToString();
    if (flag == 2) return ((uint)Val).ToString();
    return Val.ToString();
  }
  public static string Space(int Number)
  {
    // Negative counts give "".
    if (Number < 0) return "";
    return new String(' ', Number);
  }
  public static string Trim(string text)
  {
    if (text == null) return "";
    else return text.Trim();
  }
  public static string UCase(string text)
  {
    if (text == null) return "";
    else return text.ToUpper();
  }
  /// <summary>
  /// int.Parse accepts a leading sign and surrounding spaces; anything else gives 0, e.g. Val("+8")
  /// is 8 and Val("8]") is 0. Main relies on the "+" form when reading ESP offsets.
  /// </summary>
  public static int Val(string val)
  {
    try { return int.Parse(val); }
    catch (System.Exception) { }
    return 0;
  }
  /// <summary>
  /// Parsed with en-us culture; 0 on failure.
  /// </summary>
  public static double ValD(string val)
  {
    try { return double.Parse(val, CultureInfo.CreateSpecificCulture("en-us")); }
    catch (Exception) { }
    return 0;
  }
  public static float ValF(string val)
  {
    try { return float.Parse(val, CultureInfo.CreateSpecificCulture("en-us")); }
    catch (Exception) { }
    return 0;
  }
  /// <summary>
  /// 0 on failure or overflow.
  /// </summary>
  public static long ValQ(string val)
  {
    try { return long.Parse(val); }
    catch (Exception) { }
    return 0;
  }
  // Ende Funktionen

  // Grafische Benutzeroberfläche
  public static void InitGadget()
  {
    // Must run before any gadget is created.
    _PB_Gadget_ID = new PB_ID();
    _PB_GadgetList_GadgetLists = new ArrayList();
  }
  /// <summary>
  /// WindowID is the value from WindowID(), looked up by handle; the form becomes the current
  /// window whose handlers new gadgets use, and is pushed as the container they go into.
  /// </summary>
  public static int CreateGadgetList(int WindowID)
  {
    _PB_GadgetList_GadgetLists.Add(_PB_GadgetList_CurrentWindow = (PB_Form) _PB_Window_ID.Get_ByHandle(WindowID));
    return 1;
  }
  public static void SetGadgetText(int GadgetID, string text)
  {
    ((Control) _PB_Gadget_ID.Get_Direct(GadgetID)).Text = text;
  }
  public static string GetGadgetText(int GadgetID)
  {
    return ((Control) _PB_Gadget_ID.Get_Direct(GadgetID)).Text;
  }
  /// <summary>
  /// Only a ProgressBar takes a state; other gadget types are left unchanged, and ProgressBar
  /// throws for a value outside Minimum to Maximum.
  /// </summary>
  public static void SetGadgetState(int GadgetID, int state)
  {
    object obj = _PB_Gadget_ID.Get(GadgetID);
    if (obj.GetType() == typeof(ProgressBar)) ((ProgressBar) obj).Value = state;
  }
  /// <summary>
  /// Negative IDs pass through; others are shifted by 1, the same scheme as WindowID.
  /// </summary>
  public static int GadgetID(int GadgetID)
  {
    if (GadgetID < 0) return GadgetID;
    else return GadgetID + 1;
  }
  public static object GadgetClassHandle(int GadgetID)
  {
    return _PB_Gadget_ID.Get(GadgetID);
  }
  public static int AddGadgetItem(int GadgetID, int pos, string text) { return AddGadgetItem(GadgetID, pos, text, 0, 0); }
  public static int AddGadgetItem(int GadgetID, int pos, string text, int ImageID) { return AddGadgetItem(GadgetID, pos, text, ImageID, 0); }
  /// <summary>
  /// pos -1 appends and any other pos inserts there. Each supported control type is checked in
  /// turn; other types are ignored and 1 is still returned.
  /// </summary>
  public static int AddGadgetItem(int GadgetID, int pos, string text, int ImageID, int flag)
  {
    object obj = _PB_Gadget_ID.Get(GadgetID);

    if (obj.GetType() == typeof(ComboBox))
    {
      ComboBox.ObjectCollection col = ((ComboBox) obj).Items;
      if (pos != -1) col.Insert(pos, text);
      else col.Add(text);
    }

    if (obj.GetType() == typeof(TabControl))
    {
      TabControl.TabPageCollection col = ((TabControl) obj).TabPages;
      TabPage page = new TabPage();
      page.Text = text;
      // Each new tab page is pushed as the current container, so gadgets created next go onto that
      // page until CloseGadgetList.
      _PB_GadgetList_GadgetLists.Add(page);
      if (pos != -1) col.Insert(pos, page);
      else col.Add(page);
    }

    if (obj.GetType() == typeof(TreeView))
    {
      TreeNodeCollection col = ((TreeView) obj).Nodes;
      if (pos != -1) col.Insert(pos, new TreeNode(text));
      else col.Add(text);
    }

    return 1;
  }
  /// <summary>
  /// Only ListView gadgets get the column.
  /// </summary>
  public static void AddGadgetColumn(int GadgetID, int pos, string text, int width)
  {
    object obj = _PB_Gadget_ID.Get(GadgetID);
    if (obj.GetType() == typeof(ListView)) ((ListView) obj).Columns.Add(text, width);
  }
  public static void SetActiveGadget(int GadgetID)
  {
    ((Control) _PB_Gadget_ID.Get(GadgetID)).Focus();
  }
  public static void SetGadgetColor(int GadgetID, int colortype, int color)
  {
    // color is packed with red in the lowest byte, green in the next and blue in the third, e.g.
    // 0x0000FF is pure red; alpha is fixed at 255.
    Color c = Color.FromArgb(255, color & 255, (color & 65280) >> 8, (color & 16711680) >> 16);

    // colortype 1 and 2 set text and background color, 4 to 6 set MonthCalendar parts and need
    // that control; 3 and other values do nothing.
    if (colortype == 1) { ((Control) _PB_Gadget_ID.Get(GadgetID)).ForeColor = c; return; }
    if (colortype == 2) { ((Control) _PB_Gadget_ID.Get(GadgetID)).BackColor = c; return; }
    if (colortype == 3) { return; }
    if (colortype == 4) { ((MonthCalendar) _PB_Gadget_ID.Get(GadgetID)).TitleForeColor = c; return; }
    if (colortype == 5) { ((MonthCalendar) _PB_Gadget_ID.Get(GadgetID)).TitleBackColor = c; return; }
    if (colortype == 6) { ((MonthCalendar) _PB_Gadget_ID.Get(GadgetID)).TrailingForeColor = c; return; }
  }
  public static int GetGadgetColor(int GadgetID, int colortype)
  {
    // ColorTranslator.ToWin32 gives back the same red-in-low-byte layout; unsupported colortypes
    // give 0.
    if (colortype == 1) return ColorTranslator.ToWin32(((Control) _PB_Gadget_ID.Get(GadgetID)).ForeColor);
    if (colortype == 2) return ColorTranslator.ToWin32(((Control) _PB_Gadget_ID.Get(GadgetID)).BackColor);
    if (colortype == 3) { }
    if (colortype == 4) return ColorTranslator.ToWin32(((MonthCalendar) _PB_Gadget_ID.Get(GadgetID)).TitleForeColor);
    if (colortype == 5) return ColorTranslator.ToWin32(((MonthCalendar) _PB_Gadget_ID.Get(GadgetID)).TitleBackColor);
    if (colortype == 6) return ColorTranslator.ToWin32(((MonthCalendar) _PB_Gadget_ID.Get(GadgetID)).TrailingForeColor);

    return 0;
  }
  public static void SetGadgetFont(int GadgetID, int FontID)
  {
    ((Control) _PB_Gadget_ID.Get(GadgetID)).Font = (Font) _PB_Font_ID.Get(FontID);
  }
  /// <summary>
  /// A new ToolTip component is created on each call.
  /// </summary>
  public static void GadgetToolTip(int GadgetID, string text)
  {
    ToolTip t = new ToolTip();
    t.SetToolTip((Control) _PB_Gadget_ID.Get(GadgetID), text);
  }
  /// <summary>
  /// Pops the container pushed last by CreateGadgetList, ContainerGadget or a tab item.
  /// </summary>
  public static void CloseGadgetList()
  {
    _PB_GadgetList_GadgetLists.RemoveAt(_PB_GadgetList_GadgetLists.Count - 1);
  }
  public static void FreeGadget(int GadgetID)
  {
    ((Control) _PB_Gadget_ID.Get(GadgetID)).Dispose();
  }
  /// <summary>
  /// Needs CreateGadgetList to have set the current window, whose handlers receive the gadget's
  /// mouse, focus and text events. A gadget already registered under the same ID is disposed first;
  /// when there is none the lookup's exception is ignored. Tag carries the ID, and the control goes
  /// into the innermost open container.
  /// </summary>
  public static int AddGadget(Control GadgetObject, int GadgetID, int x, int y, int width, int height)
  {
    try { ((Control) _PB_Gadget_ID.Get_Direct(GadgetID)).Dispose(); }
    catch (System.Exception) { }
    GadgetObject.Tag = GadgetID;
    GadgetObject.MouseDown += new MouseEventHandler(_PB_GadgetList_CurrentWindow._PBGadget_MouseDown);
    GadgetObject.GotFocus += new EventHandler(_PB_GadgetList_CurrentWindow._PBGadget_GotFocus);
    GadgetObject.LostFocus += new EventHandler(_PB_GadgetList_CurrentWindow._PBGadget_LostFocus);
    GadgetObject.TextChanged += new EventHandler(_PB_GadgetList_CurrentWindow._PBGadget_TextChanged);
    GadgetObject.Left = x;
    GadgetObject.Top = y;
    GadgetObject.Width = width;
    GadgetObject.Height = height;
    ((Control) _PB_GadgetList_GadgetLists[_PB_GadgetList_GadgetLists.Count - 1]).Controls.Add(GadgetObject);
    return _PB_Gadget_ID.Add(GadgetID, GadgetObject);
  }
  /// <summary>
  /// Like AddGadget, except width and height size the client area, excluding borders.
  /// </summary>
  public static int AddGadget_ClientSize(Control GadgetObject, int GadgetID, int x, int y, int width, int height)
  {
    try { ((Control) _PB_Gadget_ID.Get_Direct(GadgetID)).Dispose(); }
    catch (System.Exception) { }
    GadgetObject.Tag = GadgetID;
    GadgetObject.MouseDown += new MouseEventHandler(_PB_GadgetList_CurrentWindow._PBGadget_MouseDown);
    GadgetObject.GotFocus += new EventHandler(_PB_GadgetList_CurrentWindow._PBGadget_GotFocus);
    GadgetObject.LostFocus += new EventHandler(_PB_GadgetList_CurrentWindow._PBGadget_LostFocus);
    GadgetObject.TextChanged += new EventHandler(_PB_GadgetList_CurrentWindow._PBGadget_TextChanged);
    GadgetObject.Left = x;
    GadgetObject.Top = y;
    GadgetObject.ClientSize = new Size(width, height);
    ((Control) _PB_GadgetList_GadgetLists[_PB_GadgetList_GadgetLists.Count - 1]).Controls.Add(GadgetObject);
    return _PB_Gadget_ID.Add(GadgetID, GadgetObject);
  }
  public static int ButtonGadget(int GadgetID, int x, int y, int width, int height, string text)
  {
    Button b = new Button();
    b.Text = text;
    return AddGadget(b, GadgetID, x, y, width, height);
  }
  public static int ButtonGadget(int GadgetID, int x, int y, int width, int height, string text, int flag)
  {
    Button b = new Button();
    b.Text = text;
    // Bit 0x200 is checked last, so it wins when both alignment bits are set.
    if ((flag & 0x100) != 0) b.TextAlign = ContentAlignment.MiddleLeft;
    if ((flag & 0x200) != 0) b.TextAlign = ContentAlignment.MiddleRight;
    return AddGadget(b, GadgetID, x, y, width, height);
  }
  public static int ButtonImageGadget(int GadgetID, int x, int y, int width, int height, int ImageID)
  {
    Button b = new Button();
    b.Image = (Image) _PB_Image_ID.Get_ByHandle(ImageID);
    return AddGadget(b, GadgetID, x, y, width, height);
  }
  public static int CalendarGadget(int GadgetID, int x, int y, int width, int height)
  {
    MonthCalendar c = new MonthCalendar();
    return AddGadget(c, GadgetID, x, y, width, height);
  }
  public static int CheckBoxGadget(int GadgetID, int x, int y, int width, int height, string text) { return CheckBoxGadget(GadgetID, x, y, width, height, text, 0); }
  public static int CheckBoxGadget(int GadgetID, int x, int y, int width, int height, string text, int flag)
  {
    CheckBox c = new CheckBox();
    c.Text = text;
    // Flags are compared whole here, not as bits.
    if (flag == 0x300) c.TextAlign = ContentAlignment.MiddleCenter;
    if (flag == 0x200) c.TextAlign = ContentAlignment.MiddleRight;
    return AddGadget(c, GadgetID, x, y, width, height);
  }
  public static int ComboBoxGadget(int GadgetID, int x, int y, int width, int height)
  {
    return ComboBoxGadget(GadgetID, x, y, width, height, 0);
  }
  public static int ComboBoxGadget(int GadgetID, int x, int y, int width, int height, int flag)
  {
    ComboBox c = new ComboBox();
    // Unless flag has every bit of 66 set, the combo box only allows picking from its list.
    if ((flag & 66) != 66) c.DropDownStyle = ComboBoxStyle.DropDownList;
    return AddGadget(c, GadgetID, x, y, width, height);
  }
  public static int ContainerGadget(int GadgetID, int x, int y, int width, int height) { return ContainerGadget(GadgetID, x, y, width, height, 0); }
  /// <summary>
  /// The container is pushed after being added, so later gadgets go inside it until
  /// CloseGadgetList.
  /// </summary>
  public static int ContainerGadget(int GadgetID, int x, int y, int width, int height, int flag)
  {
    ContainerControl c = new ContainerControl();

    int ret = AddGadget(c, GadgetID, x, y, width, height);
    _PB_GadgetList_GadgetLists.Add(c);
    return ret;
  }
  public static int DateGadget(int GadgetID, int x, int y, int width, int height)
  {
    DateTimePicker dt = new DateTimePicker();
    return AddGadget(dt, GadgetID, x, y, width, height);
  }
  public static int EditorGadget(int GadgetID, int x, int y, int width, int height)
  {
    RichTextBox r = new RichTextBox();
    return AddGadget(r, GadgetID, x, y, width, height);
  }
  public static int Frame3DGadget(int GadgetID, int x, int y, int width, int height, string text)
  {
    GroupBox g = new GroupBox();
    g.Text = text;
    return AddGadget(g, GadgetID, x, y, width, height);
  }
  public static int ImageGadget(int GadgetID, int x, int y, int width, int height, int ImageID)
  {
    PictureBox p = new PictureBox();
    p.Image = (Image) _PB_Image_ID.Get_ByHandle(ImageID);
    return AddGadget(p, GadgetID, x, y, width, height);
  }
  public static int IPAddressGadget(int GadgetID, int x, int y, int width, int height)
  {
    IPAddressControl c = new IPAddressControl();
    return AddGadget(c, GadgetID, x, y, width, height);
  }
  /// <summary>
  /// Details view with one initial column titled title.
  /// </summary>
  public static int ListIconGadget(int GadgetID, int x, int y, int width, int height, string title, int titlewidth)
  {
    ListView l = new ListView();
    l.Columns.Add(title, titlewidth);
    l.View = View.Details;
    return AddGadget(l, GadgetID, x, y, width, height);
  }
  /// <summary>
  /// A ListBox sized by its client area.
  /// </summary>
  public static int ListViewGadget(int GadgetID, int x, int y, int width, int height)
  {
    ListBox l = new ListBox();
    return AddGadget_ClientSize(l, GadgetID, x, y, width, height);
  }
  public static int OptionGadget(int GadgetID, int x, int y, int width, int height, string text)
  {
    RadioButton r = new RadioButton();
    r.Text = text;
    return AddGadget(r, GadgetID, x, y, width, height);
  }
  /// <summary>
  /// A TabControl; its pages are added through AddGadgetItem.
  /// </summary>
  public static int PanelGadget(int GadgetID, int x, int y, int width, int height)
  {
    TabControl t = new TabControl();
    return AddGadget_ClientSize(t, GadgetID, x, y, width, height);
  }
  public static int ProgressBarGadget(int GadgetID, int x, int y, int width, int height, int minimum, int maximum)
  {
    ProgressBar p = new ProgressBar();
    p.Minimum = minimum;
    p.Maximum = maximum;
    return AddGadget(p, GadgetID, x, y, width, height);
  }
  public static int StringGadget(int GadgetID, int x, int y, int width, int height, string text)
  {
    return StringGadget(GadgetID, x, y, width, height, text, 0);
  }
  /// <summary>
  /// Flag bits combine: 0x800 read-only, 32 password masking, 0x20000 no border, 4 multiline.
  /// </summary>
  public static int StringGadget(int GadgetID, int x, int y, int width, int height, string text, int flag)
  {
    TextBox t = new TextBox();
    t.Text = text;
    if ((flag & 0x800) != 0) t.ReadOnly = true;
    if ((flag & 32) != 0) t.UseSystemPasswordChar = true;
    if ((flag & 0x20000) != 0) t.BorderStyle = BorderStyle.None;
    if ((flag & 4) != 0) t.Multiline = true;
    return AddGadget(t, GadgetID, x, y, width, height);
  }
  public static int TextGadget(int GadgetID, int x, int y, int width, int height, string text)
  {
    Label l = new Label();
    l.Text = text;
    return AddGadget(l, GadgetID, x, y, width, height);
  }
  public static int TextGadget(int GadgetID, int x, int y, int width, int height, string text, int flag)
  {
    Label l = new Label();
    l.Text = text;
    // 0x20000 gives a sunken border; bit 2 is checked after bit 1, so right alignment wins when
    // both are set.
    if ((flag & 0x20000) != 0) l.BorderStyle = BorderStyle.Fixed3D;
    if ((flag & 1) != 0) l.TextAlign = ContentAlignment.TopCenter;
    if ((flag & 2) != 0) l.TextAlign = ContentAlignment.TopRight;
    return AddGadget(l, GadgetID, x, y, width, height);
  }
  public static int TrackBarGadget(int GadgetID, int x, int y, int width, int height, int minimum, int maximum)
  {
    TrackBar t = new TrackBar();
    t.Minimum = minimum;
    t.Maximum = maximum;
    return AddGadget(t, GadgetID, x, y, width, height);
  }
  public static int TreeGadget(int GadgetID, int x, int y, int width, int height)
  {
    TreeView t = new TreeView();
    return AddGadget(t, GadgetID, x, y, width, height);
  }
  public static int WebGadget(int GadgetID, int x, int y, int width, int height, string url)
  {
    WebBrowser w = new WebBrowser();
    // An invalid url is ignored and the browser starts empty.
    try { w.Url = new Uri(url); }
    catch (System.Exception) { }
    return AddGadget(w, GadgetID, x, y, width, height);
  }
  // Fenster
  public static void InitWindow()
  {
    // Must run before OpenWindow and WindowEvent.
    _PB_Window_ID = new PB_ID();
    _PB_Window_MsgQueue = new Queue();
  }
  public static int OpenWindow(int WindowID, int x, int y, int width, int height, string title) { return OpenWindow(WindowID, x, y, width, height, title, 0); }
  /// <summary>
  /// A window already registered under WindowID is disposed first. Bit 1 of flag centers the new
  /// one in the primary screen's working area, e.g. 460 wide on a 1920-wide area gives x = 730. Tag
  /// is set to the registry result minus 1 when that result is nonnegative.
  /// </summary>
  public static int OpenWindow(int WindowID, int x, int y, int width, int height, string title, int flag)
  {
    PB_Form f = new PB_Form(x, y, width, height, title);
    int ret;
    try { ((PB_Form) _PB_Window_ID.Get_Direct(WindowID)).Dispose(); }
    catch (System.Exception) { }
    if ((flag & 1) != 0)
    {
      Size bound = Screen.PrimaryScreen.WorkingArea.Size;
      f.SetDesktopLocation((bound.Width - width) / 2, (bound.Height - height) / 2);
    }
    f.Show();
    ret = _PB_Window_ID.Add(WindowID, f);
    f.Closing += new CancelEventHandler(f._PBWindow_Closing);
    f.Paint += new PaintEventHandler(f._PBWindow_Paint);
    if (ret >= 0)
    { f.Tag = ret - 1; return ret; }
    else
    { f.Tag = ret; return ret; }
  }
  /// <summary>
  /// Polls WindowEvent every 8 ms until it yields a nonzero event.
  /// </summary>
  public static int WaitWindowEvent()
  {
    int i;
    while (true)
    {
      i = WindowEvent();
      if (i != 0) break;
      Thread.Sleep(8);
    }
    return i;
  }
  /// <summary>
  /// Gives up after TimeOut milliseconds and returns 0; elapsed time is a TickCount difference.
  /// </summary>
  public static int WaitWindowEvent(int TimeOut)
  {
    int i; int t = Environment.TickCount;
    while (true)
    {
      i = WindowEvent();
      if (i != 0 || Environment.TickCount - t > TimeOut) break;
      Thread.Sleep(8);
    }
    return i;
  }
  /// <summary>
  /// Returns at most one queued event per call and stores its window, type and gadget for
  /// EventWindow, EventType and EventGadget. When the queue is empty, Application.DoEvents
  /// processes pending Windows messages, whose handlers may queue events, and the queue is checked
  /// once more; 0 means nothing happened.
  /// </summary>
  public static int WindowEvent()
  {
    PB_Message m;
    if (_PB_Window_MsgQueue.Count > 0)
    {
      // genau eine Nachricht auslesen
      m = (PB_Message) _PB_Window_MsgQueue.Dequeue();
      _PB_EventWindow = m.Window;
      _PB_EventType = m.EventType;
      _PB_EventGadget = m.Gadget;
      return m.Event;
    }
    Application.DoEvents();
    if (_PB_Window_MsgQueue.Count > 0)
    {
      // eine weitere Nachricht im Queue gefunden, danach schicken
      m = (PB_Message) _PB_Window_MsgQueue.Dequeue();
      _PB_EventWindow = m.Window;
      _PB_EventType = m.EventType;
      _PB_EventGadget = m.Gadget;
      return m.Event;
    }
    return 0;
  }
  /// <summary>
  /// Nonnegative IDs are shifted by 1, the same scheme as GadgetID.
  /// </summary>
  public static int WindowID(int ID)
  {
    if (ID < 0) return ID;
    else return ID + 1;
  }
  public static Graphics WindowOutput(int ID)
  {
    return ((PB_Form) _PB_Window_ID.Get(ID)).CreateGraphics();
  }
  public static int EventGadget()
  {
    return _PB_EventGadget;
  }
  public static int EventWindow()
  {
    return _PB_EventWindow;
  }
  public static int EventType()
  {
    return _PB_EventType;
  }
  /// <summary>
  /// state 0 shows the window; any other value hides it.
  /// </summary>
  public static void HideWindow(int WindowID, int state)
  {
    PB_Form f = (PB_Form) _PB_Window_ID.Get(WindowID);
    if (state == 0) f.Visible = true; else f.Visible = false;
  }
  public static string GetWindowTitle(int WindowID)
  {
    return ((PB_Form) _PB_Window_ID.Get(WindowID)).Text;
  }
  public static void SetWindowTitle(int WindowID, string title)
  {
    ((PB_Form) _PB_Window_ID.Get(WindowID)).Text = title;
  }
  /// <summary>
  /// Client area size, without borders and title bar.
  /// </summary>
  public static int WindowHeight(int WindowID)
  {
    return ((PB_Form) _PB_Window_ID.Get(WindowID)).ClientSize.Height;
  }
  public static int WindowWidth(int WindowID)
  {
    return ((PB_Form) _PB_Window_ID.Get(WindowID)).ClientSize.Width;
  }
  /// <summary>
  /// Outer position of the form.
  /// </summary>
  public static int WindowX(int WindowID)
  {
    return ((PB_Form) _PB_Window_ID.Get(WindowID)).Left;
  }
  public static int WindowY(int WindowID)
  {
    return ((PB_Form) _PB_Window_ID.Get(WindowID)).Top;
  }
  public static void CloseWindow(int WindowID)
  {
    ((PB_Form) _PB_Window_ID.Get(WindowID)).Dispose();
  }
  // Dateiverwaltung
  public static void InitFile()
  {
    _PB_File_ID = new PB_ID();
  }
  /// <summary>
  /// An existing file is deleted before a new empty one is created, so no old content remains.
  /// </summary>
  public static int CreateFile(int FileID, string FileName)
  {
    if (File.Exists(FileName)) File.Delete(FileName);
    return _PB_File_ID.Add(FileID, File.Create(FileName));
  }
  /// <summary>
  /// Opens read-write, creating the file when absent; the position starts at 0, so appending needs
  /// a FileSeek to Lof.
  /// </summary>
  public static int OpenFile(int FileID, string FileName)
  {
    return _PB_File_ID.Add(FileID, File.Open(FileName, FileMode.OpenOrCreate));
  }
  /// <summary>
  /// Read-only; any failure, such as a missing file or an empty name, returns 0 instead of
  /// throwing.
  /// </summary>
  public static int ReadFile(int FileID, string FileName)
  {
    try { return _PB_File_ID.Add(FileID, File.Open(FileName, FileMode.Open, FileAccess.Read)); }
    catch (Exception) { }
    return 0;
  }
  /// <summary>
  /// 1 once the position has reached the length.
  /// </summary>
  public static int Eof(int FileID)
  {
    return ((FileStream) _PB_File_ID.Get(FileID)).Length == ((FileStream) _PB_File_ID.Get(FileID)).Position ? 1 : 0;
  }
  public static void FlushFileBuffers(int FileID)
  {
    ((FileStream) _PB_File_ID.Get(FileID)).Flush();
  }
  public static long Lof(int FileID)
  {
    return ((FileStream) _PB_File_ID.Get(FileID)).Length;
  }
  public static long Loc(int FileID)
  {
    return ((FileStream) _PB_File_ID.Get(FileID)).Position;
  }
  public static void FileSeek(int FileID, long Position)
  {
    ((FileStream) _PB_File_ID.Get(FileID)).Position = Position;
  }
  public static byte ReadByte(int FileID)
  {
    return (byte) ((FileStream) _PB_File_ID.Get(FileID)).ReadByte();
  }
  /// <summary>
  /// Reads bytes up to the next NUL, LF or CR, or end of file, turning each byte into the character
  /// with the same code. It then consumes the whole run of NUL, CR and LF bytes that follows and
  /// steps back onto the first other byte, so "a\r\n\r\nb" yields "a" then "b" and empty lines
  /// after a line are never returned.
  /// </summary>
  public static string ReadString(int FileID)
  {
    FileStream f = (FileStream) _PB_File_ID.Get(FileID);
    StringBuilder s = new StringBuilder();
    // auf Zeilenende bzw. auf EOF prüfen
    while (true) {
      int v = f.ReadByte();
      if ((v == 0) || (v == 10) || (v == 13)) { break; }
      else if (v == -1) { return s.ToString(); }
      else { s.Append(Convert.ToChar(v)); }
    }
    // der File-Pointer steht schon am nächsten Zeichen
    int i = 0;
    do
    {
      i = f.ReadByte();
    }
    while ((i == 0) || (i == 10) || (i == 13));
    // Only steps back when a byte was read; at end of file the position stays at the end so Eof
    // reports 1.
    if (i != -1) { f.Position--; return s.ToString(); }
    return s.ToString();
  }
  /// <summary>
  /// Encodes Text with the code page passed to Encoding.GetEncoding and writes every resulting
  /// byte.
  /// </summary>
  public static void WriteString(int FileID, string Text)
  {
    ((FileStream) _PB_File_ID.Get(FileID)).Write(Encoding.GetEncoding(28605).GetBytes(Text), 0, Encoding.GetEncoding(28605).GetByteCount(Text));
  }
  /// <summary>
  /// Appends CR LF.
  /// </summary>
  public static void WriteStringN(int FileID, string Text)
  {
    WriteString(FileID, Text + "\r\n");
  }
  public static int CloseFile(int FileID)
  {
    ((FileStream) _PB_File_ID.Get(FileID)).Close();
    return 1;
  }
  // Preferences-API
  public static int OpenPreferences(string Filename)
  {
    // Only a missing file becomes a 0 result; other open errors propagate.
    try
    {
      _PB_CurrentPreference = File.Open(Filename, FileMode.Open, FileAccess.Read);
    }
    catch (FileNotFoundException) { return 0; }
    return 1;
  }
  /// <summary>
  /// Finds the first line whose text before the first '=' equals ValueName when trimmed and
  /// compared case-insensitively, and returns the trimmed text after that '=', e.g. "  LogFile =
  /// out.log" gives "out.log". Lines without '=', such as section headers, are skipped; a missing
  /// key or no open file returns defaultval.
  /// </summary>
  public static string ReadPreferenceString(string ValueName, string defaultval)
  {
    if (_PB_CurrentPreference != null)
    {
      StreamReader s = new StreamReader(_PB_CurrentPreference);
      string v;
      int p;
      do
      {
        v = s.ReadLine();
        if (v == null) break;
        p = v.IndexOf("=");
      }
      while (!((p != -1) && (string.Compare(v.Substring(0, p).Trim(), ValueName, true) == 0))); // case-insensitive compare
      if (v != null) defaultval = v.Substring(v.IndexOf("=") + 1).Trim();
      // Rewinding lets the next lookup, which builds a new StreamReader, start from the top again.
      _PB_CurrentPreference.Position = 0;
    }
    return defaultval;
  }
  public static int ReadPreferenceLong(string ValueName, int defaultval)
  {
    if (_PB_CurrentPreference != null)
    {
      StreamReader s = new StreamReader(_PB_CurrentPreference);
      string v;
      int p;
      do
      {
        v = s.ReadLine();
        if (v == null) break;
        p = v.IndexOf("=");
      }
      while (!((p != -1) && (string.Compare(v.Substring(0, p).Trim(), ValueName, true) == 0))); // case-insensitive compare
      // int.Parse throws when the value is not a whole number; a missing key returns defaultval.
      if (v != null) defaultval = int.Parse(v.Substring(v.IndexOf("=") + 1).Trim());
      _PB_CurrentPreference.Position = 0;
    }
    return defaultval;
  }
  public static long ReadPreferenceQuad(string ValueName, long defaultval)
  {
    if (_PB_CurrentPreference != null)
    {
      // Reuses the string lookup with a null default so a missing key can be told apart from an
      // empty value.
      string v = ReadPreferenceString(ValueName, null);
      if (v != null) defaultval = long.Parse(v);
    }
    return defaultval;
  }
  public static float ReadPreferenceFloat(string ValueName, float defaultval)
  {
    if (_PB_CurrentPreference != null)
    {
      string v = ReadPreferenceString(ValueName, null);
      if (v != null) defaultval = float.Parse(v, CultureInfo.CreateSpecificCulture("en-us"));
    }
    return defaultval;
  }
  public static double ReadPreferenceDouble(string ValueName, double defaultval)
  {
    if (_PB_CurrentPreference != null)
    {
      string v = ReadPreferenceString(ValueName, null);
      if (v != null) defaultval = double.Parse(v, CultureInfo.CreateSpecificCulture("en-us"));
    }
    return defaultval;
  }
  public static int ClosePreferences()
  {
    // The stream is set to null, so a second call does nothing and later reads return their
    // defaults.
    if (_PB_CurrentPreference != null) { _PB_CurrentPreference.Close(); _PB_CurrentPreference = null; }
    return 1;
  }
  // Programme ausführen
  public static void InitProcess()
  {
    _PB_Process = new ArrayList();
  }
  public static int CountProgramParameters()
  {
    return Environment.GetCommandLineArgs().Length - 1; // Programmname aussen vor lassen
  }
  /// <summary>
  /// Each call returns the next argument, starting with the first after the program name, and ""
  /// once they run out.
  /// </summary>
  public static string ProgramParameter()
  {
    try
    { return Environment.GetCommandLineArgs()[_PB_ProgramParameter_Index = _PB_ProgramParameter_Index + 1]; }
    catch (IndexOutOfRangeException) { return ""; }
  }
  /// <summary>
  /// index 0 is the first argument after the program name; out of range gives "".
  /// </summary>
  public static string ProgramParameter(int index)
  {
    try
    { return Environment.GetCommandLineArgs()[index + 1]; }
    catch (IndexOutOfRangeException) { return ""; }
  }
  public static int RunProgram(string file)
  {
    try
    {
      // Handles are the list index plus 1, so 0 can signal that starting failed.
      return _PB_Process.Add(System.Diagnostics.Process.Start(new ProcessStartInfo(file))) + 1;
    }
    catch (Exception) { }
    return 0;
  }
  public static int RunProgram(string file, string args, string wrkdir)
  {
    try
    {
      return _PB_Process.Add(System.Diagnostics.Process.Start(new ProcessStartInfo(file, args) { WorkingDirectory = wrkdir })) + 1;
    }
    catch (Exception) { };
    return 0;
  }
  public static int RunProgram(string file, string args, string wrkdir, int flag)
  {
    try
    {
      ProcessStartInfo ps = new ProcessStartInfo(file, args);
      ps.WorkingDirectory = wrkdir;
      // Bit 8 redirects standard output for ReadProgramString and AvailableProgramOutput, which
      // requires UseShellExecute off; bit 1 blocks until the program has exited.
      if ((flag & 8) != 0) { ps.UseShellExecute = false; ps.RedirectStandardOutput = true; }
      System.Diagnostics.Process p = System.Diagnostics.Process.Start(ps);
      int ret = _PB_Process.Add(p);
      if ((flag & 1) != 0) p.WaitForExit();
      return ret + 1;
    }
    catch (Exception) { }
    return 0;
  }
  public static int AvailableProgramOutput(int Prg)
  {
    // Prg is a handle from RunProgram, hence the index Prg - 1.
    return (((System.Diagnostics.Process) _PB_Process[Prg - 1]).StandardOutput.EndOfStream == false) ? (1) : (0);
  }
  public static int ProgramExitCode(int Prg)
  {
    // Process.ExitCode throws while the program is still running, so this needs a finished
    // process, as RunProgram's wait flag gives.
    return ((System.Diagnostics.Process) _PB_Process[Prg - 1]).ExitCode;
  }
  public static int ProgramRunning(int Prg)
  {
    return (((System.Diagnostics.Process) _PB_Process[Prg - 1]).HasExited == false) ? (1) : (0);
  }
  public static string ReadProgramString(int Prg)
  {
    // Reads one line of redirected output; needs RunProgram flag 8.
    return ((System.Diagnostics.Process) _PB_Process[Prg - 1]).StandardOutput.ReadLine();
  }
  // MessageRequester
  public static int MessageRequester(string title, string text)
  {
    // Returns the DialogResult as an int.
    return (int) MessageBox.Show(text, title);
  }
  public static int MessageRequester(string title, string text, int flag)
  {
    // The low 4 bits of flag pick the buttons, the remaining bits the icon.
    return (int) MessageBox.Show(text, title, (MessageBoxButtons) (flag & 15), (MessageBoxIcon) (flag & -16));
  }
  public static string OpenFileRequester(string title, string defaultfilename, string pattern, int patternposition)
  {
    OpenFileDialog d = new OpenFileDialog();
    d.Title = title;
    d.InitialDirectory = defaultfilename;
    d.Filter = pattern;
    d.FilterIndex = patternposition;
    // defaultfilename serves as the starting directory; the dialog result is not checked, so a
    // cancelled dialog returns FileName as it stands, "" by default.
    d.ShowDialog();
    return d.FileName;
  }
  public static string SaveFileRequester(string title, string defaultfilename, string pattern, int patternposition)
  {
    SaveFileDialog d = new SaveFileDialog();
    d.Title = title;
    d.InitialDirectory = defaultfilename;
    d.Filter = pattern;
    d.FilterIndex = patternposition;
    d.ShowDialog();
    return d.FileName;
  }
  // Systemfunktionen
  public static void Delay(int ms)
  {
    Thread.Sleep(ms);
  }
  public static int ElapsedMilliseconds()
  {
    // Milliseconds since system start; only differences between two readings are meaningful.
    return Environment.TickCount;
  }
  public static int Print(string text)
  {
    // Writes to the console without a newline; PrintN adds one.
    System.Console.Write(text);
    return 1;
  }
  public static int PrintN(string text)
  {
    System.Console.WriteLine(text);
    return 1;
  }
}
