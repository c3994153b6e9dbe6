using System;
using System.Net;
using System.Text.Json.Serialization;

namespace ModuleApiProxyLib
{
    /// <summary>
    /// An <see cref="ModuleApiException"/> can be thrown by the ModuleApiProxy calls.
    /// </summary>
    public class ModuleApiException : Exception
    {
        /// <summary>
        /// Gets the status code.
        /// </summary>
        /// <value>The status code.</value>
        public int StatusCode { get; set; }

        /// <summary>
        /// Gets the status code name.
        /// </summary>
        /// <value>The status code name.</value>
        public HttpStatusCode? StatusCodeName { get; set; }

        /// <summary>
        /// Gets the result content.
        /// </summary>
        /// <value>The RESTful web service response content.</value>
        public string? Content { get; set; }

        /// <summary>
        /// HTTP Content length
        /// </summary>
        public long? ContentLength { get; set; }

        /// <summary>
        /// HTTP Content type
        /// </summary>
        public string? ContentType { get; set; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string? ErrorMessage { get; set; }
        
        /// <summary>
        /// NOAH error type
        /// </summary>
        public NoahExceptionType? NoahError { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleApiException"/> class.
        /// </summary>
        public ModuleApiException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleApiException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ModuleApiException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleApiException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The inner exception.</param>
        public ModuleApiException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleApiException"/> class.
        /// </summary>
        /// <param name="statusCode">HTTP status code value returned from RESTful web service call.</param>
        /// <param name="statusCodeName">HTTP status code name returned from RESTful web service call.</param>
        /// <param name="content">HTTP content returned from RESTful web service call.</param>
        /// <param name="contentLength">The length of the content in bytes.</param>
        /// <param name="contentType">The type of the content.</param>
        /// <param name="errorMessage">Error message return with HTTP content.</param>
        /// <param name="noahError">The type of the NOAH error.</param>
        [JsonConstructor]
        public ModuleApiException(int statusCode, HttpStatusCode statusCodeName, string? content, long? contentLength, string? contentType, string? errorMessage, NoahExceptionType noahError)
        {
            // This is the constructor System.Text.Json uses, matching parameters to properties by
            // name. StatusCode keeps the raw integer, so it is kept even when it has no named
            // HttpStatusCode member. The base Exception message is not set here, so Message falls
            // back to the default text and the details are read from these properties.
            StatusCode = statusCode;
            StatusCodeName = statusCodeName;
            Content = content;
            ContentLength = contentLength;
            ContentType = contentType;
            ErrorMessage = errorMessage;
            // The nullable properties are always assigned a value here, because this constructor
            // takes non-nullable statusCodeName and noahError. They stay null only with the other
            // constructors.
            NoahError = noahError;
        }
    }
}
