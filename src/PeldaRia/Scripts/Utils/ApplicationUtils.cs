using UnityEngine;

namespace PeldaRia.Scripts.Utils
{
    public static class ApplicationUtils
    {
        /// <summary>Ends the application (the player's Application.Quit).</summary>
        public static void Quit()
        {
            Application.Quit();
        }
    }
}
