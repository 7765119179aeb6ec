/*
 * Turns an exception into readable text. Each exception becomes a "TypeName: message" line, inner
 * exceptions are walked recursively, and aggregate exceptions are flattened so that every wrapped
 * failure is reported.
 */
using System;
using System.Text;

namespace Tekla.DataSharing.BlobProxyFacade
{
    public static class ExceptionHelper
    {
        public static string GetErrorMessage(Exception exception)
        {
            var errorMessage = new StringBuilder();

            if (exception is AggregateException)
            {
                // Flatten unwraps nested aggregates, so only leaf exceptions reach the recursive
                // call, and the aggregate's own message is never appended.
                var aggregateException = ((AggregateException)exception).Flatten();

                foreach (var exceptionItem in aggregateException.InnerExceptions)
                {
                    errorMessage.AppendLine(GetErrorMessage(exceptionItem));
                }
            }
            else
            {
                errorMessage.Append(exception.GetType().Name);
                errorMessage.Append(": ");
                errorMessage.AppendLine(exception.Message);
                errorMessage.Append(exception.InnerException == null ? String.Empty : GetErrorMessage(exception.InnerException));
            }

            return errorMessage.ToString();
        }
    }
}
