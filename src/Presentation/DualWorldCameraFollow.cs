using UnityEngine;

namespace EchoReflection.Presentation
{
    /// <summary>
    /// Keeps the camera midway between the real self and its echo, so that with WorldCameraFitter
    /// sizing the view both worlds stay in sight. The camera keeps its own z.
    /// </summary>
    public sealed class DualWorldCameraFollow : MonoBehaviour
    {
        [SerializeField] private Transform realTarget;
        [SerializeField] private Transform echoTarget;
        [SerializeField, Min(0f)] private float followRate = 5f;

        public void Configure(Transform configuredRealTarget, Transform configuredEchoTarget)
        {
            realTarget = configuredRealTarget;
            echoTarget = configuredEchoTarget;
        }

        /// <summary>Moves straight to the midpoint, for a freshly loaded level.</summary>
        public void SnapToTargets()
        {
            if (realTarget != null && echoTarget != null)
                transform.position = Midpoint();
        }

        private void LateUpdate()
        {
            if (realTarget == null || echoTarget == null)
                return;

            // Covers this share of the remaining distance each frame: 5 × 1/60 s closes about 8%.
            transform.position += (Midpoint() - transform.position) * Mathf.Clamp01(followRate * Time.deltaTime);
        }

        private Vector3 Midpoint()
        {
            Vector3 real = realTarget.position;
            Vector3 echo = echoTarget.position;
            return new Vector3((real.x + echo.x) * 0.5f, (real.y + echo.y) * 0.5f, transform.position.z);
        }
    }
}
