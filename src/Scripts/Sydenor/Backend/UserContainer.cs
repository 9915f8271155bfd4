/*
 * Holds the services of the signed-in user in a map keyed by type, guarded by a lock on that map,
 * and exposes them to the app's SimpleContainer. AddHandlers registers container handlers that
 * look the type up here on every resolution, so the container hands out the current user's
 * instance, or null when none is set. Configure fills the map for a user and then collects its
 * refreshable entries, and RemoveAll disposes and clears everything. As an IRefreshable it
 * forwards refresh requests to the collected entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using PeldaRia.Utils;
using System.Threading.Tasks;

namespace Sydenor.Backend
{
    public class UserContainer : IRefreshable
    {
        #region Fields
        
        /// <summary>
        /// Keyed by the type given to Set, which for the managers is their interface, so lookups
        /// must ask for that same type.
        /// </summary>
        private Dictionary<Type, object> entries = new Dictionary<Type, object>();

        private Refreshables refreshables;
        
        #endregion
        
        #region Handlers
        
        public void AddHandlers(SimpleContainer container)
        {
            AddHandler<IUserManager>(container);
            AddHandler<IRouteManager>(container);
            AddHandler<IChallengeManager>(container);
            AddHandler<IActivityManager>(container);
            AddHandler<IOnlineRaceManager>(container);

            AddHandler<MainDeviceAdapter>(container);
            AddHandler<BikeManager>(container);
        }
        
        #endregion

        #region Actions

        public void Configure(UserData user, bool isUserFresh)
        {
            Set<IUserManager>(new UserManager(user, isUserFresh));
            Set<IRouteManager>(new RouteManager(user.Id));
            Set<IChallengeManager>(new ChallengeManager(user.Id));
            Set<IActivityManager>(new ActivityManager(user.Id));
            Set<IOnlineRaceManager>(new OnlineRaceManager(user.Id));

            Set(new MainDeviceAdapter(DeviceEnvironment.GetInstance()));
            // MainDeviceAdapter is stored first because BikeManager receives it through Get; in
            // the other order BikeManager would get null.
            Set(new BikeManager(user.Id, DeviceEnvironment.GetInstance(), Get<MainDeviceAdapter>()));

            // Runs last so the refresh list sees every entry set above.
            RegisterRefreshables();
        }

        private void ConfigureMock(UserData user)
        {

        }

        /// <summary>
        /// Needs Configure to have run; before it Get returns null and this call throws.
        /// </summary>
        public void Init()
        {
            Get<IActivityManager>().Init();
        }

        public void RemoveAll()
        {
            // The bike manager is disposed on its own, before the lock is taken.
            Get<BikeManager>()?.Dispose();

            lock (entries)
            {
                foreach (IDisposable obj in entries.Values.OfType<IDisposable>())
                {
                    obj.Dispose();
                }
                entries.Clear();

                refreshables = null;
            }
        }

        #endregion
        
        #region Private methods
        
        private void AddHandler<TService>(SimpleContainer container)
        {
            container.Handler<TService>((c) => Get<TService>());
        }
        
        #endregion

        #region Get and Set
        
        public T Get<T>()
        {
            // A missing entry comes back as null, which the cast keeps as null for reference types
            // and turns into a NullReferenceException for value types.
            return (T)Get(typeof(T));
        }

        private object Get(Type type)
        {
            lock (entries)
            {
                return entries.GetValueOrDefault(type, null);
            }
        }

        private void Set<TService>(TService impl)
        {
            lock (entries)
            {
                entries[typeof(TService)] = impl;
            }
        }

        private void RegisterRefreshables()
        {
            lock (entries)
            {
                refreshables = new Refreshables();

                foreach (object entry in entries.Values)
                {
                    if (entry is IRefreshable refreshable)
                    {
                        refreshables.Register(refreshable);
                    }
                }
            }
        }

        async Task IRefreshable.RefreshAsync()
        {
            // With no list yet, or after RemoveAll, this awaits an already completed task.
            await (refreshables?.Run() ?? Task.CompletedTask);
        }

        #endregion
    }
}
