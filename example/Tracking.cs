// The headset SDK's tracking, which the engine's part does: a tracked controller object follows the
// Daydream controller's orientation each frame (the head follows the `look` command directly).
using UnityEngine;

namespace Metro2.Example
{
    public sealed class TrackedController : MonoBehaviour
    {
        private void Update()
        {
            transform.localRotation = GvrControllerInput.Orientation;
        }
    }
}
