/*
 * Holds the current app settings in memory and loads them through AppSettingsDao in Init. On a
 * change it saves them and publishes an AppSettingsChangedMessage on the UI thread. Changes act on
 * the live object that Get returns, so every reader sees them at once.
 */
using System;
using Caliburn.Micro;

namespace Sydenor.Backend.Settings
{
    public class AppSettingsManager
    {
        private readonly IEventAggregator messenger;
        private readonly AppSettingsDao dao;

        private AppSettingsData settings = new AppSettingsData();

        public AppSettingsManager()
        {
            messenger = IoC.Get<IEventAggregator>();
            dao = new AppSettingsDao();
        }

        /// <summary>
        /// If the load returns null, Set ignores it and the default settings stay.
        /// </summary>
        public void Init()
        {
            var s = dao.Load();
            Set(s);
        }

        public AppSettingsData Get()
        {
            return settings;
        }

        /// <summary>
        /// The function gets the live settings, so edits made before it returns false stay in
        /// memory; they are only not saved or announced.
        /// </summary>
        public void ChangeIf(Func<AppSettingsData, bool> changeFunc)
        {
            var s = Get();
            if (changeFunc(s))
            {
                Save(s);
                messenger.PublishOnUIThread(new AppSettingsChangedMessage(s));
            }
        }

        public void Change(Action<AppSettingsData> changeAction)
        {
            ChangeIf(s =>
                     {
                         changeAction(s);
                         return true;
                     });
        }

        private void Save(AppSettingsData s)
        {
            if (s == null)
            {
                throw new ArgumentNullException(nameof(s));
            }
            Set(s);
            dao.Save(s);
        }

        /// <summary>
        /// Skips null and the object already held. On the ChangeIf path s is the held object, so
        /// this step does nothing there.
        /// </summary>
        private void Set(AppSettingsData s)
        {
            if (s == null || ReferenceEquals(s, settings))
            {
                return;
            }
            settings = s;
        }
    }
}
