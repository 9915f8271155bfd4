/*
 * Builds the login form. The base class creates the logo, the username and password fields, a
 * remember switch and a login button, and exposes their clicks as public Action fields for the
 * owning screen to assign. Initialize calls the abstract InitElements, so each subclass decides
 * which elements exist. LayoutChildren then runs UpdateInnerWidth before VerticalPosition, which
 * stacks each element under the Bottom of the one above it. The desktop subclass adds social
 * buttons, an "or" label and a forgotten-password button, and the mobile subclass reuses that set
 * with tighter spacing. OnValidation shows field errors and re-stacks the form, and Update clears
 * a field's error while that field is focused.
 */
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Utils;

namespace Sydenor.UI.Login
{
    /// <summary>
    /// Abstract form view. Subclasses must create, in InitElements, every element that
    /// UpdateInnerWidth and VerticalPosition touch, or the first layout pass hits null fields.
    /// </summary>
    public abstract class LoginBoxViewBase : PeldaRia.UI.UIView
    {
        private const string SydenorLogoPath = "Images/logoSydenor";
        
        public System.Action FacebookButtonClicked;
        public System.Action TwitterButtonClicked;
        /// <summary>
        /// Receives the username text, the password text and the remember switch state, in that
        /// order. The same values are read at the moment of the click or Enter press.
        /// </summary>
        public System.Action<string, string, bool> LoginButtonClicked;
        public System.Action ForgottenPasswordButtonClicked;
        
        protected PeldaRia.UI.UIImage logoImage;
        /// <summary>
        /// These public element fields stay null until InitElements has called the matching Init
        /// method.
        /// </summary>
        public UIErrorHighlightedInputField nameInput;
        public UIErrorHighlightedInputField passwordInput;
        public UISwitch rememberCheckbox;
        public PeldaRia.UI.UILabel rememberLabel;
        public PeldaRia.UI.UIButton loginButton;
        
        /// <summary>
        /// Reads the live text of the field, so it only has a value after InitCredentialInputs has
        /// created nameInput.
        /// </summary>
        public string Username => nameInput.Text;

        public string Password => passwordInput.Text;

        protected override void Initialize()
        {
            base.Initialize();
            InitElements();
        }

        /// <summary>
        /// Widths are set before vertical positions so that the Bottom values VerticalPosition
        /// chains on are already final.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            UpdateInnerWidth();
            VerticalPosition();
        }

        /// <summary>
        /// The base UpdateInnerWidth sizes logoImage unconditionally, so every InitElements must
        /// call this before the first layout.
        /// </summary>
        protected void InitLogo()
        {
            logoImage = PeldaRia.UI.UIRect.Create<PeldaRia.UI.UIImage>(transform, "logoImage");
            logoImage.Sprite = Resources.Load<Sprite>(SydenorLogoPath);
        }

        protected virtual void InitCredentialInputs()
        {
            nameInput = InputFieldFactory.CreateErrorHighlighted(transform, InputFieldSize.Plain);
            nameInput.name = "nameInput";
            nameInput.PlaceholderText = I18n.Other.Get("loginUserNameField");
            
            passwordInput = InputFieldFactory.CreateErrorHighlighted(transform, InputFieldSize.Plain);
            passwordInput.name = "passwordInput";
            passwordInput.PlaceholderText = I18n.Other.Get("loginPasswordField");
            // Switching the underlying Unity InputField to Password masks the typed characters.
            // The Password property still returns the plain text.
            passwordInput.InputFieldComponent.inputType = InputField.InputType.Password;
        }

        protected void InitRememberCheckbox()
        {
            rememberCheckbox = ToggleFactory.CreateSwitch(transform);
            // This starting position is replaced on layout: UpdateInnerWidth sets Left to 0 and
            // VerticalPosition sets Top.
            rememberCheckbox.Position = new Vector2(100, 100);
            // The switch starts on, so "remember me" is passed as true unless the user turns it
            // off.
            rememberCheckbox.IsOn = true;
            rememberCheckbox.ArrowControls = true;
            
            rememberLabel = LabelFactory.Create(transform, I18n.Other.Get("loginRememberMeCheckbox"), 16);
            // The label takes the switch's height, so MiddleRight alignment lines its text up with
            // the switch row.
            rememberLabel.Height = rememberCheckbox.Height;
            rememberLabel.Alignment = TextAnchor.MiddleRight;
        }

        protected void InitLoginButton()
        {
            loginButton = ButtonFactory.CreateGreen(transform, I18n.Other.Get("loginLoginButton"), null, ButtonSize.Large);
            // The lambda reads the field texts and switch state when the button is clicked, not
            // when the listener is added.
            loginButton.OnClick.AddListener(() => LoginButtonClicked?.Invoke(nameInput.Text, passwordInput.Text, rememberCheckbox.IsOn));
        }
        
