/*
 * Supplies the About screen with its actions and update state. Awake tags the crash handler screen
 * name and resolves an Updater from the IoC container. Every update property first checks that an
 * updater is present, so all of them read false when there is none. The view polls these
 * properties each frame and binds its buttons to the public methods.
 */
using Caliburn.Micro;
using Sydenor.Backend.Updater;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Update;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu
{    
    public class AboutScreenController : BaseScreenController
    {
        #region Fields 
        private Updater updater;
        #endregion

        #region Props
        public bool UpdateSupported
        {
            // Everything else on this controller depends on this flag; a null updater turns the
            // whole update area off in the view.
            get { return updater != null; }
        }

        public bool UpdateCheckInProgress
        {
            get { return UpdateSupported && updater.CheckInProgress; }
        }

        public bool UpdateDownloaded
        {
            get { return UpdateSupported && updater.IsUpdateInfoDownloaded; }
        }

        public bool IsApplicationUpToDate
        {
            // False both when a newer version exists and when updates are unsupported, so the view
            // pairs it with UpdateDownloaded before showing the up-to-date label.
            get { return UpdateSupported && !updater.IsNewVersionAvailable; }
        }
        #endregion

        #region MonoBehaviour 

        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("about");
            updater = IoC.Get<Updater>();
        }

        #endregion

        #region Public 

        public void OpenSydenorWeb()
        {
            Application.OpenURL("http://www.sydenor.example");
        }

        public void CheckForUpdate()
        {
            if (updater == null)
                return;
            updater.CheckForUpdate();
        }

        public void OpenUpdateScreen()
        {
            // Pushes a new update screen above this one rather than replacing it.
            ScreensController.Push(UIRect.Create<UpdateScreen>());
        }
        #endregion
    }
}
