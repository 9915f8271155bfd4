using System;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.Backend.OnlineRace;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.UI.Map;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Dialog;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.Training
{
    /// <summary>A route ride on the training screen, as the dashboard hands it on: its dialogs from the start to the end.</summary>
    [Collection("IoC")]
    public class TrainingScreenTests : IDisposable
    {
        private readonly TrainingFixture fixture = new TrainingFixture();
        private readonly GameObject root = new GameObject("UI");
        private readonly GameObject map = new GameObject("Map");

        public void Dispose()
        {
            UnityEngine.Object.Destroy(root);
            UnityEngine.Object.Destroy(map);
            PlayerLoop.RunFrame();
            fixture.Dispose();
        }

        private T Dialog<T>(TrainingScreenBase screen) where T : BaseDialog
        {
            Assert.True(TrainingFixture.RunUntil(() => screen.GetComponentInChildren<T>() != null, 5), typeof(T).Name);
            return screen.GetComponentInChildren<T>();
        }

        [Fact]
        public void ARideGoesThroughWarmUpPauseEndAndCoolDown()
        {
            var services = IoC.GetInstance;
            var settings = new AppSettingsManager();
            var videos = new RouteVideoManager();
            var races = new OnlineRaceManager(7);
            var users = new UserDao();
            UserManager user = null;
            IoC.GetInstance = (type, key) => type == typeof(AppSettingsManager) ? settings : type == typeof(RouteVideoManager) ? videos :
                type == typeof(IOnlineRaceManager) ? races : type == typeof(UserDao) ? users : type == typeof(IUserManager) && user != null ? user : services(type, key);
            user = new UserManager(TrainingFixture.User(7, "anna"), true);
            map.AddComponent<RouteMapController>();
            root.AddComponent<RectTransform>().sizeDelta = new Vector2(1280, 720);
            root.AddComponent<EventSystem>();
            var screens = root.AddComponent<ScreensController>();
            var screen = UIScreen.CreateScreen<TrainingScreenBase, TrainingScreenDesktop, TrainingScreenMobile, TrainingScreenDesktop>();
            screen.Controller.Initialize(TrainingFixture.Route(), null, false);
            screens.Push(screen);

            Dialog<StartTrainingDialog>(screen).RightButton.OnClick.Invoke();
            var warmUp = Dialog<WarmUpDialog>(screen);
            warmUp.MainButton.OnClick.Invoke();
            Assert.True(TrainingFixture.RunUntil(() => screen.GetComponentInChildren<WarmUpDialog>() == null, 3));
            var time = screen.GetComponentInChildren<TrainingTimeView>().GetComponentInChildren<UILabel>();
            Assert.True(TrainingFixture.RunUntil(() => time.Text == "0:00:02", 4));

            screen.Controller.PauseOrResume();
            Dialog<TrainingPausedDialog>(screen).MainButton.OnClick.Invoke();
            Assert.True(TrainingFixture.RunUntil(() => screen.GetComponentInChildren<BaseDialog>() == null, 3));
            screen.Controller.PauseOrResume();
            var paused = Dialog<TrainingPausedDialog>(screen) != null ? time.Text : null;
            TrainingFixture.RunUntil(() => false, 1.2);
            Assert.Equal(paused, time.Text);
            Dialog<TrainingPausedDialog>(screen).RightButton.OnClick.Invoke();
            Dialog<CoolDownDialog>(screen).MainButton.OnClick.Invoke();

            Assert.True(TrainingFixture.RunUntil(() => !screens.Screens.Contains(screen), 3));
        }
    }
}
