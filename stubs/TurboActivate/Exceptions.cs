// Stands in for the exceptions of the TurboActivate licensing library.
using System;

namespace TurboFloatLicensing
{
    /// <summary>
    /// A licence operation failed.
    /// </summary>
    public class TurboActivateException : Exception
    {
        public TurboActivateException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The activation servers could not be reached.
    /// </summary>
    public class InternetException : TurboActivateException
    {
        public InternetException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The product details could not be read. Not a <see cref="TurboActivateException"/>: callers catch both.
    /// </summary>
    public class ProductDetailsException : Exception
    {
    }
}
