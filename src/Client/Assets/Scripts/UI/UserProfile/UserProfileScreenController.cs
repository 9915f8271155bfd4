using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.AR;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.Api;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using UnityEngine;


namespace Sydenor.UI.UserProfile {

    /// <summary>
    /// Holds the user's profile edits as nullable pending values and writes them to the user only
    /// when the screen closes. On start it fills the screen from the user, bike, challenge and AR
    /// managers and loads jerseys asynchronously. When a UserRefreshedMessage arrives it redraws
    /// the rider model from the stored user fields. Bike weight is the one edit applied right away,
    /// through the bike manager.
    /// </summary>
    public class UserProfileScreenController : BaseScreenController, IHandle<UserRefreshedMessage> {

        public UserProfileScreenAnalytics Analytics { get; private set; } = new UserProfileScreenAnalytics();
        private IUserManager userManager;
        private BikeManager bikeManager;
        private ARManager arManager;
        private Backend.Challenge.IChallengeManager challengeManager;

        private UserProfileScreenBase screen;
        private UserData user;
        private List<ARJerseyData> jerseyList = new List<ARJerseyData>();
        /// <summary>
        /// A null field means the value was never edited. SaveChanges copies only the non-null
        /// ones.
        /// </summary>
        private int? changedUserHeight;
        private float? changedUserWeight;
        private int? changedUserFtp;
        private UserGender? changedUserGender;
        private Color? changedUserColor;
        private Color? changedSkinColor;
        private int? changedJerseyId;


        protected override void Awake() {
            base.Awake();
            // SubscribeEvents runs before the managers are fetched, and it registers this handler
            // for UserRefreshedMessage.
            SetCrashHandlerScreenName("user_profile");
            SubscribeEvents();
            userManager = IoC.Get<IUserManager>();
            bikeManager = IoC.Get<BikeManager>();
            user = userManager.GetUser();
            arManager = IoC.Get<ARManager>();
            challengeManager = IoC.Get<Backend.Challenge.IChallengeManager>();
            // The screen adds this controller to its own GameObject, so GetComponent finds the
            // screen that created it.
            screen = GetComponent<UserProfileScreenBase>();
        }

        protected override void Start() {
            base.Start();

            if (!user.EmailVerified) {
                FlashMessageFactory.CreateWarning(I18n.Other.Get("userProfileEmailNotVerified")).Show();
            }
            screen.SetUserInfo(user, bikeManager.BikeData.Weight);

            // Gender items
            UserGender[] availableGenders = { UserGender.Male, UserGender.Female };
            // The stored gender selects its position in the fixed Male and Female list.
            screen.SetGenderItems(availableGenders, Array.IndexOf(availableGenders, user.Gender));

            // Skin color items
            Color selectedSkinColor = ColorUtils.FromHex(user.SkinColor);
            // The stored hex may not match a palette entry exactly, so the nearest palette colour
            // becomes the selection.
            screen.SetSkinColorItems(Colors.SkinColors, ColorUtils.IndexOfClosest(Colors.SkinColors, selectedSkinColor));

            // Color items
            Color userColor = ColorUtils.FromHex(user.JerseyColor);
            screen.SetUserColorItems(Colors.RiderColors, ColorUtils.IndexOfClosest(Colors.RiderColors, userColor));

            // Challenge badge items
            List<ChallengeData> completedChallenges = challengeManager.GetChallenges().Where(c => c.Status == Backend.Challenge.ChallengeStatus.Finished).ToList();
            screen.SetChallengeBadges(completedChallenges);
            screen.SetCareerLevel(user.Career);
            InitRiderModel();
            // The task is not awaited, so Start returns before the jerseys arrive, and the
            // dropdown appears when loading completes.
            LoadJerseys();
        }

        public void SetWeight(float? weight) {
            changedUserWeight = weight;
            Analytics.WeightEdits();
        }

        public void SetHeight(int? height) {
            changedUserHeight = height;
            Analytics.HeightEdits();
        }

        public void SetFtp(int? ftp) {
            changedUserFtp = ftp;
            Analytics.FtpEdits();
        }

        /// <summary>
        /// Unlike the other setters this applies at once through the bike manager. The data
        /// changes, and true is returned, only when the new weight differs by more than 0.00001.
        /// The edit is counted in analytics either way.
        /// </summary>
        public void SetBikeWeight(float bikeWeight) {
            bikeManager.ChangeBikeDataIf(data => {
                if (Math.Abs(data.Weight - bikeWeight) > 0.00001) {
                    data.Weight = bikeWeight;
                    return true;
                }
                return false;
            });
            Analytics.BikeWeightEdits();
        }

        /// <summary>
        /// Records the colour as pending and logs both the edit and the chosen colour to analytics.
        /// </summary>
        public void SetUserColor(Color color) {
            changedUserColor = color;
            Analytics.DressColorEdits();
            Analytics.DressColor(color);
        }

