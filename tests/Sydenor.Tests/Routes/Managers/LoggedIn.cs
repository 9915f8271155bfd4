/*
 * Builds the shared fixture for the manager tests. It starts a StandIn API server and wires an
 * ApiManager, a recording IEventAggregator and a StorageManager into Caliburn's IoC resolver. It
 * then sends the password token request and sets the user id, so tests obtain it through
 * StartAsync, never the private constructor alone. Every message a manager publishes is appended
 * to one list shared with the Messenger. WaitForAsync polls that list, and PublishedCount lets a
 * test mark where its own messages begin. Dispose stops only the server; the IoC resolver stays as
 * set until the next fixture replaces it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Api;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;

namespace Sydenor.Tests.Routes.Managers
{
    /// <summary>
    /// The API stand-in running and anna (user 101) logged in to it: IoC gives the ApiManager, a messenger that keeps
    /// what is published, and the storage.
    /// </summary>
    internal sealed class LoggedIn : IDisposable
    {
        public const int UserId = 101;

        /// <summary>
        /// Shared by reference with Messenger and always accessed under a lock on the list itself,
        /// because Publish can run on other threads while a test is polling.
        /// </summary>
        private readonly List<object> published = new List<object>();

        public StandIn Server { get; }
        public ApiManager Api { get; }

        private LoggedIn(int videoRate)
        {
            AppConfig.Load();
            Server = new StandIn(videoRate);
            var messenger = new Messenger(published);
            Api = new ApiManager(messenger, new HttpClient(), new OAuth2Config
            {
                ServerUri = new Uri(Server.Url + "/"),
                AccessTokenUri = "oauth2/token",
                ClientId = "sydenor-desktop",
                ClientSecret = "sydenor-desktop-secret",
            });
            var storage = new StorageManager();
            // Any other requested type resolves to null, so a service outside these three is not
            // found through IoC here.
            IoC.GetInstance = (type, key) =>
                type == typeof(ApiManager) ? Api :
                type == typeof(IEventAggregator) ? messenger :
                type == typeof(IStorageManager) ? storage : (object)null;
        }

        public static async Task<LoggedIn> StartAsync(int videoRate = 0)
        {
            var context = new LoggedIn(videoRate);
            // The request is given no ApiManager; the IoC resolver that returns Api is set in the
            // constructor before this point.
            await new ApiGetTokenPassword("anna@example.com", "rider1pass").SendAsync();
            context.Api.SetUserId(UserId);
            return context;
        }

        /// <summary>Waits (up to 10 s) for a message of the type published after the given count of messages.</summary>
        public async Task<T> WaitForAsync<T>(int after = 0)
        {
            // 1000 rounds of a 10 ms delay give the roughly 10 s limit. Skip(after) ignores
            // messages published before the caller's recorded count, so with after = 3 only the
            // fourth message onward can match. The lock is released before each delay, so Publish
            // is never held up by the wait.
            for (int i = 0; i < 1000; i++)
            {
                lock (published)
                {
                    var found = published.Skip(after).OfType<T>().FirstOrDefault();
                    if (found != null)
                        return found;
                }
                await Task.Delay(10);
            }
            throw new TimeoutException("No " + typeof(T).Name);
        }

        public int PublishedCount
        {
            get { lock (published) return published.Count; }
        }

        public void Dispose() => Server.Dispose();

        private sealed class Messenger : IEventAggregator
        {
            private readonly List<object> published;
            public Messenger(List<object> published) => this.published = published;
            public void Subscribe(object subscriber) { }
            public void Unsubscribe(object subscriber) { }
            /// <summary>
            /// The marshal action is ignored and no subscriber is called; the message is only
            /// recorded, on the publishing thread.
            /// </summary>
            public void Publish(object message, Action<Action> marshal)
            {
                lock (published) published.Add(message);
            }
        }
    }
}
