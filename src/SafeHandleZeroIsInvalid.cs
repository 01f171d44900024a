/*
 * Abstract SafeHandle base in which IntPtr.Zero is the invalid value. ownsHandle tells the runtime
 * whether to call the subclass's ReleaseHandle for this handle.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace JalviRel
{
    [SecurityCritical]
    public abstract class SafeHandleZeroIsInvalid : SafeHandle
    {
        // Methods
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected SafeHandleZeroIsInvalid(bool ownsHandle) : base(System.IntPtr.Zero, ownsHandle)
        {
        }
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected SafeHandleZeroIsInvalid(System.IntPtr preexistingHandle, bool ownsHandle) : base(System.IntPtr.Zero, ownsHandle)
        {
            // The base starts at Zero, and the given value is stored afterwards through SetHandle.
            base.SetHandle(preexistingHandle);
        }

        // Properties
        public override bool IsInvalid
        {
            [SecurityCritical]
            get
            {
                return this.handle == System.IntPtr.Zero;
            }
        }
    }
}
