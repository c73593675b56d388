/*
 * Represents an error result by the exception that caused it, held in a public field.
 */
using System;

namespace GalmeNo.RalmeVex.Result
{
    public   class ErrorResult:IResult
    {
        public Exception error;
    }
}
