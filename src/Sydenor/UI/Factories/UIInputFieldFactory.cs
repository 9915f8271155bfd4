/*
 * Lists the sizes that input fields can be created with.
 */
namespace Sydenor.UI.Factories
{
    public enum InputFieldSize
    {
        Plain,
        Small,
        Large,
    }
}
