// Stand-in for UnityEngine's Camera (headless): its settings, and the projection maths of a perspective or
// orthographic camera for WorldToViewportPoint; nothing is rendered.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public sealed partial class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>The projection in use: the one set, else the perspective one from fieldOfView and the clip planes.</summary>
        public Matrix4x4 projectionMatrix
        {
            get => customProjection ?? Perspective();
            set => customProjection = value;
        }

        Matrix4x4? customProjection;

        Matrix4x4 Perspective()
        {
            float f = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            var m = new Matrix4x4();
            m[0, 0] = f / aspect;
            m[1, 1] = f;
            m[2, 2] = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
            m[2, 3] = -2f * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);
            m[3, 2] = -1f;
            return m;
        }

        /// <summary>The width over the height: the one set, else the screen's part the camera covers.</summary>
        public float aspect
        {
            get => customAspect ?? (Screen.height == 0 ? 1f : Screen.width * rect.width / (Screen.height * rect.height));
            set => customAspect = value;
        }

        float? customAspect;

        /// <summary>The point in viewport space (0..1 across the camera's view, z = distance in front).</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = orthographic ? orthographicSize : Math.Abs(local.z) * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float halfWidth = halfHeight * aspect;
            if (halfHeight == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (2f * halfWidth), 0.5f + local.y / (2f * halfHeight), local.z);
        }
    }
}
