/*
 * Gives where a flash message appears and its severity: info, warning or error.
 */
namespace PeldaRia.UI.FlashMessage
{
    public enum FlashMessageLocation
    {
        Bottom,
        Top
    }

    public enum FlashMessageType
    {
        Info,
        Warning,
        Error
    }
}
