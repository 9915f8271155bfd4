using System;
using System.Linq;
using System.Threading;
using PeldaRia.UI.Controller;
using PeldaRia.UI.FlashMessage;
using Sydenor.UI.Factories;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.ActivitiesUI
{
    /// <summary>Flash messages shown by the app's FlashMessagesController, as the UIController places it, in the engine stand-in.</summary>
    [Collection("Engine")]
    public sealed class FlashMessagesTests : IDisposable
    {
        private readonly GameObject root = new GameObject("UI");
        private readonly FlashMessagesController controller;

        public FlashMessagesTests()
        {
            root.AddComponent<RectTransform>().sizeDelta = new Vector2(1280, 720);
            var go = new GameObject("FlashMessages");
            go.transform.parent = root.transform;
            var rect = go.AddComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            controller = go.AddComponent<FlashMessagesController>();
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(root);
            PlayerLoop.RunFrame();
        }

        private UIFlashMessage[] Shown() => controller.GetComponentsInChildren<UIFlashMessage>();

        private static void RunFramesUntil(Func<bool> condition, double seconds = 5)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            do
            {
                PlayerLoop.RunFrame();
                Thread.Sleep(10);
            } while (!condition() && DateTime.UtcNow < until);
        }

        [Fact]
        public void MessagesShowOnceEach_AtTheBottomOrTheTop_AndGoAfterTheirTimeout()
        {
            var bottom = FlashMessageFactory.CreateError("Upload failed", timeout: 1f);
            var top = FlashMessageFactory.Create("Activity uploaded", location: FlashMessageLocation.Top, timeout: 0);
            bottom.Show();
            bottom.Show();
            top.Show();
            RunFramesUntil(() => false, 0.5);

            Assert.Equal(new[] { bottom, top }, Shown());
            Assert.Equal(1280, bottom.Width);
            Assert.Equal(720 - bottom.Height, bottom.Position.y, 1);
            Assert.Equal(0, top.Position.y, 1);

            RunFramesUntil(() => Shown().Length == 1);
            Assert.Equal(new[] { top }, Shown());

            top.HideButton.OnClick.Invoke();
            RunFramesUntil(() => Shown().Length == 0);
            Assert.Empty(Shown());
        }

        [Fact]
        public void AnActionMessageRunsItsActionAndHides()
        {
            var clicked = 0;
            var message = FlashMessageFactory.CreateActionMessage("A new version is available", "Update", () => clicked++, timeout: 0);
            message.Show();
            PlayerLoop.RunFrame();

            Assert.Equal("Update", message.HideButton.Text);
            message.HideButton.OnClick.Invoke();
            RunFramesUntil(() => Shown().Length == 0);

            Assert.Equal(1, clicked);
            Assert.Empty(Shown());
        }
    }
}
