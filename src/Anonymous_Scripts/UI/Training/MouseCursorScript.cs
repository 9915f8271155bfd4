namespace Sydenor.UI.Training
{
    using UnityEngine;

    // Hides the mouse pointer over the training screen while the mouse rests, so that it doesn't stand
    // over the video; it comes back as soon as the mouse moves or a button is pressed.
    public class MouseCursorScript : MonoBehaviour
    {
        private const float HideAfterSeconds = 3f;

        private Texture2D hiddenCursor;
        private Vector3 lastMousePosition;
        private float restingTime;
        private bool hidden;

        private void Awake()
        {
            this.hiddenCursor = new Texture2D(1, 1);
            this.hiddenCursor.SetPixel(0, 0, Color.clear);
            this.hiddenCursor.Apply();
            this.lastMousePosition = Input.mousePosition;
        }

        private void Update()
        {
            if (Input.mousePosition != this.lastMousePosition || Input.GetMouseButton(0))
            {
                this.lastMousePosition = Input.mousePosition;
                this.restingTime = 0f;
                this.SetHidden(false);
                return;
            }

            this.restingTime += Time.deltaTime;
            if (this.restingTime >= HideAfterSeconds)
                this.SetHidden(true);
        }

        private void OnDisable()
        {
            this.restingTime = 0f;
            this.SetHidden(false);
        }

        private void SetHidden(bool hide)
        {
            if (this.hidden == hide)
                return;
            this.hidden = hide;
            Cursor.SetCursor(hide ? this.hiddenCursor : null, Vector2.zero, CursorMode.Auto);
        }
    }
}
