/*
 * Downloads one URI into a caller-supplied stream in one of two ways: synchronously over
 * HttpWebRequest with resume and retries, or asynchronously in a single attempt over one shared,
 * lazily built HttpClient. Both paths send If-None-Match and If-Modified-Since from ETag and
 * LastModified, refresh those properties from the response, and return a DownloaderResult that is
 * Downloaded, NotModified, Cancelled or an error. The caller must set CreateOutStream before
 * downloading. Each attempt calls it for a fresh stream, exposes that stream as OutStream while
 * writing and disposes it afterwards. The cancellation token is kept in a field so that SendSync
 * and SendAsync can reach it, and DownloadedBytes and ContentLength change during the transfer for
 * progress reading.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using UnityEngine.Networking;

namespace Sydenor.Backend.Http {

  public class Downloader {
    /// <summary>
    /// The client is created on first access and shared by every Downloader instance;
    /// CreateHttpClient builds it.
    /// </summary>
    public static HttpClient HttpClient => httpClient.Value;


    public Uri RequestUri { get; set; }
    public string ETag { get; set; }
    public DateTimeOffset? LastModified { get; set; }
    /// <summary>
    /// Called once per connection attempt, and the returned stream is disposed when that attempt
    /// ends. After a mid-transfer retry only the remaining bytes are written, so the new stream has
    /// to continue where the previous one stopped, as the append-mode file in DownloaderToFile
    /// does.
    /// </summary>
    public Func<Stream> CreateOutStream { get; set; }
    /// <summary>
    /// Optional label that IO error logs use in preference to anything derived from the stream
    /// itself.
    /// </summary>
    public string OutStreamName { get; set; }
    public Stream OutStream { get; private set; }



    public Downloader(string requestUri)
      : this(CreateUri(requestUri)) {
    }


    public Downloader(Uri requestUri) {
      RequestUri = requestUri ?? throw new ArgumentNullException(nameof(requestUri));
    }

    /// <summary>
    /// SendSync and SendAsync read the token from here rather than taking it as a parameter; each
    /// download call overwrites it.
    /// </summary>
    protected CancellationToken cancellationToken = CancellationToken.None;

    public virtual DownloaderResult DownloadSync(long from = 0) => DownloadSync(from, CancellationToken.None);
    /// <summary>
    /// from is a byte offset the caller already holds, and it is sent as the Range start. An error
    /// is returned after three consecutive failed attempts. The counter resets after every chunk is
    /// read, so a transfer that keeps making progress can reconnect any number of times.
    /// </summary>
    public virtual DownloaderResult DownloadSync(long from, CancellationToken cancellationToken) {
      if (CreateOutStream == null) {
        throw new NullReferenceException(nameof(CreateOutStream));
      }
      
      OutStream = null;
      this.cancellationToken = cancellationToken;
      
      // Conditional headers and validator updates apply only to a download starting at offset
      // zero, and only until the first response arrives. Retries and resumed downloads therefore
      // neither send If-None-Match or If-Modified-Since nor overwrite ETag and LastModified.
      var checkETag = from == 0;
      long downloadedBytes = 0;
      var connectionErrorRetryAttempt = 0;

      do {
        try {
          var webRequest = WebRequest.CreateHttp(RequestUri);
          webRequest.Timeout = 20 * 1000;
          // Resume point: with from = 1000 and 500 bytes received before a disconnect, the next
          // request asks for a Range starting at byte 1500. A fresh download at zero sends no
          // Range.
          if (from + downloadedBytes != 0) {
            webRequest.AddRange(from + downloadedBytes);
          }
          if (checkETag) {
            if (!string.IsNullOrEmpty(ETag)) {
              webRequest.Headers.Add(HttpRequestHeader.IfNoneMatch, ETag);
            }
            if (LastModified.HasValue) {
              webRequest.IfModifiedSince = LastModified.Value.DateTime;
            }
          }

          // SendSync ties the cancellation token to request.Abort only while waiting for the
          // response headers.
          using (var webResponse = SendSync(webRequest)) {
            if (webResponse is HttpWebResponse hwr && checkETag) {
              var etag = hwr.GetResponseHeader("ETag");
              if (!string.IsNullOrEmpty(etag)) {
                ETag = etag;
              }
              LastModified = hwr.LastModified;
            }
            // Cleared before the body is read, so any later retry is a plain ranged request.
            checkETag = false;
            using (var outStream = CreateOutStream()) {
              OutStream = outStream;
              using (var response = webResponse.GetResponseStream()) {
                // Total size is the offset plus what this response will send: resuming at 1500
                // with a 500-byte body gives 2000. When the response has no Content-Length it
                // reports -1, and the loop below then reads until the stream ends.
                ContentLength = from + downloadedBytes + webResponse.ContentLength;
                if (response.CanTimeout) {
                  response.ReadTimeout = 20 * 1000;
                }
                
                var buffer = new byte[1024];
                int len;
                while ((len = response.Read(buffer, 0, buffer.Length)) > 0) {
                  // Any received data counts as progress, so the failure count restarts after each
                  // chunk.
                  connectionErrorRetryAttempt = 0;
                  downloadedBytes += len;
                  outStream.Write(buffer, 0, len);
                  DownloadedBytes = downloadedBytes + from;
                  // Stops once the known total is reached instead of waiting for the server to
                  // close the stream.
                  if (webResponse.ContentLength >= 0 && DownloadedBytes >= ContentLength) {
                    break;
                  }
                  // Cancellation is checked only between chunks, so a blocked Read can wait up to
                  // the 20-second read timeout first.
                  if (cancellationToken.IsCancellationRequested) {
                    if (log.IsDebugEnabled) {
                      log.Debug($"Operation cancelled for: {RequestUri}");
                    }
                    return DownloaderResult.CreateCancelled();
                  }
                }
              }
              return DownloaderResult.CreateDownloaded();
            }
          }
        } catch (HttpRequestException e) { // The request was terminated before the server responded - retry 3 times
          log.Warn($"Network disconnected for: {RequestUri} error: {e.Message} offset:{from} downloaded:{downloadedBytes} retryAttemp:{connectionErrorRetryAttempt}");
          connectionErrorRetryAttempt++;
          if (connectionErrorRetryAttempt == 3) {
            return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, e.Message);
          }
        } catch (IOException e) {
          log.Warn(e, "Cannot write file: " + GetOutStreamName());
          return DownloaderResult.CreateError(DownloaderResultStatus.IOError, e.Message);
        } catch (UnauthorizedAccessException e) {
          log.Warn(e, "Cannot access file: " + GetOutStreamName());
          return DownloaderResult.CreateError(DownloaderResultStatus.IOError, e.Message);
        } catch (WebException e) {
          // HttpWebRequest reports non-success statuses, 304 included, as a WebException that
          // carries the response. The validators are therefore refreshed and NotModified detected
          // here, not in the try block.
          if (e.Response is HttpWebResponse hwr && checkETag) {
            var etag = hwr.GetResponseHeader("ETag");
            if (!string.IsNullOrEmpty(etag)) {
              ETag = etag;
            }
            LastModified = hwr.LastModified;
            if (hwr.StatusCode == HttpStatusCode.NotModified) {
              return DownloaderResult.CreateCached();
            }
          }
          // An Abort fired by the cancellation registration in SendSync surfaces here with status
          // RequestCanceled.
          if (e.Status == WebExceptionStatus.RequestCanceled) {
            if (log.IsDebugEnabled) {
              log.Debug($"Operation cancelled for: {RequestUri} detail: {e.Message}");
            }
            return DownloaderResult.CreateCancelled();
          }

          log.Error(e, $"Web error for: {RequestUri} offset:{from} downloaded:{downloadedBytes} retryAttemp:{connectionErrorRetryAttempt}");
          connectionErrorRetryAttempt++;
          if (connectionErrorRetryAttempt == 3) {
            return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, e.Message);
          }

        } catch (Exception e) {
          log.Error(e, $"Unexpected error for: {RequestUri} offset:{from} downloaded:{downloadedBytes} retryAttemp:{connectionErrorRetryAttempt}");
          connectionErrorRetryAttempt++;
          if (connectionErrorRetryAttempt == 3) {
            return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, e.Message);
          }
        }
      } while (connectionErrorRetryAttempt > 0);

      log.Error($"Unexpected error for: {RequestUri} offset:{from} downloaded:{downloadedBytes} retryAttemp:{connectionErrorRetryAttempt}");
      return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, "Unexpected error");
    }


    public virtual async Task<DownloaderResult> DownloadAsync() => await DownloadAsync(CancellationToken.None);
    /// <summary>
    /// Absolute byte position including the resume offset; the synchronous path updates it after
    /// each chunk.
    /// </summary>
    public long DownloadedBytes { get; private set; }
    public long ContentLength { get; private set; }


    /// <summary>
    /// Makes a single attempt with no resume and no retries. ResponseHeadersRead lets the status
    /// and validator headers be checked before the body is read, so a 304 or an error status
    /// returns without downloading anything. HttpClient raises TaskCanceledException for both
    /// cancellation and timeout, and both map to Cancelled.
    /// </summary>
    public virtual async Task<DownloaderResult> DownloadAsync(CancellationToken cancellationToken) {
      if (CreateOutStream == null) {
        throw new NullReferenceException(nameof(CreateOutStream));
      }

      OutStream = null;
      this.cancellationToken = cancellationToken;

      try {
        var requestMessage = CreateRequest();
        using (var response = await SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead)) {
          // Unlike the synchronous path, validators are refreshed from every response, including
          // 304 and error statuses, but only when the header is present.
          var etag = response.Headers.ETag?.Tag;
          if (etag != null) {
            ETag = etag;
          }
          var lastModified = response.Content.Headers.LastModified;
          if (lastModified != null) {
            LastModified = lastModified;
          }
          if (response.StatusCode == HttpStatusCode.NotModified) {
            return DownloaderResult.CreateCached();
          }
          if (!response.IsSuccessStatusCode) {
            if (log.IsDebugEnabled) {
              log.Debug($"Cannot download: {RequestUri}, code: {(int)response.StatusCode}, reason: {response.ReasonPhrase}");
            }
            return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, response.ReasonPhrase);
          }
          using (var outStream = CreateOutStream()) {
            // Zero when the server sends no Content-Length.
            ContentLength = response.Content.Headers.ContentLength ?? 0;
            OutStream = outStream;
            // Without a token the content is copied in one call; with one, the stream copy takes
            // the token so that cancellation can interrupt the body.
            if (cancellationToken == CancellationToken.None) {
              await response.Content.CopyToAsync(outStream);
            } else {
              using (var stream = await response.Content.ReadAsStreamAsync()) {
                await stream.CopyToAsync(outStream, 4096, cancellationToken);
                DownloadedBytes += 4096;
                DownloadedBytes = Math.Min(DownloadedBytes, ContentLength);
              }
            }
            return DownloaderResult.CreateDownloaded();
          }
        }
      } catch (HttpRequestException e) {
        if (log.IsDebugEnabled) {
          log.Debug($"Network disconnected for: {RequestUri} error: {e.Message}");
        }
        return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, e.Message);
      } catch (TaskCanceledException e) {
        if (log.IsDebugEnabled) {
          log.Debug($"Operation cancelled for: {RequestUri} detail: {e.Message}");
        }
        return DownloaderResult.CreateCancelled();
      } catch (IOException e) {
        log.Warn(e, "Cannot write file: " + GetOutStreamName());
        return DownloaderResult.CreateError(DownloaderResultStatus.IOError, e.Message);
      } catch (UnauthorizedAccessException e) {
        log.Warn(e, "Cannot access file: " + GetOutStreamName());
        return DownloaderResult.CreateError(DownloaderResultStatus.IOError, e.Message);
      } catch ( Exception e) {
        log.Error(e, $"Unexpected error for: {RequestUri}");
        return DownloaderResult.CreateError(DownloaderResultStatus.HttpError, e.Message);
      }
    }


    /// <summary>
    /// The registration is disposed once the headers arrive, so cancellation during the body is
    /// left to the token check in the read loop.
    /// </summary>
    private WebResponse SendSync(HttpWebRequest request) {
      var reg = cancellationToken.Register(request.Abort);
      var response = request.GetResponse();
      reg.Dispose();
      return response;
    }


    /// <summary>
    /// Passes the stored token only when one was supplied.
    /// </summary>
    private Task<HttpResponseMessage> SendAsync(HttpRequestMessage requestMessage, HttpCompletionOption completionOption) {
      if (cancellationToken == CancellationToken.None) {
        return HttpClient.SendAsync(requestMessage,
          completionOption);
      } else {
        return HttpClient.SendAsync(requestMessage,
          completionOption,
          cancellationToken);
      }
    }


    /// <summary>
    /// An empty string is rejected with ArgumentNullException; a malformed string throws from the
    /// Uri constructor.
    /// </summary>
    protected static Uri CreateUri(string requestUri) {
      if (string.IsNullOrEmpty(requestUri)) {
        throw new ArgumentNullException(nameof(requestUri));
      }
      return new Uri(requestUri);
    }


    /// <summary>
    /// Builds the conditional GET for the async path. TryParseAdd silently skips an ETag that isn't
    /// a valid entity tag, and a null LastModified leaves If-Modified-Since unset.
    /// </summary>
    protected HttpRequestMessage CreateRequest() {
      var request = new HttpRequestMessage(HttpMethod.Get, RequestUri);
      var headers = request.Headers;
      if (!string.IsNullOrEmpty(ETag)) {
        headers.IfNoneMatch.TryParseAdd(ETag);
      }
      headers.IfModifiedSince = LastModified;
      return request;
    }


    protected static HttpClient CreateHttpClient() {
      return HttpClientFactory.CreateWithUA();
    }


    /// <summary>
    /// Label for log messages, tried in order: OutStreamName, then "-" before any stream exists,
    /// then the path of a FileStream, then the stream's type name.
    /// </summary>
    private string GetOutStreamName() {
      if (!string.IsNullOrEmpty(OutStreamName)) {
        return OutStreamName;
      }
      var outStream = OutStream;
      if (outStream == null) {
        return "-";
      }
      if (outStream is FileStream fs) {
        return fs.Name;
      }
      return outStream.GetType().ToString();
    }


    private static readonly NLogger log = SydenorLogger.GetLogger();
    private static Lazy<HttpClient> httpClient = new Lazy<HttpClient>(CreateHttpClient);
  }
}
