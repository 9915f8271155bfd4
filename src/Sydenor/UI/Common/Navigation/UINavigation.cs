/*
 * Keeps a map from UI rects to navigation nodes for the selectables on one screen, hands their
 * explicit left/right/up/down links to the parent UIScreen, and each frame follows the event
 * system's current selection to move a highlight container over the focused item. Each node gets a
 * container from its explicit type, or else from its rect's class name or its class name plus
 * object name. Containers are created once per key and cached, so nodes that share a key share one
 * highlight object. The current node is the last live, active entry in a history list, with
 * Default as the fallback. The platform decides whether the highlight is always shown, shown only
 * after key input and hidden on mouse input, or never shown, and UpdateTopology must run after
 * nodes are added and linked so the screen receives the connections and the Tab order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using AiUnity.NLog.Core;
using Sydenor.UI.Sounds;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Navigation
{
    public class UINavigation : UIBehaviour
    {
        /// <summary>
        /// Tint used for nodes added without a baseColor, and the starting color of the default
        /// container.
        /// </summary>
        public static readonly Color DefaultBaseColor = Colors.Blue;

        private static readonly NLogger log = SydenorLogger.GetLogger();

        public bool AnimateTransition = true;

        /// <summary>
        /// Duration in seconds passed to the container's animated position and size changes.
        /// </summary>
        public float AnimationDuration = 0.13f;
        /// <summary>
        /// Raised from FocusChange just before the highlight is repositioned, and only when the
        /// container's own BeforeContainerMove returns true.
        /// </summary>
        public Action BeforeContainerMove;
        /// <summary>
        /// One container per resolved key, shared by every node that resolves to that key; entries
        /// are added but never removed.
        /// </summary>
        private Dictionary<string, UINavigationContainer> highlightObjectCache = new Dictionary<string, UINavigationContainer>();
        private Dictionary<string, Func<UINavigationContainer>> highlightObjectTypes;
        /// <summary>
        /// Raised in Update after Selected has been synced to the event-system selection and before
        /// FocusChange moves the highlight.
        /// </summary>
        public Action FocusChanged;
        private bool isNavigationEnabled = true;
        private UINavigationContainer currentContainer;
        private GameObject selectedGameObject;
        /// <summary>
        /// Static, so it is shared by every UINavigation; when Update sees a different screen than
        /// the last one seen by any instance, ScreenChanged restores this instance's selection.
        /// </summary>
        private static UIScreen currentScreen;
        /// <summary>
        /// Insertion order matters: a node's Index is its position here, and that index is what the
        /// screen connections and the Tab order use.
        /// </summary>
        public readonly OrderedDictionary Map = new OrderedDictionary(); // PeldaRia.UI.UIRect -> Node

        /// <summary>
        /// Moves longer than this, measured in the screen's parent space, snap instead of
        /// animating.
        /// </summary>
        public int MaxAnimatedDistance = 500;
        /// <summary>
        /// When nonzero, written as the container's local z after every reposition.
        /// </summary>
        public float PositionZ;
        private SoundsController soundsController;
        /// <summary>
        /// Position of the focused item last frame; a change alone, with the same object, still
        /// counts as a focus change so moving items stay tracked.
        /// </summary>
        private Vector2 lastPosition;

        /// <summary>
        /// Rebuilt by UpdateTopology from nodes whose container allows tabbing, in Map order.
        /// </summary>
        private List<Node> tabMap = new List<Node>();

        //
        // ------ public API
        //

        public Node Selected
        {
            // Reading skips and drops destroyed or inactive history entries; writing moves the
            // node to the end of the history.
            get { return HistoryLast(); }
            private set { HistoryPush(value); }
        }

        public Node Default { get; set; }

        public int Count => Map.Count;

        /// <summary>
        /// Mobile gives Never, TVOS gives Always, and Desktop or any other platform gives KeysOnly.
        /// </summary>
        private NavigationMode mode
        {
            get
            {
                switch (UIScreen.Platform())
                {
                    case UIScreen.PlatformType.Mobile:
                        return NavigationMode.Never;
                    case UIScreen.PlatformType.TVOS:
                        return NavigationMode.Always;
                    case UIScreen.PlatformType.Desktop:
                    default:
                        return NavigationMode.KeysOnly;
                }
            }
        }

        public bool NavigationEnabled
        {
            get { return isNavigationEnabled; }
            set
            {
                // Each node's Selectable navigation mode is rewritten only on a real change.
                if (isNavigationEnabled != value)
                {
                    isNavigationEnabled = value;
                    foreach (DictionaryEntry item in Map)
                    {
                        ((Node)item.Value).Enable = value;
                    }
                }

                // Runs on every set, even when the value is unchanged, so only the selected node's
                // container is shown or hidden.
                ToggleCurrentContainer(value);
            }
        }

        /// <summary>
        /// Keyed on the selectable's UIRect. A repeat Add for the same rect returns the stored node
        /// and ignores the new type, tab flag and color. A new node is stored first, then its
        /// container is resolved or created, given the rect's corner radius and hidden, and may
        /// register sub-items (a dropdown calls Add for each of its items).
        /// </summary>
        public Node Add(
            Selectable selectable,
            string type = null,
            bool tabNavigation = true,
            Color? baseColor = null)
        {
            if (!Map.Contains(selectable.GetComponent<UIRect>()))
            {
                var node = new Node(this, selectable, type, tabNavigation, baseColor);
                Map.Add(selectable.GetComponent<UIRect>(), node);
                var container = GetContainer(node);
                container.UpdateCornerRadius(node.Rect as UIView);
                container.Active = false;
                container.InitSubItems(node);
                return node;
            }

            return (Node)Map[selectable.GetComponent<UIRect>()];
        }

        /// <summary>
        /// Only the map is emptied; history, cached containers and the tab list are left as they
        /// are.
        /// </summary>
        public void Clear()
        {
            Map.Clear();
        }

        public bool HasNode(UIRect s)
        {
            return Map.Contains(s);
        }

        //
        // ------ implementation
        //

        protected override void Awake()
        {
            base.Awake();
            soundsController = FindObjectOfType<SoundsController>();
        }

        /// <summary>
        /// Always keeps navigation on; KeysOnly turns it off until a key is pressed; Never also
        /// disables the component so Update no longer runs.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            switch (mode)
            {
                case NavigationMode.KeysOnly:
                    // only initialize on key input
                    NavigationEnabled = false;
                    break;
                case NavigationMode.Never:
                    enabled = false;
                    NavigationEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Gathers nodes in Map order and passes their selectables, plus their connections keyed by
        /// Index, to the screen's explicit navigation. Each Index is a linear scan of the map.
        /// Touching node.Container here also creates any container not yet cached.
        /// </summary>
        public void UpdateTopology()
        {
            var selectables = new List<Selectable>();
            var connections = new Dictionary<int, UIScreen.NavigationConnection>();
            var nodes = new List<Node>();
            foreach (DictionaryEntry mapping in Map)
            {
                var node = (Node)mapping.Value;
                nodes.Add(node);
            }

            selectables = nodes.Select(o => o.Selectable).ToList();
            connections = nodes.ToDictionary(node => node.Index, node => node.Connections);

            this.tabMap = nodes.Where(node => node.Container.CanTab).ToList();
            this.tabMap.Sort((a, b) => a.Index.CompareTo(b.Index));

            GetComponentInParent<UIScreen>().SetExplicitNavigation(selectables, connections);

            // Node's bool conversion is a plain null test, so this fails only when the history is
            // empty and Default is unset.
            if (!Selected)
            {
                log.Warn("Navigation: no default node set");
                NavigationEnabled = false;
            }
        }

        /// <summary>
        /// Wraps around: with tab list [A, B, C] and C selected, (2 + 1) % 3 = 0 gives A. A
        /// selection that is not in the list gives IndexOf -1 and therefore index 0.
        /// </summary>
        private Node GetNextTabItem()
        {
            if (tabMap.Count == 0)
                return null;
            var index = (tabMap.IndexOf(Selected) + 1) % tabMap.Count;
            var node = tabMap[index];
            return node;
        }

        /// <summary>
        /// Keys are either a rect class name or "ClassName/objectName"; several keys can map to the
        /// same container class.
        /// </summary>
        private void LazyCreateHiglightObjectTypes()
        {
            if (highlightObjectTypes == null)
                highlightObjectTypes = new Dictionary<string, Func<UINavigationContainer>>
                {
                    {
                        "default", () => UIRect.Create<UINavigationContainerDefault>(transform)
                    },
                    {
                        "UserView", () => UIRect.Create<UINavigationContainerLoginUserView>(transform)
                    },
                    {
                        "UIButton/AvatarRemoveButton", () => UIRect.Create<UINavigationContainerLoginUserView>(transform)
                    },
                    {
                        "UIDropdown", () => UIRect.Create<UINavigationContainerDropdown>(transform)
                    },
                    {
                        "UIDropdownItem", () => UIRect.Create<UINavigationContainerDropdownItem>(transform)
                    },
                    {
                        "HighlightParent", () => UIRect.Create<UINavigationContainerHighlightParent>(transform)
                    },
                    {
                        "UIToggleBar", () => UIRect.Create<UINavigationContainerToggleBar>(transform)
                    },
                    {
                        "UIToggleBarTextItem", () => UIRect.Create<UINavigationContainerToggleBarTextItem>(transform)
                    }
                };
        }

        /// <summary>
        /// An explicit node Type is used as the key as it is. Otherwise the key is the rect's class
        /// name, then class name plus "/" plus object name, then "default". For example, a UIButton
        /// named AvatarRemoveButton misses "UIButton" and matches "UIButton/AvatarRemoveButton".
        /// Destroyed nodes get null. An explicit Type with no factory makes CreateContainer return
        /// null, and that null is cached under the key.
        /// </summary>
        private UINavigationContainer GetContainer(Node node)
        {
            var key = node.Type;
            if (node.IsDestroyed()) return null;
            if (key == null)
            {
                LazyCreateHiglightObjectTypes();
                key = node.Rect.GetType().Name;
                if (!highlightObjectTypes.ContainsKey(key))
                {
                    key = key + "/" + node.Rect.name;
                    if (!highlightObjectTypes.ContainsKey(key)) key = "default";
                }
            }

            if (!highlightObjectCache.ContainsKey(key))
            {
                highlightObjectCache.Add(key, CreateContainer(key));
            }
            return highlightObjectCache[key];
        }

        public void ToggleCurrentContainer(bool active)
        {
            // Only the selected node's container is affected; others keep their state.
            var o = Selected ? GetContainer(Selected) : null;
            if (o)
                o.Active = active;
        }

        private UINavigationContainer CreateContainer(string type)
        {
            LazyCreateHiglightObjectTypes();
            if (!highlightObjectTypes.ContainsKey(type)) return null;
            var c = highlightObjectTypes[type].Invoke();
            // New containers start at the origin and are positioned on their first focus change.
            c.Position = new Vector2();
            return c;
        }

        /// <summary>
        /// Every cached container is hidden here; FocusChange then shows only the one for the new
        /// selection.
        /// </summary>
        private void HideCachedContainers()
        {
            foreach (var container in highlightObjectCache)
            {
                container.Value.Active = false;
            }
        }

        /// <summary>
        /// A rect not yet mapped is registered on the spot from its Selectable, with default
        /// options.
        /// </summary>
        public Node GetNode(UIRect rect)
        {
            if (!Map.Contains(rect)) Add(rect.GetComponent<Selectable>());
            return (Node)Map[rect];
        }

        /// <summary>Selects the node of the object's UI rect; an object without one leaves the selection as it is.</summary>
        private void SelectNodeOf(GameObject selectedGameObject)
        {
            // The object may be null or have no UIRect, in which case Selected is kept.
            var selectedRect = selectedGameObject ? selectedGameObject.GetComponent<UIRect>() : null;
            if (selectedRect)
                Selected = GetNode(selectedRect);
        }

        /// <summary>
        /// When this screen comes to the top, the event-system selection goes back to the
        /// remembered node. In KeysOnly its container is also shown, whatever NavigationEnabled is.
        /// </summary>
        private void ScreenChanged()
        {
            if (Selected && !Selected.IsDestroyed())
            {
                EventSystem.current?.SetSelectedGameObject(Selected.Selectable.gameObject);
                switch (mode)
                {
                    case NavigationMode.KeysOnly:
                        Selected.Container.Active = true;
                        break;
                }
            }
        }

        protected void Update()
        {
            // Order per frame: require a selection, hide while covered, handle a screen change,
            // Tab, mouse and key switching, repair the selection, then reposition the highlight
            // when focus or position changed.
            var screen = GetComponentInParent<UIScreen>();
            if (!Selected) return;
            if (!screen.IsOnTop)
            {
                ToggleCurrentContainer(false);
                return;
            }

            if (screen != currentScreen)
            {
                currentScreen = screen;
                ScreenChanged();
            }

            // The selection set here is picked up further down in the same frame through
            // currentSelectedGameObject.
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                var node = GetNextTabItem();
                if (node != null)
                {
                    NavigationEnabled = true;
                    EventSystem.current?.SetSelectedGameObject(node.Rect.gameObject);
                }
            }

            if (mode == NavigationMode.KeysOnly)
            {
                // In KeysOnly, holding the left mouse button or scrolling hides the highlight and
                // adopts whatever the pointer selected.
                if (Input.GetMouseButton(0) || Input.mouseScrollDelta.x != 0f || Input.mouseScrollDelta.y != 0f)
                {
                    NavigationEnabled = false;
                    SelectNodeOf(EventSystem.current?.currentSelectedGameObject);
                }
                else if (IsNavigationKeyPressed())
                {
                    NavigationEnabled = true;
                }
            }

            var curentSelectedGameObject = EventSystem.current?.currentSelectedGameObject;

            // The first test catches an object Unity has destroyed while the reference remains,
            // and the second an object inactive in the hierarchy; either way the selection returns
            // to Selected.
            if (curentSelectedGameObject == null && (object)curentSelectedGameObject != null
                || curentSelectedGameObject && !curentSelectedGameObject.activeInHierarchy)
            {
                EventSystem.current?.SetSelectedGameObject(Selected.Selectable.gameObject);
                curentSelectedGameObject = EventSystem.current?.currentSelectedGameObject;
            }

            // Braceless nesting: the if/else is the body of this if. With navigation off or
            // nothing selected, Always mode or a navigation key reselects; otherwise the frame
            // ends with navigation off.
            if (!NavigationEnabled ||
                curentSelectedGameObject == null && (object)curentSelectedGameObject == null)
                if (mode == NavigationMode.Always || IsNavigationKeyPressed())
                {
                    ReEnable();
                    curentSelectedGameObject = EventSystem.current?.currentSelectedGameObject;
                }
                else
                {
                    NavigationEnabled = false;
                    return;
                }

            // Screen-space position of the focused object; any focused object with a UIRect turns
            // navigation on.
            var position = new Vector2();
            if (curentSelectedGameObject)
            {
                var rect = curentSelectedGameObject.GetComponent<UIRect>();
                if (rect)
                {
                    rect.TryGetPositionInParent(screen, out position);
                    NavigationEnabled = true;
                }
            }

            // The click sound plays only on a change from an earlier selection, not on the first
            // one.
            if (selectedGameObject != null && curentSelectedGameObject != selectedGameObject)
            {
                soundsController.PlayClick();
            }

            if (curentSelectedGameObject != selectedGameObject || position != lastPosition)
            {
                // Remembering the position makes a moving item re-trigger FocusChange on later
                // frames.
                lastPosition = position;

                selectedGameObject = curentSelectedGameObject;

                // invoke node changed event

                SelectNodeOf(curentSelectedGameObject);
                FocusChanged?.Invoke();

                FocusChange();
            }
        }

        public void ReEnable()
        {
            // Selected already falls back to Default when the history is empty.
            EventSystem.current?.SetSelectedGameObject(Selected?.Rect.gameObject ?? Default.Rect.gameObject);
            NavigationEnabled = true;
            // Resetting to zero makes the next Update see a position change and reposition the
            // highlight.
            lastPosition = Vector2.zero;
        }

        private bool IsNavigationKeyPressed()
        {
            // GetKeyDown is true only on the frame the key goes down, so holding a key does not
            // keep re-enabling.
            return Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Space)
                                                 || Input.GetKeyDown(KeyCode.DownArrow) ||
                                                 Input.GetKeyDown(KeyCode.UpArrow)
                                                 || Input.GetKeyDown(KeyCode.LeftArrow) ||
                                                 Input.GetKeyDown(KeyCode.RightArrow)
                                                 || Input.GetKeyDown(KeyCode.JoystickButton14);
        }

        /// <summary>
        /// Shows the selected node's container with its visibility following NavigationEnabled,
        /// fixes its draw order, lets the container decide whether it moves, then records it as
        /// current. With no focused object, the previous container is hidden.
        /// </summary>
        protected virtual void FocusChange()
        {
            HideCachedContainers();

            if (selectedGameObject)
            {
                var container = GetContainer(Selected);
                if (!container) return;
                container.Active = NavigationEnabled;
                container.NeedsLayoutChildren = true;

                var itemRoot = GetItemRoot(Selected.Rect.transform);
                if (itemRoot)
                {
                    // If the item's root has a higher sibling index than the container, the
                    // container moves to one past it. For example, root 4 and container 2 give
                    // SetSiblingIndex(5).
                    var itemIndex = itemRoot.GetSiblingIndex();
                    var containerIndex = container.transform.GetSiblingIndex();
                    if (itemIndex > containerIndex) container.transform.SetSiblingIndex(itemIndex + 1);
                }

                // A container returning false keeps its old place and size.
                if (container.BeforeContainerMove(Selected))
                {
                    BeforeContainerMove?.Invoke();
                    UpdatePositionAndSize(container);
                }

                currentContainer = container;
            }
            else
            {
                if (currentContainer)
                    currentContainer.Active = false;
            }
        }

        private void UpdatePositionAndSize(UINavigationContainer container)
        {
            // The target may differ from the selected rect (the parent-highlight container targets
            // an enclosing UserView).
            var targetRect = container.TargetUIItem();

            // Size includes the target's scale; for example, 100×40 at scale 1.5 gives 150×60.
            var itemSize = new Vector2(
                targetRect.Size.x * targetRect.Scale.x,
                targetRect.Size.y * targetRect.Scale.y
            );
            targetRect.TryGetPositionInParent(GetComponentInParent<UIScreen>(), out var position);

            if (currentContainer && currentContainer != container)
            {
                // A fresh container starts from the previous one's geometry, so an animation
                // appears to continue from the old highlight.
                container.Position = currentContainer.Position;
                container.Size = currentContainer.Size;
                container.RectTransform.pivot = currentContainer.RectTransform.pivot;
            }

            // Animation needs global and per-container permission, a previous container, and no
            // running animation, and the move must be shorter than MaxAnimatedDistance. For
            // example, moving from (0,0) to (300,400) is exactly 500, which is not less than 500,
            // so it snaps.
            if (AnimateTransition &&
                container.Animate &&
                currentContainer &&
                Vector2.Distance(position, container.Position) < MaxAnimatedDistance &&
                !container.IsAnimating
            )
            {
                container.SetPositionAnimated(position, AnimationDuration);
                container.SetSizeAnimated(itemSize, AnimationDuration);
                container.RectTransform.pivot = targetRect.RectTransform.pivot;
            }
            else
            {
                container.StopAllAnimations();
                container.Position = position;
                container.Size = itemSize;
                container.RectTransform.pivot = targetRect.RectTransform.pivot;
            }

            container.NeedsLayoutChildren = true;
            container.LayoutChildrenIfNeeded();
            if (PositionZ != 0f)
            {
                var containerPosition = container.transform.localPosition;
                containerPosition.z = PositionZ;
                container.transform.localPosition = containerPosition;
            }
        }


        /// <summary>
        /// Forwards to the current container and reads false when there is none.
        /// </summary>
        public bool NeedsLayoutChildren
        {
            get
            {
                if (!currentContainer) return false;
                return currentContainer.NeedsLayoutChildren;
            }
            set
            {
                if (currentContainer) currentContainer.NeedsLayoutChildren = value;
            }
        }

        /// <summary>
        /// Walks up until the current transform's parent carries a UIScreen, so the result is a
        /// direct child of the screen (possibly the item itself). After 10 steps, or if it runs
        /// past the top, it logs and returns null.
        /// </summary>
        private static Transform GetItemRoot(Transform item)
        {
            var current = item;
            var count = 10;
            while (!current?.parent?.GetComponent<UIScreen>())
            {
                if (count-- <= 0 || !current)
                {
                    // if we don't find the screen, fallback to no tunnel
                    log.Warn("navigation: no root item found");
                    return null;
                }

                current = current.parent;
            }

            return current;
        }

        /// <summary>
        /// Only the selected node's container component is toggled, and its Active state is left
        /// alone.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            if (Selected)
            {
                var container = GetContainer(Selected);
                if (container)
                    container.enabled = true;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (Selected)
            {
                var container = GetContainer(Selected);
                if (container)
                    container.enabled = false;
            }
        }

        //
        // ------ navigation history stack
        //

        /// <summary>
        /// general navigation history stack
        /// </summary>
        private readonly List<Node> history = new List<Node>();

        /// <summary>
        /// Active history move item to last (or add it at last) to "remember" the actual selectable
        /// </summary>
        /// <param name="node"></param>
        private void HistoryPush(Node node)
        {
            // Removing first keeps each node once, most recent last: [A, B, C] after pushing A
            // becomes [B, C, A].
            history.Remove(node);
            history.Add(node);
        }

        /// <summary>
        /// Get the last histort item - skip and destroyed items
        /// </summary>
        /// <returns></returns>
        private Node HistoryLast()
        {
            // Entries that are inactive are dropped as well as destroyed ones, so a node hidden
            // for a while is forgotten even if it reappears.
            while (history.Count > 0)
            {
                var prev = history[history.Count - 1];
                if (!prev.IsDestroyed() && prev.Rect.gameObject.activeInHierarchy)
                    return prev;
                // skip destroyed items
                history.Remove(prev);
            }

            // default if none active or in history
            return Default;
        }

        /// <summary>
        /// Get the past selectable from the n-th last position
        /// </summary>
        /// <param name="nthLast">0 is the same as Last</param>
        /// <param name="activeOnly">whether or not to return only active (visible) object</param>
        /// <returns></returns>
        public Node GetNthLastHistoryNode(int nthLast = 0, bool activeOnly = true)
        {
            // reverse step in linked list
            if (nthLast >= 0 && nthLast < history.Count)
                for (var i = history.Count - 1 - nthLast; i >= 0; i--)
                {
                    // Starts nthLast from the end and walks toward the oldest. With [A, B, C] and
                    // nthLast 1 it starts at B, and if B is inactive it returns A. Unlike
                    // HistoryLast, skipped entries are not removed, and an out-of-range nthLast
                    // gives Default.
                    if (!activeOnly ||
                        !history[i].IsDestroyed() && history[i].Rect.IsActive()) return history[i];
                }

            return Default;
        }
        /// <summary>
        /// Special inner class that represents the node in linked list.
        /// It's used currently only for navigation but may be used in some attached functionality
        /// </summary>
        public class Node
        {
            /// <summary>
            /// A node wraps one selectable with its rect, type key, tab flag, color and neighbour
            /// links; its container is resolved lazily through the owning navigation.
            /// </summary>
            private UINavigationContainer container;

            private UINavigation navigation;
            /// <summary>
            /// Set through Set and turned into index-based connections by Connections.
            /// </summary>
            public Node Left, Right, Up, Down;

            public Node(UINavigation navigation, Selectable selectable, string type = null,
                bool tabNavigation = true, Color? baseColor = null)
            {
                Setup(navigation, selectable, type, tabNavigation, baseColor);
            }

            public Node(Node node)
            {
                // Copies the settings but not the neighbour links or the cached container.
                Setup(node.navigation, node.Selectable, node.Type, node.TabNavigation, node.BaseColor);
            }

            public Selectable Selectable { get; private set; }

            public int Index
            {
                get
                {
                    // Compares each map entry with the node stored under this rect, not with this
                    // instance, so a copy reports the stored node's position; a rect missing from
                    // the map gives -1.
                    for (var i = 0; i < navigation.Map.Count; i++)
                        if (navigation.Map[i] == navigation.Map[Rect])
                            return i;
                    Debug.Log("Node not found in map");
                    return -1;
                }
            }

            /// <summary>
            /// Argument order is right, left, down, up; a missing neighbour becomes -1.
            /// </summary>
            public UIScreen.NavigationConnection Connections => new UIScreen.NavigationConnection(
                Right?.Index ?? -1,
                Left?.Index ?? -1,
                Down?.Index ?? -1,
                Up?.Index ?? -1);

            public bool TabNavigation { get; private set; }

            public Color BaseColor { get; private set; }

            public string Type { get; private set; }

            public UIRect Rect { get; private set; }

            public bool Enable
            {
                get
                {
                    var mode = Selectable.navigation.mode;
                    return mode != UnityEngine.UI.Navigation.Mode.None;
                }
                set
                {
                    // Selectable.navigation is a struct, so it is copied, changed and assigned
                    // back.
                    var n = Selectable.navigation;
                    n.mode = value ? UnityEngine.UI.Navigation.Mode.Explicit : UnityEngine.UI.Navigation.Mode.None;
                    Selectable.navigation = n;
                }
            }

            public UINavigationContainer Container
            {
                get
                {
                    // A null result is not remembered, so the lookup runs again on the next
                    // access.
                    if (!container) container = navigation.GetContainer(this);
                    return container;
                }
            }

            private void Setup(UINavigation navigation, Selectable selectable, string type = null,
                bool tabNavigation = true, Color? baseColor = null)
            {
                this.navigation = navigation;
                Selectable = selectable;
                Type = type;
                TabNavigation = tabNavigation;
                BaseColor = (baseColor ?? DefaultBaseColor);
                Rect = Selectable?.GetComponent<UIRect>();
            }

            public void Set(Node left = null, Node up = null, Node right = null, Node down = null)
            {
                // Null arguments keep the existing link, so Set cannot clear a neighbour.
                Left = left ?? Left;
                Up = up ?? Up;
                Right = right ?? Right;
                Down = down ?? Down;
            }

            public bool IsDestroyed()
            {
                // Relies on Unity's overloaded == to detect a destroyed UIRect whose C# reference
                // remains; a node that never had a UIRect gives false.
                return Rect == null && (object)Rect != null;
            }

            public static implicit operator bool(Node c)
            {
                // Plain null test; destruction is checked separately with IsDestroyed.
                return c != null;
            }

            public void PushToEnd()
            {
                // Moving the node to the end of the map changes its Index and those of the nodes
                // after it; Tab order follows after the next UpdateTopology.
                navigation.Map.Remove(Rect);
                navigation.Map.Add(Rect, this);
            }
        }

        private enum NavigationMode
        {
            Always, KeysOnly, Never
        }
    }
}
