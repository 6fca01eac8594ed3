/*
 * Each frame, for each HighlightedMaterial, checks whether any of its related objects is active in
 * the hierarchy. If one is, it drives the material's alpha along alphaCurve, looping; otherwise it
 * only clears isActive. The alpha and curveTime are left as they were, so a later activation
 * resumes from there. The Material is modified directly, so every renderer sharing it is affected.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Metro2
{
    public class HighlightEffect : MonoBehaviour
    {
        public List<HighlightedMaterial> highlightedMaterials;

        void Update()
        {
            foreach (HighlightedMaterial hm in highlightedMaterials)
            {
                if (IsActiveObject(hm))
                {
                    hm.isActive = true;
                    hm.material.color = new Color(hm.material.color.r, hm.material.color.g, hm.material.color.b, hm.alphaCurve.Evaluate(hm.curveTime));
                    hm.curveTime += Time.deltaTime;
                    // Wraps to the start once past the last key; with a last key at 1.5 s,
                    // playback restarts after just over 1.5 s.
                    if (hm.curveTime > hm.alphaCurve.keys[hm.alphaCurve.length - 1].time)
                    {
                        hm.curveTime = 0f;
                    }
                }
                else
                {
                    hm.isActive = false;
                }
            }
        }

        private bool IsActiveObject(HighlightedMaterial hm)
        {
            foreach (GameObject go in hm.relatedObjects)
            {
                // Null entries are skipped rather than counted as inactive objects that stop the
                // search.
                if (go != null && go.activeInHierarchy)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
