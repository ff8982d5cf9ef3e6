/*
 * Follows InnerException links to the last one; an exception with no inner exception is returned
 * itself.
 */
using System;

namespace DorvaDor
{
    public static class ExceptionExtensions
    {
        /// <summary>The innermost exception of the chain.</summary>
        public static Exception GetRootException(this Exception ex)
        {
            while (ex.InnerException != null)
                ex = ex.InnerException;
            return ex;
        }
    }
}
