/*
 * Wraps a RectTransform in a coordinate model anchored at the top-left with y growing downward,
 * and adds deferred child layout and reflection-driven property animation. Create makes a new
 * GameObject, adds the component, runs Initialize and then optionally sets the parent. Initialize
 * pins anchors and pivot to the top-left, so sizeDelta equals the size and anchoredPosition is the
 * top-left corner. Each Update first runs LayoutChildren when NeedsLayoutChildren is set, then
 * advances animations, writing their values through the named public properties. Subclasses
 * override Initialize and LayoutChildren and call the base version first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PeldaRia.UI.Animations;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Events;
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    public class UIRect : UIBehaviourWithLog
    {
        public RectTransform RectTransform { get; private set; }

        public float Width
        {
            get
            {
                return RectTransform.rect.width;
            }
            set
            {
                // This works as a size setter because anchorMin equals anchorMax, which makes
                // sizeDelta the whole rect size; the other axis keeps its current value.
                RectTransform.sizeDelta = new Vector2(value, Height);
            }
        }

        public float Height
        {
            get
            {
                return RectTransform.rect.height;
            }
            set
            {
                RectTransform.sizeDelta = new Vector2(Width, value);
            }
        }

        public Vector2 Size
        {
            get
            {
                return RectTransform.rect.size;
            }
            set
            {
                RectTransform.sizeDelta = value;
            }
        }

        public Vector2 Position
        {
            get
            {
                // anchoredPosition grows upward, so y is negated: Position (10, 20) is stored as
                // (10, -20), measured down from the parent's top-left.
                return RectTransform.anchoredPosition * new Vector2(1, -1);
            }
            set
            {
                RectTransform.anchoredPosition = value * new Vector2(1, -1);
            }
        }

        public Vector3 Scale
        {
            get
            {
                return RectTransform.localScale;
            }
            set
            {
                RectTransform.localScale = value;
            }
        }

        public void SetPositionAnimated(Vector2 position, float duration = 0.3f, Action completed = null)
        {
            // Starts from the current Position and goes through AddAnimation, so it replaces any
            // Position animation already running.
            var animation = new Vector2Animation(Position, position, duration, completed);
            AddAnimation("Position", animation);
        }

        public void SetSizeAnimated(Vector2 size, float duration = 0.3f, Action completed = null)
        {
            var animation = new Vector2Animation(Size, size, duration, completed);
            AddAnimation("Size", animation);
        }

        public float Top
        {
            get
            {
                return Position.y;
            }
            set
            {
                var position = Position;
                position.y = value;
                Position = position;
            }
        }

        public float Left
        {
            get
            {
                return Position.x;
            }
            set
            {
                var position = Position;
                position.x = value;
                Position = position;
            }
        }

        /// <summary>
        /// Computed from Top and Height in y-down space; the setter moves the rect and keeps its
        /// size.
        /// </summary>
        public float Bottom
        {
            get
            {
                return Top + Height;
            }
            set
            {
                Top = value - Height;
            }
        }

        public float Right
        {
            get
            {
                return Left + Width;
            }
            set
            {
                Left = value - Width;
            }
        }

        public Vector2 Center
        {
            get
            {
                return Position + 0.5f * Size;
            }
            set
            {
                // Example: size (40, 20) and centre (100, 50) give Position (80, 40).
                Position = value - 0.5f * Size;
            }
        }

        public float CenterX
        {
            get
            {
                return Center.x;
            }
            set
            {
                var center = Center;
                center.x = value;
                Center = center;
            }
        }

        public float CenterY
        {
            get
            {
                return Center.y;
            }
            set
            {
                var center = Center;
                center.y = value;
                Center = center;
            }
        }

        public float Z
        {
            get
            {
                return RectTransform.localPosition.z;
            }
            set
            {
                var localPosition = RectTransform.localPosition;
                localPosition.z = value;
                RectTransform.localPosition = localPosition;
            }
        }

        public Vector2 ParentSize
        {
            get
            {
                UIRect parentRect = ParentRect;
                if (parentRect == null)
                {
                    // With no UIRect parent the result is zero, so Layout places the rect from the
                    // insets alone.
                    return Vector2.zero;
                }
                return parentRect.Size;
            }
        }

        public UIRect ParentRect
        {
            get
            {
                return Parent?.GetComponent<UIRect>();
            }
        }

        public Transform Parent
        {
            get
            {
                return transform.parent;
            }
            set
            {
                // SetParent keeps the world transform, so scale and Z are reset afterward to give
                // the child unit scale and a flat depth under the new parent.
                transform.SetParent(value);
                transform.localScale = Vector3.one;
                Z = 0f;
            }
        }

        public bool TryGetPositionInParent(UIRect parent, out Vector2 position)
        {
            if (parent == null)
            {
                position = default(Vector2);
                return false;
            }

            // Starts from this rect's own Position and adds each intermediate ancestor's Position
            // until the target is reached, without applying scale. Example: Position (5, 5) inside
            // a rect at (10, 20) that sits directly in the target gives (15, 25).
            position = Position;

            for (UIRect rect = ParentRect; rect != null; rect = rect.ParentRect)
            {
                if (rect == parent)
                {
                    return true;
                }
                position += rect.Position;
            }

            // Reached when the chain of UIRect parents ends before the target is found; the output
            // is reset.
            position = default(Vector2);
            return false;
        }

        public void SetScale(float scale)
        {
            Scale = scale * Vector3.one;
        }

        public void SetScaleXY(float scale)
        {
            // Keeps the current z scale and sets only x and y.
            float z = Scale.z;
            Scale = new Vector3(scale, scale, z);
        }

        public void SetAsFirstSibling()
        {
            transform.SetAsFirstSibling();
        }

        public void SetAsLastSibling()
        {
            transform.SetAsLastSibling();
        }

        public bool Hidden
        {
            get
            {
                // Reads activeSelf, so a rect under an inactive parent still reports that it is
                // not hidden.
                return !gameObject.activeSelf;
            }
            set
            {
                gameObject.SetActive(!value);
            }
        }

        public bool Active
        {
            get
            {
                return gameObject.activeSelf;
            }
            set
            {
                gameObject.SetActive(value);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return gameObject.AddComponent<T>();
        }

        public bool NeedsLayoutChildren { get; set; }

        public static T Create<T>(string name = null) where T : UIRect
        {
            if (string.IsNullOrEmpty(name))
            {
                name = typeof(T).Name;
            }
            // Initialize runs straight after AddComponent and before any parent is set, so it
            // cannot rely on a parent.
            T rect = new GameObject(name).AddComponent<T>();
            rect.Initialize();
            return rect;
        }

        public static T Create<T, U>(string name = null) where T : UIRect where U : ViewController
        {
            if (string.IsNullOrEmpty(name))
            {
                name = typeof(T).Name;
            }
            GameObject go = new GameObject(name);

            T rect = go.AddComponent<T>();
            // The controller component is added before Initialize runs on the rect.
            go.AddComponent<U>();

            rect.Initialize();
            return rect;
        }

        public static T Create<T>(Transform parent, string name = null) where T : UIRect
        {
            T rect = Create<T>(name);
            // The parent is set after Initialize, and setting it resets scale and Z.
            rect.Parent = parent;
            return rect;
        }

        public static T Create<T, U>(Transform parent, string name = null) where T : UIRect where U : ViewController
        {
            T rect = Create<T, U>(name);
            rect.Parent = parent;
            return rect;
        }

        protected T Create<T>() where T : UIRect
        {
            return Create<T>(transform);
        }

        protected virtual void Initialize()
        {
            // Adding a RectTransform replaces the new GameObject's plain Transform; every geometry
            // property above reads from it.
            RectTransform = AddComponent<RectTransform>();
            RectTransform.anchoredPosition = new Vector2(0f, 0f);

            // Placing the anchors and pivot at the top-left corner is what makes sizeDelta the
            // size and anchoredPosition the top-left corner, as the properties above assume.
            RectTransform.anchorMin = new Vector2(0f, 1f);
            RectTransform.anchorMax = new Vector2(0f, 1f);
            RectTransform.pivot = new Vector2(0f, 1f);
            RectTransform.sizeDelta = new Vector2(0f, 0f);

            gameObject.layer = 5;

            // Any rect that implements IEscapeHandler gets an EscapeInput component automatically.
            if (this is IEscapeHandler)
            {
                AddComponent<EscapeInput>();
            }
        }

        protected virtual void LayoutChildren()
        {
            // The flag is cleared before a subclass does its work, so anything that sets it again
            // during that work queues another pass.
            NeedsLayoutChildren = false;
        }

        public virtual void LayoutChildrenIfNeeded()
        {
            if (NeedsLayoutChildren)
            {
                LayoutChildren();
            }
        }

        public void Layout(LayoutParams layoutParams) {
            if (layoutParams == null) {
                return;
            }

            Layout(
                layoutParams.anchorX,
                layoutParams.anchorY,
                layoutParams.pivotX,
                layoutParams.pivotY,
                layoutParams.leftInset,
                layoutParams.topInset,
                layoutParams.rightInset,
                layoutParams.bottomInset
            );
        }

        public void Layout(float anchorX = 0f, float anchorY = 0f, float pivotX = 0f, float pivotY = 0f, float leftInset = 0f, float topInset = 0f, float rightInset = 0f, float bottomInset = 0f)
        {
            // Area left after the insets. Example: a parent 200 by 100, no insets, anchors and
            // pivots of 0.5, and a size of 40 by 20 at scale 1 give x = 100 - 20 = 80 and y = 50 -
            // 10 = 40, centring the rect.
            float width = ParentSize.x - (leftInset + rightInset);
            float height = ParentSize.y - (bottomInset + topInset);
            // Pivot offsets use the scaled size, so a scaled rect stays aligned on its pivot.
            float x = leftInset + anchorX * width - pivotX * Size.x * Scale.x;
            float y = topInset + anchorY * height - pivotY * Size.y * Scale.y;
            Position = new Vector2(x, y);
        }

        protected override void Start()
        {
            base.Start();
            // Layout also runs on Start and OnEnable, so a flagged rect is laid out when it
            // appears rather than waiting for Update.
            LayoutChildrenIfNeeded();
        }

        protected override void OnEnable()
        {
            base.OnEnable(); 
            LayoutChildrenIfNeeded();
        }

        protected virtual void Update()
        {
            // Layout runs before animations, so values an animation writes in this frame are laid
            // out on a later Update.
            LayoutChildrenIfNeeded();
            UpdateAnimations();
        }

        protected void AddAnimation(string name, BaseAnimation animation)
        {
            if (animations == null)
            {
                animations = new Dictionary<PropertyInfo, BaseAnimation>();
            }
            // The property is looked up by name on the runtime type. There is one entry per
            // property, so a new animation of the same property replaces the old one.
            var property = GetType().GetProperty(name);
            animations[property] = animation;
        }

        protected void UpdateAnimations()
        {
            if (animations == null)
            {
                return;
            }

            var completedAnimations = new List<KeyValuePair<PropertyInfo, BaseAnimation>>();
            foreach (var pair in animations)
            {
                var property = pair.Key;
                var animation = pair.Value;
                // Each frame writes the animation's current value through the property's setter,
                // so side effects of that setter, such as layout flags, still happen.
                property.SetValue(this, animation.GetValue());
                if (animation.IsFinished)
                {
                    completedAnimations.Add(pair);
                }
            }

            // Finished entries are removed after the loop, because the dictionary cannot change
            // while it is being enumerated.
            foreach (var completed in completedAnimations)
            {
                animations.Remove(completed.Key);
            }

            if (animations.Count == 0)
            {
                // Dropping the empty dictionary makes IsAnimating return false.
                animations = null;
            }

            // Completion callbacks run last, after removal, so a callback can start a new
            // animation on the same property without it being discarded.
            foreach (var completed in completedAnimations)
            {
                completed.Value.Completed?.Invoke();
            }
        }

        public void StopAllAnimations()
        {
            if (animations != null)
            {
                // Clears every animation without calling any completion callbacks.
                animations.Clear();
                animations = null;
            }
        }

        public bool IsAnimating
        {
            get
            {
                return (animations != null);
            }
        }
 
        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            // Any size change of this rect queues a child layout for the next
            // LayoutChildrenIfNeeded call.
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Keyed by property. It is created on the first AddAnimation and set back to null once
        /// empty, so null means no animation is running.
        /// </summary>
        protected Dictionary<PropertyInfo, BaseAnimation> animations;
    }
}
