/*
 * Base for screens: resolves the user manager from the IoC container in Awake and offers the
 * user's settings plus overridable defaults for home navigation, scale and orientation.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;

namespace Sydenor.UI.Common.Screens {
    public class BaseScreen : UIScreen {
        IUserManager userManager;

        protected override void Awake() {
            base.Awake();
            userManager = IoC.Get<IUserManager>();
        }

        protected override void Initialize() {
            base.Initialize();
        }

        public virtual bool NavigateToHome => false;

        public virtual float ScreenScale => 1;

        public virtual ScreenOrientation Orientation  => ScreenOrientation.Landscape;

        /// <summary>
        /// Queries the user manager on every read, so it needs Awake to have run first.
        /// </summary>
        protected UserSettingsData UserSettings => userManager.GetSettings();
    }
}
