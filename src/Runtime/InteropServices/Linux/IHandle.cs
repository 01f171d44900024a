/*
 * An internal interface that exposes a single IntPtr handle for Linux interop.
 */
using System;

namespace JalviRel.Runtime.InteropServices.Linux
{
    internal interface IHandle
    {
        IntPtr Handle { get; }
    }
}
