using System;
using System.Net;

namespace Sydenor.Backend.Api
{
	/// <summary>
	/// A failed API operation.
	/// </summary>
	public class ApiException : BackendException
	{
		public ApiException(string message) : base(message) { }
		public ApiException(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>
	/// The server was not reached or the connection broke (no answer).
	/// </summary>
	public class ApiNetworkException : ApiException
	{
		public ApiNetworkException(string message, Exception innerException) : base(message, innerException) { }
	}

	/// <summary>
	/// The server answered with an error: HTTP status, error code and message of the answer.
	/// </summary>
	public class ApiErrorException : ApiException
	{
		public readonly HttpStatusCode StatusCode;
		public readonly string Code;

		public ApiErrorException(HttpStatusCode statusCode, string code, string message) : base(message)
		{
			StatusCode = statusCode;
			Code = code;
		}

		public ApiErrorException(HttpStatusCode statusCode, string code, string message, Exception innerException) : base(message, innerException)
		{
			StatusCode = statusCode;
			Code = code;
		}
	}
}
