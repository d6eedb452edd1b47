/*
 * Exception type thrown by the client's service calls, in most cases carrying the original error
 * as its inner exception.
 */
using System;

namespace ReminderCore
{
    /// <summary>Исключение Web-сервиса</summary>
    public class WebServiceException : Exception
    {
        public WebServiceException()
            : base() { }

        public WebServiceException(String message)
            : base(message) { }

        public WebServiceException(String message, Exception innerException)
            : base(message, innerException) { }
    }
}
