/*
 * An exception type that only passes its message to Exception.
 */
using System;

namespace QuariNor
{
    public class LorlerixException : Exception
    {
        public LorlerixException(string message) : base(message)
        { 
        }
    }
}
