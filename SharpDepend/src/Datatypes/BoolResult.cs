using System;

namespace SharpDepend.Datatypes
{
    /// <summary>
    /// Describes if an appropriate operation succeded or failed.
    /// </summary>
    public struct BoolResult
    {
        /// <summary>
        /// Status of an appropritate operation.
        /// </summary>
        public bool Success;

        public Exception Error;

        public BoolResult(Exception error)
        {
            Error = error;
            Success = false;
        }

        /// <summary>
        /// Success is true and Error is left null.
        /// </summary>
        public static readonly BoolResult Succeded = new BoolResult() { Success = true };

        /// <summary>
        /// The true and false operators let a BoolResult stand directly in an if condition, which
        /// tests Success.
        /// </summary>
        public static bool operator true(BoolResult result)
        {
            return result.Success;
        }
        public static bool operator false(BoolResult result)
        {
            return !result.Success;
        }

    }
}
