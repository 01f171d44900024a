/*
 * An internal interface that exposes a single IntPtr handle for Windows interop.
 */
using System;

namespace JalviRel.Runtime.InteropServices.Windows
{
    internal interface IHandle
    {
        IntPtr Handle { get; }
    }
}
