/*
 * Desktop menu screen that adds nothing to the shared MenuScreen buttons or behaviour.
 */
namespace Sydenor.UI.Training.Menu
{
    using UnityEngine;

    public class MenuScreenDesktop : MenuScreen
    {
    }
}
