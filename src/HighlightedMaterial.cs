/*
 * Per-material settings for HighlightEffect; curveTime is the playback position it advances and
 * wraps.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Metro2
{
    [System.Serializable]
    public class HighlightedMaterial
    {
        public bool isActive;
        public Material material;
        public AnimationCurve alphaCurve;
        public List<GameObject> relatedObjects;

        [HideInInspector]
        public float curveTime;
    }
}
