/*
 * Keeps the card's rider model in step with the current user. Awake subscribes to user change
 * messages and finds the card on the same object. Start builds the model from the user once. Each
 * data-changed or refreshed message re-reads the user and updates the model one property at a
 * time.
 */
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend.User;
using Sydenor.Utils;
using UnityEngine;

namespace Sydenor.UI.Dashboard.VirtualPartners
{
    public class VirtualPartnersViewController : ViewController, IHandle<UserDataChangedMessage>, IHandle<UserRefreshedMessage>
    {
        private IUserManager userManager;
        private VirtualPartnersView view;

        protected override void Awake()
        {
            base.Awake();
            SubscribeEvents();

            userManager = IoC.Get<IUserManager>();
            view = GetComponent<VirtualPartnersView>();
        }

        protected override void Start()
        {
            base.Start();

            InitRiderModel(userManager.GetUser());
        }

        /// <summary>
        /// Colours arrive as hex strings and are converted before use, and nothing happens when no
        /// VirtualPartnersView sits on this object.
        /// </summary>
        private void InitRiderModel(UserData user)
        {
            if (view == null)
            {
                return;
            }

            var skinColor = ColorUtils.FromHex(user.SkinColor);
            var jerseyColor = ColorUtils.FromHex(user.JerseyColor);

            view.InitModel(user.Gender, skinColor, jerseyColor, user.JerseyId);
        }

        private void UpdateRiderModel(UserData user)
        {
            if (view == null)
            {
                return;
            }

            var skinColor = ColorUtils.FromHex(user.SkinColor);
            var jerseyColor = ColorUtils.FromHex(user.JerseyColor);

            view.SetGender(user.Gender);
            view.SetSkinColor(skinColor);
            view.SetJerseyColor(jerseyColor);
            view.SetJerseyId(user.JerseyId);
        }
        #region IHandle

        void IHandle<UserDataChangedMessage>.Handle(UserDataChangedMessage message)
        {
            UpdateRiderModel(userManager.GetUser());
        }
        void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message)
        {
            UpdateRiderModel(userManager.GetUser());
        }
        #endregion IHandle
    }
}
