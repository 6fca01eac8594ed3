// Stand-in for the Standard Assets image effect UnityStandardAssets.ImageEffects.ScreenOverlay: own
// code written from the callers in src/, not the package. It holds the overlay texture and its
// intensity; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ScreenOverlay : MonoBehaviour
    {
        public float intensity = 1.0f;
        public Texture2D texture;
    }
}
