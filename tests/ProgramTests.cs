/*
 * Drives the optimizer end to end by running PureBasic.exe under mono in a fresh temp folder with
 * a generated PureBasic.ini and source.asm. Each end-to-end test then checks the exit code and
 * some of the rewritten listing, the log file and standard output. A second group calls the Module
 * procedures directly, after building the progress window they update and setting the static
 * Module fields each one reads. Those fields and windows are shared static state, so test
 * parallelization is switched off for the whole assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProgramTests
{
  /// <summary>
  /// Climbs four folders from the test output folder to the stub assembler in stubs/fasm. The full
  /// path is both written into FasmExe and expected verbatim in the log.
  /// </summary>
  internal static readonly string Fasm = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/fasm"));

  // Runs PureBasic.exe under mono in a new folder holding PureBasic.ini and source.asm, as users start it.
  internal static int Run(string p_Ini, string p_Listing, string p_Arguments, out string p_Folder, out string p_Output)
  {
    // A GUID in "N" form gives each call its own folder, so runs never see one another's files.
    p_Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(p_Folder);
    File.WriteAllText(Path.Combine(p_Folder, "PureBasic.ini"), p_Ini);
    // A null listing leaves source.asm absent, which is how the missing-source case is produced.
    if (p_Listing != null) File.WriteAllText(Path.Combine(p_Folder, "source.asm"), p_Listing);
    ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PureBasic.exe") + "\" " + p_Arguments);
    info.WorkingDirectory = p_Folder;
    info.UseShellExecute = false;
    info.RedirectStandardOutput = true;
    using (Process program = Process.Start(info))
    {
      // Standard output is read to its end before WaitForExit, because waiting first could block
      // once the pipe buffer fills.
      p_Output = program.StandardOutput.ReadToEnd();
      program.WaitForExit();
      return program.ExitCode;
    }
  }

  [Fact]
  public void StartOptimizesWritesLogsAndAssembles()
  {
    string folder, output;
    // The JMP only skips a comment line to reach its own label, so it is the one line removed. The
    // log, the stub assembler and the output file all come from the ini.
    int code = Run("LogFile=log.txt\nFasmExe=" + Fasm + "\nDestinationAsmFile=out.asm\n",
                   "  MOV   eax,1 ; a = 1\n  JMP   _EndIf2\n; EndIf\n_EndIf2:\n  RET\n", "source.asm -s 1", out folder, out output);
    Assert.Equal(0, code);
    Assert.Equal(new[] { "  MOV   eax,1 ; a = 1", "; EndIf", "_EndIf2:", "  RET" }, File.ReadAllLines(Path.Combine(folder, "out.asm")));
    Assert.Contains("out.asm: 4 lines", output);
    string[] log = File.ReadAllLines(Path.Combine(folder, "log.txt"));
    // In order, the log holds each deleted line, then the totals line, then the assembler's exit
    // line.
    Assert.Equal("Deleting '  JMP   _EndIf2'", log[0]);
    Assert.StartsWith("Deleted: 1, modified: 0, added: 0, in ", log[1]);
    Assert.Equal("'" + Fasm + "' ended with exit code 0", log[2]);
  }

  [Fact]
  public void StartFailsOnMissingSourceOrAssembler()
  {
    string folder, output;
    // Without source.asm the run stops with exit code 1, and the log gets only the read error.
    Assert.Equal(1, Run("LogFile=log.txt\nFasmExe=" + Fasm + "\n", null, "source.asm", out folder, out output));
    Assert.Equal(new[] { "Can't read 'source.asm'" }, File.ReadAllLines(Path.Combine(folder, "log.txt")));
    // Here the listing exists but the assembler path doesn't. The run still fails with 1, and
    // source.asm is left exactly as written.
    Assert.Equal(1, Run("LogFile=log.txt\nFasmExe=no-such-fasm\nShowProgressbar=0\n", "  RET\n", "source.asm", out folder, out output));
    Assert.EndsWith("Can't start 'no-such-fasm'", File.ReadAllText(Path.Combine(folder, "log.txt")).Trim());
    Assert.Equal(new[] { "  RET" }, File.ReadAllLines(Path.Combine(folder, "source.asm")));
  }

  [Fact]
  public void Procedure0GivesTheCodePart()
  {
    // The code part is everything before the ';' with trailing blanks kept, so a comment-only line
    // yields an empty string.
    Assert.Equal("  MOV eax,1 ", Module.Procedure0("  MOV eax,1 ; a = 1"));
    Assert.Equal("", Module.Procedure0("; If a = 1"));
  }

  // The progress window's gadgets as the start creates them, for the procedures called alone.
  static void OpenProgressWindow()
  {
    Module.InitGadget();
    Module.InitWindow();
    Module.InitFile();
    Module.OpenWindow(0, 0, 0, 300, 200, "test");
    Module.CreateGadgetList(Module.WindowID(0));
    // Gadget 0 is the progress bar and gadgets 1 to 4 are the text fields the procedures write to.
    // A null v_LogFile keeps Procedure2 away from any file.
    Module.ProgressBarGadget(0, 0, 0, 300, 20, 0, 100);
    for (int i = 1; i <= 4; i++) Module.TextGadget(i, 0, 20 * i, 300, 20, "0");
    Module.v_ShowProgressbar = 1;
    Module.v_LogFile = null;
  }

  [Fact]
  public void Procedure1And2ShowProgressAndLog()
  {
    OpenProgressWindow();
    // Procedure1 sets the bar's value directly: 40 in gives 40 on the bar.
    Module.Procedure1(40);
    Assert.Equal(40, ((System.Windows.Forms.ProgressBar) Module.GadgetClassHandle(0)).Value);
    Module.Procedure2("first");
    // Procedure2 appends its text to gadget 1 after a CR LF.
    Assert.EndsWith("\r\nfirst", Module.GetGadgetText(1));

    string log = Path.GetTempFileName();
    File.WriteAllText(log, "old\r\n");
    Module.v_ShowProgressbar = 0;
    Module.v_LogFile = log;
    // With overwrite on, the old content is replaced, so the file ends as "a\r\n".
    Module.v_OverwriteLog = 1;
    // Resetting v_File_Log to 0 makes the next Procedure2 open the file anew. The handle is closed
    // after each call so the content can be read.
    Module.v_File_Log = 0;
    Module.Procedure2("a");
    Module.CloseFile(Module.v_File_Log);
    Assert.Equal("a\r\n", File.ReadAllText(log));
    // With overwrite off, the same file is appended to, giving "a\r\nb\r\n".
    Module.v_OverwriteLog = 0;
    Module.v_File_Log = 0;
    Module.Procedure2("b");
    Module.CloseFile(Module.v_File_Log);
    Assert.Equal("a\r\nb\r\n", File.ReadAllText(log));
    Module.v_File_Log = 0;
    Module.CloseWindow(0);
  }

  [Fact]
  public void Procedure3To5EditTheCurrentLineAndCount()
  {
    OpenProgressWindow();
    Module.v_Opt_Statistic_Delete = Module.v_Opt_Statistic_Add = Module.v_Opt_Statistic_Modify = 0;
    Module.gll_Org_Asm = new PureBasic.PB_LL();
    Module.gll_Org_Asm.list = new System.Collections.ArrayList(new[] { "a", "b", "c" });
    Module.SelectElement(Module.gll_Org_Asm, 1);
    // Procedure3 removes the current line "b" and steps back, so index 0 ("a") becomes current.
    Module.Procedure3();
    Assert.Equal(0, Module.ListIndex(Module.gll_Org_Asm));
    // Procedure4 adds "x" after "a", and Procedure5 replaces that current line with "y", leaving
    // a, y, c.
    Module.Procedure4("x");
    Module.Procedure5("y");
    Assert.Equal(new object[] { "a", "y", "c" }, Module.gll_Org_Asm.list.ToArray());
    // Each of the three calls raised one counter, so each counter gadget shows 1.
    Assert.Equal("1", Module.GetGadgetText(2));
    Assert.Equal("1", Module.GetGadgetText(3));
    Assert.Equal("1", Module.GetGadgetText(4));
    Module.CloseWindow(0);
  }

  [Fact]
  public void JmpRemoval()
  {
    string folder, output;
    // A JMP is dropped only when its target label follows with just comment lines between, so the
    // first and last JMPs go. The JMP over a MOV and the one to an absent label stay. Lowercase
    // and a trailing comment don't stop the match.
    Run("ShowProgressbar=0\nDestinationAsmFile=out.asm\n",
        "  JMP   _EndIf2\n; EndIf\n_EndIf2:\n  JMP   l_a\n  MOV   eax,1\nl_a:\n  JMP   l_b\n  jmp   l_c ; again\nl_c:\n", "source.asm", out folder, out output);
    Assert.Equal(new[] { "; EndIf", "_EndIf2:", "  JMP   l_a", "  MOV   eax,1", "l_a:", "  JMP   l_b", "l_c:" },
                 File.ReadAllLines(Path.Combine(folder, "out.asm")));
  }

  [Fact]
  public void PushPopRemoval()
  {
    string folder, output;
    // Only the PUSH eax/POP eax pair is removed, and the esp offsets between them drop by 4 in
    // their own case (esp+8 to esp+4, ESP+4 to ESP). The pairs around a write to bl, a read at
    // [esp] and a CALL are all kept.
    Run("ShowProgressbar=1\nLogFile=log.txt\nDestinationAsmFile=out.asm\n",
        "  PUSH  eax\n  MOV   ebx,dword [esp+8]\n; comment\n  mov   ecx,dword [ESP+4]\n  MOV   dword [v_x],ebx\n  POP   eax\n" +
        "  PUSH  ebx\n  MOV   bl,1\n  POP   ebx\n  PUSH  ecx\n  MOV   eax,dword [esp]\n  POP   ecx\n  PUSH  edx\n  CALL  _f\n  POP   edx\n", "source.asm", out folder, out output);
    Assert.Equal(new[] { "  MOV   ebx,dword [esp+4]", "; comment", "  mov   ecx,dword [ESP]", "  MOV   dword [v_x],ebx",
                         "  PUSH  ebx", "  MOV   bl,1", "  POP   ebx", "  PUSH  ecx", "  MOV   eax,dword [esp]", "  POP   ecx", "  PUSH  edx", "  CALL  _f", "  POP   edx" },
                 File.ReadAllLines(Path.Combine(folder, "out.asm")));
    // The fifth log line holds the totals: the two deleted lines and the two rewritten offsets.
    Assert.StartsWith("Deleted: 2, modified: 2, added: 0", File.ReadAllLines(Path.Combine(folder, "log.txt"))[4]);
  }
}
