/*
 * Builds the Apple TV login box from a logo, credential inputs, a remember checkbox and a login
 * button, then stacks them top to bottom and sizes the box to end at the button.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login
{
  /// <summary>
  /// Appletv implementation of <see cref="LoginBoxViewBase"/>.
  /// </summary>
  public class LoginBoxViewAppleTv : LoginBoxViewBase
  {
    /// <inheritdoc />
    protected override void Initialize()
    {
      base.Initialize();
    }

    /// <inheritdoc />
    protected override void InitElements()
    {
      InitLogo();
      InitCredentialInputs();
      InitRememberCheckbox();
      InitLoginButton();
    }

    /// <inheritdoc />
    protected override void VerticalPosition()
    {
      logoImage.Top = 0f;

      nameInput.Top = logoImage.Bottom + 17;
      // The gap widens by 10 while the name input shows error text, and the checkbox gap widens by
      // 12 for a password error, so error labels get room.
      passwordInput.Top = nameInput.Bottom + 20 + (!string.IsNullOrEmpty(nameInput.ErrorLabel.Text) ? 10 : 0);

      rememberCheckbox.Top = passwordInput.Bottom + 13 + (!string.IsNullOrEmpty(passwordInput.ErrorLabel.Text) ? 12 : 0);
      rememberLabel.Top = rememberCheckbox.Top;

      loginButton.Top = rememberCheckbox.Bottom + 12;

      this.Height = loginButton.Bottom;
    }
  }
}
