/*
 * Each frame, writes into a text banner the message chosen by how many x thresholds the real
 * character has reached. Configure stores the character, the banner and both arrays by reference.
 */
using EchoReflection.Characters;
using UnityEngine;

namespace EchoReflection.World
{
    public sealed class LevelHintPresenter : MonoBehaviour
    {
        [SerializeField]
        private RealCharacterController realCharacter;
        [SerializeField]
        private TextMesh banner;
        [SerializeField]
        private float[] xThresholds;
        [SerializeField]
        private string[] messages;

        public void Configure(RealCharacterController configuredRealCharacter, TextMesh configuredBanner, float[] configuredThresholds, string[] configuredMessages)
        {
            realCharacter = configuredRealCharacter;
            banner = configuredBanner;
            xThresholds = configuredThresholds;
            messages = configuredMessages;
        }

        private void Update()
        {
            if (realCharacter == null || banner == null || messages == null || messages.Length == 0)
            {
                return;
            }

            var index = 0;
            if (xThresholds != null)
            {
                // Stops at the first threshold still to the right of the character. With
                // thresholds {5, 12} and x = 8, index ends at 1.
                for (; index < xThresholds.Length; index++)
                {
                    if (realCharacter.transform.position.x < xThresholds[index])
                    {
                        break;
                    }
                }
            }

            // If more thresholds are passed than there are messages, the last message is used:
            // index 2 with two messages shows messages[1].
            banner.text = messages[Mathf.Min(index, messages.Length - 1)];
        }
    }
}