        protected virtual void UpdateInnerWidth()
        {
            logoImage.Width = Width;
            // The logo keeps a fixed aspect ratio. At a width of 224 its height is 224 × 0.255 =
            // 57.12.
            logoImage.Height = logoImage.Width * 0.255f;
            
            nameInput.Width = Width;
            passwordInput.Width = Width;
            // The label spans from 10 units past the switch to 7 units inside the right edge. With
            // Width 224 and a switch 40 wide, it is 224 − 40 − 17 = 167 wide, starting at 50 and
            // ending at 217.
            rememberLabel.Width = Width - rememberCheckbox.Width - 10 - 7;
            loginButton.Width = Width;
            
            logoImage.Left = 0;
            nameInput.Left = 0;
            passwordInput.Left = 0;
            rememberCheckbox.Left = 0;
            rememberLabel.Left = rememberCheckbox.Right + 10;
            loginButton.Left = 0;
        }
        
        /// <summary>
        /// GetErrorMessage gives null when a field has no error, and that null clears the
        /// highlight. VerticalPosition runs again because the layout adds extra gaps below fields
        /// that show error text.
        /// </summary>
        public void OnValidation(InputValidator validator)
        {
            string usernameError = validator.GetErrorMessage("username");
            nameInput.SetError(usernameError != null, usernameError);
            
            string passwordError = validator.GetErrorMessage("password");
            passwordInput.SetError(passwordError != null, passwordError);
            VerticalPosition();
        }

        protected abstract void InitElements();
        protected abstract void VerticalPosition();

        /// <summary>
        /// This runs every frame, so focusing a field clears its error highlight at once. The extra
        /// error gap is not removed until the next VerticalPosition.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (nameInput.IsFocused)
            {
                nameInput.SetError(false, null);
            }

