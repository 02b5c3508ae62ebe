/*
 * Defines plain records and small helpers: structs holding shared-file, MIME-type and per-client
 * transfer fields, a wrapper pairing a TcpClient with its stream and server number, a cursor over
 * the two object lists of a PB_ID, and a holder for directory entries with a current-entry index.
 * Each struct's Init only sets its string fields to empty strings. The cursor is read with Get and
 * moved with Next.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using PB;
using PureBasic;
using System.Windows.Forms;
namespace PB
{
    [StructLayout(LayoutKind.Auto)]
    public struct c_SharedFile
    {
        public string f_Filename;

        public int f_ID;

        public int f_Used;

        // Functions:
        public void Init()
        {
            this.f_Filename = "";
        }
    }
    [StructLayout(LayoutKind.Auto)]
    public struct c_MIMEType
    {
        public string f_Extension;

        public string f_MIME;

        // Functions:
        public void Init()
        {
            this.f_Extension = "";
            this.f_MIME = "";
        }
    }
    [StructLayout(LayoutKind.Auto)]
    public struct c_ClientList
    {
        public int f_ClientID;

        public string f_DataBuffer;

        public string f_ContentBuffer;

        public int f_ContentBufferLen;

        public int f_TransmitFile;

        public int f_TransmitPos;

        public int f_TransmitLength;

        public int f_Status;

        // Functions:
        public void Init()
        {
            this.f_DataBuffer = "";
            this.f_ContentBuffer = "";
        }
    }
}
public sealed class PB_Network_TCPConnection
{
    public int ServerID;

    public TcpClient Client;

    public NetworkStream Stream;

    public PB_Network_TCPConnection(int ServerID, TcpClient Client)
    {
        this.ServerID = ServerID;
        this.Client = Client;
        // The stream is taken once here, and Close shuts it before the client.
        this.Stream = Client.GetStream();
    }

    // Functions:
    public void Close()
    {
        this.Stream.Close();
        this.Client.Close();
    }
}
public class PB_ID_Enum
{
    private PB_ID IDClass;

    private int i;

    public PB_ID_Enum(PB_ID IDClass)
    {
        this.IDClass = IDClass;
        // Starting at minus the PBAny count makes Get visit ObjectsArea_PBAny before ObjectsArea.
        this.i = -IDClass.ObjectsArea_PBAny.Count;
    }

    // Functions:
    public int GetID()
    {
        // Non-negative positions map to IDs counted from 1, so position 0 gives 1, while negative
        // positions are returned unchanged.
        if (this.i >= 0)
        {
            return this.i + 1;
        }
        else
        {
            return this.i;
        }
    }

    public object Get()
    {
        // Position i maps to index -i-1, so with three entries i=-3 reads index 2 and i=-1 reads
        // index 0; null slots are skipped.
        while (this.i < 0)
        {
            object result = this.IDClass.ObjectsArea_PBAny[-this.i - 1];
            if (result != null)
            {
                return result;
            }
            this.i++;
        }
        while (this.i < this.IDClass.ObjectsArea.Count)
        {
            object result = this.IDClass.ObjectsArea[this.i];
            if (result != null)
            {
                return result;
            }
            this.i++;
        }
        return null;
    }

    /// <summary>
    /// Get does not move past the object it returns, so callers call Next to reach the following
    /// one.
    /// </summary>
    public void Next()
    {
        this.i++;
    }

    public void Delete()
    {
        if (this.i >= 0)
        {
            this.IDClass.ObjectsArea.RemoveAt(this.i);
        }
        else
        {
            this.IDClass.ObjectsArea_PBAny.RemoveAt(-this.i - 1);
        }
    }
}
public sealed class PB_Directory
{
    public PB_DirectoryEntry[] DirectoryEntries;

    public int currententry;
}
[StructLayout(LayoutKind.Auto)]
public struct PB_DirectoryEntry
{
    public string name;

    public int entrytype;
}
