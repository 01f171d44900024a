/*
 * Abstract CriticalHandle base in which IntPtr.Zero is the invalid value. Subclasses supply
 * ReleaseHandle, which the runtime skips while IsInvalid is true.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace JalviRel
{
    public abstract class CriticalHandleZeroIsInvalid : CriticalHandle
    {
        // Methods
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected CriticalHandleZeroIsInvalid() : base(System.IntPtr.Zero)
        {
        }
        /// <summary>
        /// The base is built with Zero, and the given value is stored afterwards through SetHandle.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected CriticalHandleZeroIsInvalid(System.IntPtr preexistingHandle) : base(System.IntPtr.Zero)
        {
            base.SetHandle(preexistingHandle);
        }

        public System.IntPtr DangerousGetHandle()
        {
            return this.handle;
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
