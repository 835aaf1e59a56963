/*
 * Extracts a 7z archive through the native extract7z. The progress and total-files arrays are
 * pinned so the native code can write counts into them, and they stay valid only until the handles
 * are freed after the call.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class Un7zip
{
    [DllImport(
           "un7zip",
            EntryPoint = "extract7z")]
    internal static extern int extract7z(string srcFile, string dstPath, IntPtr process, IntPtr totalFiles);

    public static int doExtract7z(string srcFile, string dstPath, int[] progress, int[] totalFilesPtr)
    {
        GCHandle progressHandle = GCHandle.Alloc(progress, GCHandleType.Pinned);
        GCHandle totalFilesHandle = GCHandle.Alloc(totalFilesPtr, GCHandleType.Pinned);
        int res = extract7z(srcFile, dstPath, progressHandle.AddrOfPinnedObject(), totalFilesHandle.AddrOfPinnedObject());
        progressHandle.Free();
        totalFilesHandle.Free();
        return res;
    }
}
