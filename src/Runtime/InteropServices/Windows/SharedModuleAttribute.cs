/*
 * Same as the Linux attribute of this name, but in the Windows namespace: one per class, inherited
 * by subclasses, version fixed at construction.
 */
using System;

namespace JalviRel.Runtime.InteropServices.Windows
{
    /// <summary>
    /// 多个项目共享的 Windows 平台模块，Version 为代码修改的时间版本
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    class SharedModuleAttribute : Attribute
    {
        /// <summary>
        /// 代码修改的时间版本
        /// </summary>
        public int Version
        {
            get;
            private set;
        }

        public SharedModuleAttribute(int version)
        {
            Version = version;
        }
    }
}
