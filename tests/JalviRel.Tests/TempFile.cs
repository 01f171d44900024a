using System;
using System.IO;

namespace JalviRel.Tests
{
    /// <summary>
    /// A temporary file path for one test class instance, deleted afterwards.
    /// </summary>
    public abstract class TempFile : IDisposable
    {
        protected readonly string path = Path.GetTempFileName();

        public virtual void Dispose()
        {
            File.Delete(path);
        }
    }
}
