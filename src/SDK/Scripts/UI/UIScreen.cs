/*
 * Builds a UI screen root that owns its own Canvas and GraphicRaycaster and is styled Plain by
 * default. A screen may sit on the stack of a ScreensController found among its parents. Close
 * then pops it from that stack, and a screen outside any stack has its ScreenController told and
 * its GameObject destroyed. Escape handling defers Close by one frame. Static helpers pick a
 * screen subclass per platform, and SetExplicitNavigation wires Selectable neighbours from index
 * tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Events;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    public class UIScreen : UIRect, IEscapeHandler
    {
        public enum PlatformType
        {
            Mobile,
            Desktop,
            TVOS
        }

        public Canvas CanvasComponent { get; private set; }
        public GraphicRaycaster GraphicRaycasterComponent { get; private set; }

        public ScreenStyle Style { get; set; }
        public bool BlockEscape { get; set; }
        public bool CloseOnEscape { get; set; }
        public bool KeepActive { get; set; }

        public bool IsOnTop
        {
            get
            {
                var screensController = GetScreensController();
                // With no ScreensController among the parents the comparison is against null, so
                // the result is false.
                return screensController?.Top == this;
            }
        }


        public ScreenController GetController()
        {
            return GetController<ScreenController>();
        }

        public T GetController<T>() where T : ScreenController
        {
            return GetComponent<T>();
        }


        public virtual void Close()
        {
            var screensController = GetScreensController();
            // A screen that is on the stack but not on top is left alone; only the top screen can
            // be popped.
            if (screensController != null && screensController.Screens.Contains(this))
            {
                if (screensController.Top == this)
                    screensController.Pop();
            }
            else
            {
                // A screen outside any stack runs its controller's OnClose (if it has a
                // controller) before the GameObject is destroyed.
                GetController()?.OnClose();
                Destroy(gameObject);
            }
        }


        public void SetExplicitNavigation(
            IList<Selectable> items,
            Dictionary<int, NavigationConnection> connections)
        {
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var navigation = item.navigation;
                navigation.mode = Navigation.Mode.Explicit;

                if (connections != null)
                {
                    // connections must hold a key for every item index, or the indexer throws.
                    // Each direction stores an index into items, and -1 means no neighbour.
                    // Example: NavigationConnection(right: 1) on item 0 sends Right to items[1]
                    // and clears the other three.
                    var connection = connections[i];
                    navigation.selectOnRight = connection.Right != -1 ? items[connection.Right] : null;
                    navigation.selectOnDown = connection.Down != -1 ? items[connection.Down] : null;
                    navigation.selectOnLeft = connection.Left != -1 ? items[connection.Left] : null;
                    navigation.selectOnUp = connection.Up != -1 ? items[connection.Up] : null;
                }

                // Navigation is a struct, so the edited copy has to be assigned back to the
                // Selectable.
                item.navigation = navigation;
            }
        }


        protected override void Initialize()
        {
            base.Initialize();
            CanvasComponent = AddComponent<Canvas>();
            GraphicRaycasterComponent = AddComponent<GraphicRaycaster>();
            Style = ScreenStyle.Plain;
        }

        private ScreensController GetScreensController()
        {
            return GetComponentInParent<ScreensController>();
        }

        private IEnumerator CloseInNextFrame()
        {
            // Yielding once puts Close on the next frame instead of running it inside the OnEscape
            // call.
            yield return 0;
            Close();
        }


        #region IEscapeHandler Implementation

        public virtual void OnEscape()
        {
            if (CloseOnEscape)
                StartCoroutine("CloseInNextFrame");
        }

        #endregion


        #region Device Utils

        public static PlatformType? EditorPlatformType { get; set; }

        /// <summary>
        /// Returns Desktop in every case and does not read EditorPlatformType, so CreateScreen as
        /// shown always builds D.
        /// </summary>
        public static PlatformType Platform()
        {
            return PlatformType.Desktop;
        }

        /// <summary>
        /// S is the type callers get back; D, M and T are its desktop, mobile and TVOS subclasses,
        /// picked from Platform().
        /// </summary>
        public static S CreateScreen<S, D, M, T>()
            where S : UIScreen
            where D : S
            where M : S
            where T : S
        {
            switch (Platform())
            {
                case PlatformType.TVOS:
                    return Create<T>();

                case PlatformType.Mobile:
                    return Create<M>();

                default:
                    return Create<D>();
            }
        }

        #endregion


        public class NavigationConnection
        {
            public int Right { get; set; }
            public int Left { get; set; }
            public int Down { get; set; }
            public int Up { get; set; }

            /// <summary>
            /// Any direction left at -1 means SetExplicitNavigation sets no neighbour that way.
            /// </summary>
            public NavigationConnection(int right = -1, int left = -1, int down = -1, int up = -1)
            {
                Right = right;
                Left = left;
                Down = down;
                Up = up;
            }
        }
    }
}