        public void SetSkinColor(Color color) {
            changedSkinColor = color;
            Analytics.SkinColorEdits();
            Analytics.SkinColor(color);
        }

        /// <summary>
        /// Indexes the filtered jerseyList, whose order matches the names sent to the dropdown.
        /// </summary>
        public ARJerseyData GetJersey(int index) {
            return jerseyList[index];
        }

        public void SetJersey(int index) {
            ARJerseyData jersey = jerseyList[index];
            changedJerseyId = jersey.Id;
            Analytics.JerseyEdits();
            Analytics.Jersey(jersey.Name);
        }

        public void SetGender(UserGender gender) {
            changedUserGender = gender;
            Analytics.GenderEdits();
        }

        public void ShowAllBadges() {
            Application.OpenURL(SydenorUris.GetUrlForUserDetail(user.Username));
        }

        public void EditProfile() {
            Application.OpenURL(SydenorUris.GetUrlForEditUser(user.Username));
        }

        /// <summary>
        /// Pending edits are persisted here, so any change made while the screen is open is saved
        /// only when it closes.
        /// </summary>
        public override void OnClose() {
            base.OnClose();
            SaveChanges();
        }

        private async Task LoadJerseys() {
            List<ARJerseyData> jerseys = await arManager.GetJerseyList();
            // The screen may be closed while the list is awaited, and this check stops it from
            // touching a destroyed screen.
            if (IsDestroyed) return;
            jerseyList.Clear();
            foreach (ARJerseyData jersey in jerseys) {
                // A jersey is kept only if it is unlocked and allowed for the user's gender. A
                // career jersey must also match the user's career order, so with order 2 a career
                // jersey of level 3 is skipped.
                if (jersey.Locked || !jersey.IsAvaiableForGender(user.Gender)) continue;

                if (jersey.Career)
                {
                    if (jersey.CareerLevel != user.Career.Order) continue;
                }

                jerseyList.Add(jersey);
            }
            // FindIndex returns -1 when the user's current jersey was filtered out or is not in
            // the list.
            int selectedJersey = jerseyList.FindIndex(x => x.Id == user.JerseyId);
            List<string> jerseyNames = new List<string>();
            foreach (ARJerseyData jersey in jerseyList) {
                jerseyNames.Add(jersey.Name + " jersey");
            }
            screen.SetJerseyItems(jerseyNames.ToArray(), selectedJersey);
        }

        /// <summary>
        /// Every non-null pending value overwrites the matching user field, with colours converted
        /// to RGB hex. The user is saved and analytics sent only if at least one field changed, so
        /// closing without edits sends nothing.
        /// </summary>
        private void SaveChanges() {
            bool hasChanges = false;
            if (changedUserWeight != null) {
                user.Weight = changedUserWeight.Value;
                hasChanges = true;
            }
            if (changedUserHeight != null) {
                user.Height = changedUserHeight.Value;
                hasChanges = true;
            }
            if (changedUserFtp != null) {
                user.Ftp = changedUserFtp.Value;
                hasChanges = true;
            }
            if (changedUserGender != null) {
                user.Gender = changedUserGender.Value;
                hasChanges = true;
            }
            if (changedUserColor != null) {
                user.JerseyColor = ColorUtils.ToHexRGB(changedUserColor.Value);
                hasChanges = true;
            }
            if (changedSkinColor != null) {
                user.SkinColor = ColorUtils.ToHexRGB(changedSkinColor.Value);
                hasChanges = true;
            }
            if (changedJerseyId != null) {
                user.JerseyId = changedJerseyId.Value;
                hasChanges = true;
            }
            if (hasChanges) {
                userManager.SaveUser(user);
                Analytics.Send();
            }
        }

        private void InitRiderModel() {
            if (screen == null) {
                return;
            }
            Color skinColor = ColorUtils.FromHex(user.SkinColor);
            Color jerseyColor = ColorUtils.FromHex(user.JerseyColor);
            screen.InitModel(user.Gender, skinColor, jerseyColor, user.JerseyId);
        }

        /// <summary>
        /// Redraws the model from the user's stored fields, so pending unsaved edits made on this
        /// screen are not reflected.
        /// </summary>
        private void UpdateRiderModel() {
            if (screen == null) {
                return;
            }
            Color skinColor = ColorUtils.FromHex(user.SkinColor);
            Color jerseyColor = ColorUtils.FromHex(user.JerseyColor);
            screen.SetModelJerseyColor(jerseyColor);
            screen.SetModelSkinColor(skinColor);
            screen.SetModelJersey(user.JerseyId);
            screen.SetModelGender(user.Gender);
        }

        void IHandle<UserRefreshedMessage>.Handle(UserRefreshedMessage message) {
            UpdateRiderModel();
        }
    }
}
