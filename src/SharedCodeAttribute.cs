/*
 * Assembly-level attribute that records an integer version for shared code. Only one may be
 * applied per assembly, and only the constructor sets Version.
 */
using System;

namespace JalviRel
{
    /// <summary>
    /// 公共代码，多个项目共享
    /// 表示源路径中各工作目录下Source/Common/SharedByProject目录的实参数据
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = true)]
    class SharedCodeAttribute : Attribute
    {
        /// <summary>
        /// 2021/06/04
        /// </summary>
        public const int Version_20210604 = 20210604;

        /// <summary>
        /// 代码修改的时间版本
        /// </summary>
        public int Version
        { 
            get;
            private set;
        }

        public SharedCodeAttribute(int version)
        {
            Version = version;
        }
    }
}
