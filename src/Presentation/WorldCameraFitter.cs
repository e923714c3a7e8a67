/*
 * Keeps an orthographic camera's size large enough to show a worldWidth by worldHeight area plus
 * padding at the current aspect ratio. The size is recomputed in Awake, OnValidate, Configure and
 * every LateUpdate, so window resizes are followed. Perspective cameras are left alone.
 */
using UnityEngine;

namespace EchoReflection.Presentation
{
    /// <summary>
    /// Sizes an orthographic camera so the configured world area always fits
    /// the screen, whatever its aspect ratio.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public sealed class WorldCameraFitter : MonoBehaviour
    {
        [SerializeField, Min(1f)] private float worldWidth = 18f;
        [SerializeField, Min(1f)] private float worldHeight = 17f;
        [SerializeField, Min(0f)] private float padding = 0.5f;

        private Camera targetCamera;

        private void Awake()
        {
            targetCamera = GetComponent<Camera>();
            Fit();
        }

        private void OnValidate()
        {
            targetCamera = GetComponent<Camera>();
            Fit();
        }

        private void LateUpdate()
        {
            Fit();
        }

        public void Configure(float width, float height, float configuredPadding)
        {
            worldWidth = Mathf.Max(1f, width);
            worldHeight = Mathf.Max(1f, height);
            padding = Mathf.Max(0f, configuredPadding);
            targetCamera = GetComponent<Camera>();
            Fit();
        }

        private void Fit()
        {
            if (targetCamera == null || !targetCamera.orthographic)
            {
                return;
            }

            float aspect = Mathf.Max(0.01f, targetCamera.aspect);
            float halfHeight = worldHeight * 0.5f;
            // Orthographic size is half the visible height, so the width requirement is converted
            // through the aspect ratio and the larger value wins. An 18×17 area at 16:9 gives
            // max(8.5, 5.06) + 0.5 = 9.0, and at 1:1 it gives max(8.5, 9) + 0.5 = 9.5.
            float halfHeightForWidth = worldWidth * 0.5f / aspect;
            targetCamera.orthographicSize = Mathf.Max(halfHeight, halfHeightForWidth) + padding;
        }
    }
}
