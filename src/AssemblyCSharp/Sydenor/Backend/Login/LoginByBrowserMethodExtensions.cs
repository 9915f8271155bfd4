/*
 * Turns a LoginByBrowserMethod value into an action hint string: SignUp becomes "signup", and
 * every other value falls back to its enum name.
 */
namespace Sydenor.Backend.Login
{
    public static class LoginByBrowserMethodExtensions
    {
        public static string ToActionHint(this LoginByBrowserMethod thiz)
        {
            switch (thiz)
            {            
                case LoginByBrowserMethod.SignUp:
                    return "signup";
                default:
                    return thiz.ToString();
            }
        }
    }
}
