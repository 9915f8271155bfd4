/*
 * Shows flash messages inside this RectTransform: each message is reparented here, sized to the
 * full width and its preferred height, placed just outside its top or bottom edge and slid in over
 * 0.3 seconds. Hiding slides it back out and destroys it when that animation completes. The
 * messages list blocks showing a message twice and drives relayout when the rect changes size.
 */
using System.Collections.Generic;
using PeldaRia.UI.FlashMessage;
using UnityEngine;

namespace PeldaRia.UI.Controller
{
    public class FlashMessagesController : MonoBehaviourWithLog
    {
        private RectTransform rectTransform;
        private List<UIFlashMessage> messages;

        protected virtual void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            messages = new List<UIFlashMessage>();
        }

        protected float Width => rectTransform.rect.size.x;

        protected float Height => rectTransform.rect.size.y;

        public void ShowFlashMessage(UIFlashMessage message)
        {
            if (messages.Contains(message)) return;
            message.Parent = transform;

            // A positive Timeout schedules HideAfter; otherwise the message stays until
            // HideFlashMessage is called.
            if (message.Timeout > 0)
            {
                message.HideAfter(message.Timeout);
            }

            message.Width = Width;
            message.SetPrefferedHeight();
            message.Position = GetPosition(message, false);
            message.SetPositionAnimated(GetPosition(message), 0.3f, null);
            message.NeedsLayoutChildren = true;
            message.LayoutChildrenIfNeeded();

            messages.Add(message);
        }

        public void HideFlashMessage(UIFlashMessage message)
        {
            message.SetPositionAnimated(GetPosition(message, false), 0.3f, () =>
            {
                DestroyFlashMessage(message);
            });
        }

        protected void DestroyFlashMessage(UIFlashMessage message)
        {
            if (message.gameObject != null)
            {
                Destroy(message.gameObject);
            }

            messages.Remove(message);
        }

        protected virtual void OnRectTransformDimensionsChange()
        {
            LayoutFlashMessages();
        }

        protected void LayoutFlashMessages()
        {
            foreach (var message in messages)
            {
                message.Width = Width;
                message.SetPrefferedHeight();
                message.Position = GetPosition(message);
            }
        }

        /// <summary>
        /// Top messages sit at y 0 when shown and at -Height when hidden; others sit at Height -
        /// message.Height and at Height, e.g. in a 600-high rect a 50-high message slides between
        /// 600 and 550.
        /// </summary>
        private Vector2 GetPosition(UIFlashMessage message, bool show = true)
        {
            if (message.Location == FlashMessageLocation.Top)
            {
                return new Vector2(0, show ? 0 : -message.Height);
            }
            else
            {
                return new Vector2(0, show ? Height - message.Height : Height);
            }
        }
    }
}
