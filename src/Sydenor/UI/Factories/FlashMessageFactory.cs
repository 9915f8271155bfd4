/*
 * Creates transient UIFlashMessages with text, type, location and timeout, styled by type. Create
 * is the core, and the warning, error and action variants all route through it. SetStyle derives
 * the background and hide-button colors from Type, so Type must be set before SetStyle runs, as
 * Create does.
 */
using System;
using PeldaRia.UI;
using PeldaRia.UI.FlashMessage;
using Sydenor.UI.Common;
using UnityEngine;

namespace Sydenor.UI.Factories
{
	public static class FlashMessageFactory
	{
		/// <summary>
		/// The method signatures repeat these values as literals (6f and Bottom), so changing the
		/// constants does not change the defaults.
		/// </summary>
		public const float DefaultTimeout = 6f;
		public const FlashMessageLocation DefaultLocation = FlashMessageLocation.Bottom;
		
		public const float MinHeight = 33;
		public const float MinButtonWidth = 100;
		
		
		public static UIFlashMessage Create(string text, FlashMessageType type = FlashMessageType.Info, FlashMessageLocation location = FlashMessageLocation.Bottom, float timeout = 6f)
		{
			// Created without a parent transform.
			var flashMessage = UIRect.Create<UIFlashMessage>();
			flashMessage.Text = text;
			flashMessage.Type = type;
			flashMessage.Location = location;
			flashMessage.Timeout = timeout;
			flashMessage.HideButton.AddComponent<MouseOverPointer>();
			SetStyle(flashMessage);
			return flashMessage;
		}
		
		public static UIFlashMessage CreateActionMessage(string text, string buttonText, Action buttonAction, FlashMessageLocation location = FlashMessageLocation.Bottom, float timeout = 6f)
		{
			var flashMessage = Create(text, FlashMessageType.Info, location, timeout);
			flashMessage.HideButton.Text = buttonText;
			// The action variant reuses HideButton, replacing its text and adding buttonAction as
			// one more click listener. A null buttonAction makes the click throw when the lambda
			// invokes it.
			flashMessage.HideButton.OnClick.AddListener(() => buttonAction());
			return flashMessage;
		}
		
		public static UIFlashMessage CreateWarning(string text, FlashMessageLocation location = FlashMessageLocation.Bottom, float timeout = 6f)
		{
			return Create(text, FlashMessageType.Warning, location, timeout);
		}
		
		public static UIFlashMessage CreateError(string text, FlashMessageLocation location = FlashMessageLocation.Bottom, float timeout = 6f)
		{
			return Create(text, FlashMessageType.Error, location, timeout);
		}
		
		public static void SetStyle(UIFlashMessage flashMessage)
		{
			flashMessage.BackgroundColor = GetBackgroundColor(flashMessage.Type);
			flashMessage.MinHeight = MinHeight;
			LabelFactory.SetStyle(flashMessage.MessageLabel, 16, FontTypeFace.Proportional);
			
			// The height is set before the Small styling, which gives font 12. The width is fitted
			// last, so it respects MinButtonWidth 100.
			flashMessage.HideButton.Height = ButtonFactory.SmallHeight;
			ButtonFactory.SetStyle(flashMessage.HideButton, ButtonSize.Small);
			flashMessage.HideButton.BackgroundColor = GetButtonColor(flashMessage.Type);
			flashMessage.HideButton.MinWidth = MinButtonWidth;
			flashMessage.HideButton.SetPreferredWidth();
		}
		
		/// <summary>
		/// Warning and Error share orange, while Info and any unlisted type get black.
		/// </summary>
		static Color GetBackgroundColor(FlashMessageType type)
		{
			switch (type)
			{
				case FlashMessageType.Info:
					return Colors.Black;
				
				case FlashMessageType.Warning:
					return Colors.Orange;
				
				case FlashMessageType.Error:
					return Colors.Orange;
				
				default:
					return Colors.Black;
			}
		}
		
		/// <summary>
		/// Info pairs a White25 button with the black background, and Warning and Error pair
		/// Black25 with orange. An unlisted type gets solid Black.
		/// </summary>
		static Color GetButtonColor(FlashMessageType type)
		{
			switch (type)
			{
				case FlashMessageType.Info:
					return Colors.White25;
				
				case FlashMessageType.Warning:
					return Colors.Black25;
				
				case FlashMessageType.Error:
					return Colors.Black25;
				
				default:
					return Colors.Black;
			}
		}
	}
}
