/*
 * Keeps a stack of UIScreen objects under this RectTransform, with the last entry on top. Push
 * parents, sizes and appends a screen, recomputes which screens are active, calls its controller's
 * OnAppear(true) and publishes a ScreenAppearedMessage. Pop closes and destroys the top, then
 * gives the newly exposed screen OnAppear(false) and the same message. All child screens are sized
 * to fill this rect in Awake and whenever its dimensions change.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeldaRia.UI.Controller
{
    public class ScreensController : MonoBehaviourWithLog
    {
        private RectTransform rectTransform;
        private IEventAggregator messanger;

        public List<UIScreen> Screens { get; private set; } = new List<UIScreen>();

        public UIScreen Top => Screens.LastOrDefault();

        private void Awake()
        {
            messanger = IoC.Get<IEventAggregator>();
            rectTransform = GetComponent<RectTransform>();
            LayoutScreens();
        }

        public void Push(UIScreen screen)
        {
            screen.Parent = transform;
            LayoutScreen(screen);
            Screens.Add(screen);
            // Camera-space screens get Z 0, -1000, -2000 and so on by stack depth.
            if (screen.CanvasComponent.renderMode == RenderMode.ScreenSpaceCamera)
            {
                screen.Z = -1000 * (Screens.Count - 1);
            }

            UpdateScreensVisibility();
            screen.GetController()?.OnAppear(true);
            messanger.PublishOnUIThread(new ScreenAppearedMessage(screen, true));
        }

        public void Pop()
        {
            if (Screens.Count == 0) return;

            var screen = Top;
            var controller = screen.GetController();
            // OnClose runs while the screen is still in the list.
            controller?.OnClose();

            Screens.Remove(screen);
            UpdateScreensVisibility();
            Destroy(screen.gameObject);

            screen = Top;
            if (screen != null)
            {
                controller = screen.GetController();
                controller?.OnAppear(false);
                messanger.PublishOnUIThread(new ScreenAppearedMessage(screen, false));
            }
        }

        /// <summary>
        /// Screens between the first and the top are destroyed silently until two remain; then Pop
        /// closes the top and reports OnAppear(false) to the first. E.g. with 4 screens, indexes 2
        /// and then 1 go first.
        /// </summary>
        public void PopToFirst()
        {
            if (Screens.Count < 2) return;
            while (Screens.Count > 2)
            {
                var screen = Screens[Screens.Count - 2];
                Destroy(screen.gameObject);
                Screens.Remove(screen);
            }

            Pop();
        }

        /// <summary>
        /// Uses the last occurrence of screen and returns if it is absent or already on top;
        /// otherwise it silently removes the screens between it and the top, then pops the top.
        /// </summary>
        public void PopTo(UIScreen screen)
        {
            int index = Screens.LastIndexOf(screen);
            if (index == -1 || index == Screens.Count - 1) return;
            while (Screens.Count > index + 2)
            {
                var s = Screens[Screens.Count - 2];
                Destroy(s.gameObject);
                Screens.Remove(s);
            }

            Pop();
        }

        public void Clear()
        {
            foreach (var screen in Screens)
            {
                Destroy(screen.gameObject);
            }

            Screens.Clear();
        }

        /// <summary>
        /// From the top down, screens stay active until a Plain screen has been passed, and
        /// KeepActive screens are always active. E.g. with Plain A, Plain B and C on top, C and B
        /// are active and A is inactive.
        /// </summary>
        private void UpdateScreensVisibility()
        {
            var visible = true;
            for (int i = Screens.Count - 1; i >= 0; i--)
            {
                UIScreen screen = Screens[i];
                if (screen.KeepActive) screen.Active = true;
                else screen.Active = visible;

                if (screen.Style == ScreenStyle.Plain)
                    visible = false;
            }
        }

        protected virtual void OnApplicationFocus(bool focused)
        {
            var top = Top;
            if (top != null)
            {
                var controller = top.GetController();
                controller?.OnFocus(focused);
            }
        }

        protected virtual void OnRectTransformDimensionsChange()
        {
            LayoutScreens();
        }

        private void LayoutScreens()
        {
            foreach (Transform child in transform)
            {
                var screen = child.GetComponent<UIScreen>();
                if (screen)
                {
                    LayoutScreen(screen);
                }
            }
        }

        private void LayoutScreen(UIScreen screen)
        {
            screen.Size = rectTransform.rect.size;
            screen.Position = Vector2.zero;
        }
    }
}