            if (passwordInput.IsFocused)
            {
                passwordInput.SetError(false, null);
            }
        }
    }

    public class LoginBoxViewDesktop : LoginBoxViewBase
    {
        private const string FacebookIconPath = "Images/Icons/icon-facebook";
        private const string TwitterIconPath = "Images/Icons/icon-twitter";
        private const string ForgotIconPath = "Images/Icons/icon-help";
        
        public PeldaRia.UI.UIButton facebookButton;
        public PeldaRia.UI.UIButton twitterButton;
        public PeldaRia.UI.UILabel orLabel;
        public PeldaRia.UI.UIButton forgottenPassword;

        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Elements are created in top-to-bottom visual order. The base layout needs the logo,
        /// inputs, switch and login button, and this class's layout also needs the socials, "or"
        /// label and forgotten-password button.
        /// </summary>
        protected override void InitElements()
        {
            InitLogo();
            InitSocials();
            InitOrLabel();
            InitCredentialInputs();
            InitRememberCheckbox();
            InitLoginButton();
            InitForgottenPasswordButton();
        }

        protected override void InitCredentialInputs()
        {
            base.InitCredentialInputs();
            
            // Pressing Enter in a focused username field moves selection to the password field. If
            // there is no current EventSystem, nothing happens.
            nameInput.OnEnterPressed.AddListener((isFocused) =>
            {
                if (isFocused)
                {
                    UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(passwordInput.gameObject);
                }
            });
            
            // Pressing Enter in a focused password field raises the same event as the login
            // button, so both paths reach the same screen handler.
            passwordInput.OnEnterPressed.AddListener((isFocused) =>
            {
                if (isFocused)
                {
                    LoginButtonClicked?.Invoke(nameInput.Text, passwordInput.Text, rememberCheckbox.IsOn);
                }
            });
        }
        
        protected void InitSocials()
        {
            facebookButton = ButtonFactory.Create(transform, null, Resources.Load<Sprite>(FacebookIconPath));
            facebookButton.name = "facebookButton";
            facebookButton.Image.Size = new Vector2(10.0f, 21.0f);
            facebookButton.BackgroundColor = Colors.Facebook;
            facebookButton.OnClick.AddListener(() => FacebookButtonClicked?.Invoke());
            
            // Gives the Facebook button the initial selection, so directional or keyboard input
            // starts there.
            facebookButton.ButtonComponent.Select();
            ColorBlock fbColorBlock = facebookButton.ButtonComponent.colors;
            // The hover color is the background with each RGB channel scaled by 1.5 and alpha 1.
            // For example, a channel of 0.4 becomes 0.6.
            fbColorBlock.highlightedColor = new Color(facebookButton.BackgroundColor.r * 1.5f, facebookButton.BackgroundColor.g * 1.5f, facebookButton.BackgroundColor.b * 1.5f);
            facebookButton.ButtonComponent.colors = fbColorBlock;

            twitterButton = ButtonFactory.Create(transform, null, Resources.Load<Sprite>(TwitterIconPath));
            twitterButton.name = "twitterButton";
            twitterButton.Image.Size = new Vector2(24.0f, 20.0f);
            twitterButton.BackgroundColor = Colors.Twitter;
            twitterButton.OnClick.AddListener(() => TwitterButtonClicked?.Invoke());
            
            ColorBlock twColorBlock = twitterButton.ButtonComponent.colors;
            twColorBlock.highlightedColor = new Color(twitterButton.BackgroundColor.r * 1.5f, twitterButton.BackgroundColor.g * 1.5f, twitterButton.BackgroundColor.b * 1.5f);
            twitterButton.ButtonComponent.colors = twColorBlock;
        }

        protected void InitOrLabel()
        {
            orLabel = LabelFactory.Create(transform, I18n.Other.Get("loginSocialOrInputLabel"), 16);
            // The label height is fitted to its rendered text height, so the spacing below it in
            // VerticalPosition starts right under the text.
            orLabel.Height = orLabel.TextComponent.preferredHeight;
        }

        protected void InitForgottenPasswordButton()
        {
            forgottenPassword = ButtonFactory.Create(transform, I18n.Other.Get("loginForgottenPasswordButton"), Resources.Load<Sprite>(ForgotIconPath));
            forgottenPassword.BackgroundColor = Colors.Clear;
            forgottenPassword.Label.Color = Colors.White;
            forgottenPassword.Label.TrimSize();
            forgottenPassword.Image.Size = new Vector2(20.0f, 20.0f);
            forgottenPassword.Image.Color = Colors.Yellow;
            forgottenPassword.Height = 20.0f;
            // A radius of half the 20-unit height (10 on every corner) gives the button fully
            // rounded ends.
            forgottenPassword.CornerRadius = Vector4.one * forgottenPassword.Height * 0.5f;
            forgottenPassword.Space = 9.0f;
            forgottenPassword.OnClick.AddListener(() => ForgottenPasswordButtonClicked?.Invoke());
        }

        /// <summary>
        /// Each Top is derived from the Bottom of the element above, so the order of these
        /// assignments matters. Height is set last so the view grows to fit its content.
        /// </summary>
        protected override void VerticalPosition()
        {
            logoImage.Top = 0.0f;
            facebookButton.Top = logoImage.Bottom + 34.0f;
            twitterButton.Top = facebookButton.Top;
            orLabel.Top = facebookButton.Bottom + 17.0f;
            nameInput.Top = orLabel.Bottom + 17.0f;
            // When the username field shows error text, the password field moves down 10 extra
            // units to make room for it. The same rule adds 12 below a password error.
            passwordInput.Top = nameInput.Bottom + 20.0f + (!string.IsNullOrEmpty(nameInput.ErrorLabel.Text) ? 10 : 0);
            rememberCheckbox.Top = passwordInput.Bottom + 13.0f + (!string.IsNullOrEmpty(passwordInput.ErrorLabel.Text) ? 12 : 0);
            rememberLabel.Top = rememberCheckbox.Top;
            loginButton.Top = rememberCheckbox.Bottom + 12.0f;
            forgottenPassword.Top = loginButton.Bottom + 21.0f;
            Height = forgottenPassword.Bottom;
        }

        protected override void UpdateInnerWidth()
        {
            base.UpdateInnerWidth();
            
            // Each social button takes 46% of the width, and Twitter is right-aligned, which
            // leaves an 8% gap between them. At Width 224 each button is 103.04 wide and the gap
            // is 17.92.
            facebookButton.Width = Width * 0.46f;
            twitterButton.Width = facebookButton.Width;
            orLabel.Width = Width;
            forgottenPassword.Width = Width;
            
            facebookButton.Left = 0;
            twitterButton.Left = Width - twitterButton.Width;
            orLabel.Left = 0;
            forgottenPassword.Left = 0;
        }
    }

    /// <summary>
    /// Same elements and widths as desktop, with a denser vertical stack.
    /// </summary>
    public class LoginBoxViewMobile : LoginBoxViewDesktop
    {
        protected override void VerticalPosition()
        {
            // The base call sets the logo at the top and computes positions with the larger gaps.
            // Every later Top is then overwritten with smaller gaps, and Height is recomputed
            // because the base value used the old spacing.
            base.VerticalPosition();
            
            facebookButton.Top = logoImage.Bottom + 15.0f;
            twitterButton.Top = facebookButton.Top;
            orLabel.Top = facebookButton.Bottom + 10.0f;
            nameInput.Top = orLabel.Bottom + 10.0f;
            passwordInput.Top = nameInput.Bottom + 10f + (!string.IsNullOrEmpty(nameInput.ErrorLabel.Text) ? 10 : 0);
            rememberCheckbox.Top = passwordInput.Bottom + 10.0f + (!string.IsNullOrEmpty(passwordInput.ErrorLabel.Text) ? 10 : 0);
            rememberLabel.Top = rememberCheckbox.Top;
            loginButton.Top = rememberCheckbox.Bottom + 12.0f;
            forgottenPassword.Top = loginButton.Bottom + 21.0f;
            
            Height = forgottenPassword.Bottom;
        }
    }
}
