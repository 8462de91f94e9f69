using log4net;
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace QuariNor
{
    /// <summary>
    /// Wraps an Interop object so it can sit in a using block.
    /// </summary>
    public class DisposableCom<T> : IDisposable
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public T resource { get; }

        private string name;

        public DisposableCom(T mailItem, string name)
        {
            resource = mailItem;
            this.name = name;
        }

        public void Dispose()
        {
            if (resource != null)
            {
                // Only checks whether the resource is a COM object; the result is not used and no
                // reference is released.
                Marshal.IsComObject(resource);
            }
        }
    }
}
