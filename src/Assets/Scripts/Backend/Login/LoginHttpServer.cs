/*
 * Runs a one-shot HTTP listener on a free loopback port to receive the browser's OAuth redirect.
 * Start must run first: it sets RedirectUri and a random State, which the login URL carries and
 * which LoginManager later compares with the query. WaitForRequestAsync accepts one request and
 * parses its query into Response. SendResponseAsync then writes a rendered HTML page back and
 * stops the listener.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Api;
using Sydenor.Backend.Settings;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.Backend.Login {
  public class LoginHttpServer {
    public void Start() {
      var randomUnusedPort = GetRandomUnusedPort();
      RedirectUri = $"http://localhost:{randomUnusedPort}/";

      listener = new HttpListener();
      listener.Prefixes.Add(RedirectUri);
      listener.AuthenticationSchemes = AuthenticationSchemes.None;

      log.Info("HTTP server listening on " + RedirectUri);
      listener.Start();

      State = StringUtils.RandomString(8);
    }


    public string State { get; private set; }
    public string RedirectUri { get; private set; }
    public LoginResponse Response { get; private set; }
    public async Task WaitForRequestAsync() {
      Response = null;

      try {
        // Abort or Stop disposes the listener, and that ObjectDisposedException is rethrown so the
        // caller sees that the wait ended. Any other failure is logged and leaves Response null.
        context = await listener.GetContextAsync();
      } catch (Exception e) {
        if (e is ObjectDisposedException) {
          // listener was stopped
          throw;
        }
        log.Error(e, "WaitForRequest error");
        return;
      }

      Response = LoginResponse.FromNameValue(context.Request.QueryString);
      SendResponseAsync();
    }


    public async Task SendResponseAsync() {
      var response = context.Response;
      var responseString = GetResponseString();
      var responseData = Encoding.UTF8.GetBytes(responseString);

      response.ContentLength64 = responseData.Length;
      var responseOutput = response.OutputStream;

      try {
        await responseOutput.WriteAsync(responseData, 0, responseData.Length);
        responseOutput.Close();
        if (listener.IsListening) {
          listener.Stop();
        }
        log.Info("HTTP server stopped.");
      } catch (Exception e) {
        if (!(e is ObjectDisposedException)) {
          log.Error(e, "SendResponse error");
        }
      }
    }


    public void Abort() {
      try {
        listener?.Abort();
      } catch (Exception e) {
        log.Error(e, "Abort error");
      }
    }


    static string GetResponseString() {
      // Fills the REFRESH_URL and CONTENT placeholders of a page stored as a Unity text resource.
      var text = Resources.Load<TextAsset>("LoginHttpServerPage").text;
      var dict = new Dictionary<string, object> {
        {"REFRESH_URL", AppConfig.MyWeb },
        {"CONTENT", I18n.Backend.Get("loginResponse")},
      };
      return StringTemplate.Render(text, dict);
    }


    /// <summary>
    /// Port 0 makes the OS pick a free loopback port, which is released again before HttpListener
    /// binds to it.
    /// </summary>
    static int GetRandomUnusedPort() {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      var port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }


    private HttpListener listener;
    private HttpListenerContext context;
    private static readonly NLogger log = SydenorLogger.GetLogger();
  }
}
