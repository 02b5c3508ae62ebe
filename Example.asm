; Example listing in the FASM style of the PureBasic compiler
format MS COFF
section '.code' code readable executable
public PureBasicStart
PureBasicStart:
; If a = 1
  MOV    ebx,dword [v_a]
  CMP    ebx,1
  JNE   _EndIf2
; x = Add(2, 3)
  PUSH   eax
  MOV    ebx,dword [esp+8]
  MOV    dword [v_x],ebx
  POP    eax
  JMP   _EndIf2
; EndIf
_EndIf2:
  RET
section '.data' data readable writeable
v_a rd 1
v_x rd 1
