/*
 * Exception type with the three usual constructors; the update check throws it carrying a redirect
 * address.
 */
using System;

namespace Obrotro.MSILogAnalyzer
{
    [Serializable]
    public class GenericException : Exception
    {
        public GenericException() { }
        public GenericException(string message) : base(message) { }
        public GenericException(string message, Exception innerException) : base(message, innerException) { }
    }

}
