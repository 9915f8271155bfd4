using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using fastJSON;
using PeldaRia.Logging;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http;
using Sydenor.Utils;

namespace Sydenor.Backend.Api
{
	/// <summary>
	/// One call of the REST API giving a T. The subclass names the path (Uri), the HttpMethod and the parameters
	/// (SetUpParameters: the query of a GET or DELETE, the form of a POST or PUT), and parses the JSON answer:
	/// ParseResult gets the parsed JSON (object, array, number, string or null) and hands objects to
	/// ParseResultObject and arrays to ParseResultArray.
	/// An error answer is {"error": code, "message": text} with a non-2xx status.
	/// </summary>
	public abstract class ApiOperation<T>
	{
		private static readonly NLogger log = SydenorLogger.GetLogger();

		protected abstract string Uri { get; }

		protected virtual HttpMethod HttpMethod => HttpMethod.Get;

		protected virtual void SetUpParameters(IDictionary<string, string> p)
		{
		}

		protected virtual T ParseResult(object obj)
		{
			switch (obj)
			{
				case IDictionary<string, object> json:
					return ParseResultObject(json);
				case IList<object> array:
					return ParseResultArray(array);
				case null:
					return default;
				case T value:
					return value;
				default:
					throw new FormatException($"Unexpected result: {obj.GetType().Name}");
			}
		}

		protected virtual T ParseResultObject(IDictionary<string, object> json)
		{
			throw new FormatException("Unexpected result: object");
		}

		protected virtual T ParseResultArray(IList<object> json)
		{
			throw new FormatException("Unexpected result: array");
		}

		/// <summary>
		/// Sends the operation as the logged user and gives its parsed result.
		/// A failure throws an ApiException (ApiNetworkException: no answer, ApiErrorException: an error answer)
		/// when throwException, else it is logged and the result is default(T).
		/// </summary>
		public async Task<T> SendAsync(bool throwException = false)
		{
			var api = IoC.Get<ApiManager>();
			try
			{
				return await SendAsync(api).ConfigureAwait(false);
			}
			catch (ApiException e)
			{
				if (throwException)
				{
					throw;
				}
				log.Warn($"API {HttpMethod} {Uri} failed: {e.Message}");
				return default;
			}
		}

		private async Task<T> SendAsync(ApiManager api)
		{
			var parameters = new Dictionary<string, string>();
			SetUpParameters(parameters);

			string body;
			HttpStatusCode status;
			try
			{
				using (var request = CreateRequest(api, parameters))
				using (var response = await api.SendAsync(request).ConfigureAwait(false))
				{
					status = response.StatusCode;
					body = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
					{
						throw CreateErrorException(status, response.ReasonPhrase, body);
					}
				}
			}
			catch (HttpRequestException e)
			{
				throw new ApiNetworkException(e.Message, e);
			}
			catch (TaskCanceledException e)
			{
				throw new ApiNetworkException("Request timed out.", e);
			}
			catch (OAuth2InvalidGrantException e)
			{
				throw new ApiErrorException(HttpStatusCode.Unauthorized, "invalid_grant", "Login expired: " + e.Message, e);
			}
			catch (OAuth2InvalidClientException e)
			{
				throw new ApiErrorException(HttpStatusCode.Unauthorized, "invalid_client", "Client not supported: " + e.Message, e);
			}
			catch (OAuth2Exception e)
			{
				throw new ApiErrorException(HttpStatusCode.Unauthorized, null, e.Message, e);
			}

			try
			{
				var json = string.IsNullOrWhiteSpace(body) ? null : JSON.Parse(body);
				return ParseResult(json);
			}
			catch (Exception e)
			{
				log.Error(e, $"API {HttpMethod} {Uri}: cannot parse result: {body.SubstringMax(1000)}");
				throw new ApiErrorException(status, "invalid_result", "Invalid result: " + e.Message, e);
			}
		}

		private HttpRequestMessage CreateRequest(ApiManager api, IDictionary<string, string> parameters)
		{
			var method = HttpMethod;
			var uri = api.GetUri(Uri);
			HttpRequestMessage request;
			if (method == HttpMethod.Get || method == HttpMethod.Delete)
			{
				if (parameters.Count > 0)
				{
					uri = new Uri(uri.AbsoluteUri + (string.IsNullOrEmpty(uri.Query) ? "?" : "&") + HttpUtils.ToQueryString(parameters));
				}
				request = new HttpRequestMessage(method, uri);
			}
			else
			{
				request = new HttpRequestMessage(method, uri)
				{
					Content = new FormUrlEncodedContent(parameters)
				};
			}
			request.AddRequestMessageHeaderAcceptJson();
			return request;
		}

		private static ApiErrorException CreateErrorException(HttpStatusCode status, string reason, string body)
		{
			string code = null;
			string message = null;
			try
			{
				var json = string.IsNullOrWhiteSpace(body) ? null : JSON.Parse(body) as IDictionary<string, object>;
				code = JsonConvertor.GetString(json, "error");
				message = JsonConvertor.GetString(json, "message");
			}
			catch (Exception)
			{
				// not JSON: the status tells the error
			}
			return new ApiErrorException(status, code, message ?? $"{(int)status} {reason}");
		}
	}

	/// <summary>
	/// An API call whose result is not used (given as parsed JSON).
	/// </summary>
	public abstract class ApiOperation : ApiOperation<object>
	{
		protected override object ParseResult(object obj)
		{
			return obj;
		}
	}
}
