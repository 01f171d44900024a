/*
 * Carries an exception and an arbitrary data object to event handlers; both are set in the
 * constructor and read-only afterwards.
 */
using System;

namespace JalviRel
{
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exceptObj, object data)
        {
            this.ExceptionObject = exceptObj;
            this.Data = data;
        }

        public Exception ExceptionObject { get; private set; }

        public object Data { get; private set; }
    }
}
