/*
 * Per-screen controller: GetScreen finds the screen on the same GameObject, ScreensController is
 * looked up among the parents, and the lifecycle hooks are empty virtuals.
 */
using UnityEngine;

namespace PeldaRia.UI.Controller
{
    public class ScreenController : ViewController
    {
        public T GetScreen<T>() where T : UIScreen
        {
            return GetComponent<T>();
        }

        public ScreensController ScreensController => GetComponentInParent<ScreensController>();

        public virtual void OnAppear(bool pushed) { }

        public virtual void OnFocus(bool focused) { }

        public virtual void OnClose() { }
    }
}
