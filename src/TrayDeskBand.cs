using System;
using System.Runtime.InteropServices;

namespace XMC
{
    /// <summary>
    /// The Windows shell's interface for showing and hiding a registered desk band on the taskbar.
    /// A failed call throws COMException.
    /// </summary>
    [ComImport]
    [Guid("6D67E846-5B9C-4DB8-9CBC-DDE12F4254F1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITrayDeskBand
    {
        void ShowDeskBand([In, MarshalAs(UnmanagedType.LPStruct)] Guid clsid);
        void HideDeskBand([In, MarshalAs(UnmanagedType.LPStruct)] Guid clsid);
    }

    /// <summary>
    /// The shell's class behind ITrayDeskBand.
    /// </summary>
    [ComImport]
    [Guid("E6442437-6C68-4F52-94DD-2CFED267EFB9")]
    public class TrayDeskBand
    {
    }
}
