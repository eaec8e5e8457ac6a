/*
 * SendSnapshot writes a "SNAP START" text marker, then the snapshot ID's bytes. Flushing first
 * makes sure the marker reaches the stream before the raw bytes.
 */
using Tornelia.Stone.Resources;
using UnityEngine;

public static partial class ResourceCheckerBackend
{
    public static void Initialize()
    {
        
    }

    private static void SendSnapshot(System.IO.StreamWriter writter)
    {
        Snap snap = GenerateSnapshotForRemote();
        
        writter.Write("SNAP START");
        writter.Flush();
        byte[] idBytes = snap.ID.ToByteArray();
        writter.BaseStream.Write(idBytes, 0, idBytes.Length);
    }
}
