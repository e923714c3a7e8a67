/*
 * Lifts an object above a flat position in its parent's space by a parabolic arc based on its
 * horizontal distance from the main camera. This makes text appear to sit on a curved surface that
 * moves with the view. ExecuteAlways makes LateUpdate reapply the curve in the editor as well as
 * in play.
 */
using UnityEngine;

namespace EchoReflection.Presentation
{
    /// <summary>
    /// Keeps authored text on the curved sample taken at its original flat
    /// position, so embedded/overlapping text shares the same surface.
    /// </summary>
    [ExecuteAlways]
    public sealed class PlanetCurveTextAnchor : MonoBehaviour
    {
        [SerializeField] private Vector3 flatLocalPosition;
        [SerializeField] private float curveAmount = 0.78f;
        [SerializeField] private float curveHalfWidth = 16f;

        public void Configure(Vector3 localPosition, float amount, float halfWidth)
        {
            flatLocalPosition = localPosition;
            curveAmount = amount;
            curveHalfWidth = Mathf.Max(0.01f, halfWidth);
            ApplyCurve();
        }

        private void LateUpdate()
        {
            ApplyCurve();
        }

        private void ApplyCurve()
        {
            // flatLocalPosition is in the parent's space, so nothing is done without a parent.
            if (transform.parent == null)
            {
                return;
            }

            float focusX = Camera.main == null ? 0f : Camera.main.transform.position.x;
            Vector3 worldFlatPosition = transform.parent.TransformPoint(flatLocalPosition);
            float normalizedX = Mathf.Clamp((worldFlatPosition.x - focusX) / curveHalfWidth, -1f, 1f);
            // The arc equals curveAmount at the camera's x and falls to zero at curveHalfWidth
            // away or beyond. With a half-width of 16 and an offset of 8, normalizedX 0.5 gives
            // 0.78 × 0.75 = 0.585.
            float arc = curveAmount * (1f - normalizedX * normalizedX);
            transform.localPosition = flatLocalPosition + Vector3.up * arc;
        }
    }
}
