/*
 * Wraps a value so that a using block releases its COM reference when the block ends, and
 * EmailMessage relies on it for Outlook's attachment collection and for each attachment while
 * copying them.
 */
using log4net;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace QuariNor
{
    public class DisposableCom<T> : IDisposable
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public T resource { get; }

        private string name;

        private bool released;

        public DisposableCom(T resource, string name)
        {
            this.resource = resource;
            this.name = name;
        }

        /// <summary>
        /// Releases this wrapper's reference to a COM object once; a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            // Marshal.IsComObject screens out a T that is a plain managed object, for which
            // ReleaseComObject would throw an ArgumentException.
            if (resource != null && !released && Marshal.IsComObject(resource))
            {
                Marshal.ReleaseComObject(resource);
                released = true;
            }
        }
    }
}
