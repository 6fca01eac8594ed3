/*
 * Plays alpha fades on UI graphics, driven by named AnimationCurves set in the inspector.
 * CreateUIEffect starts a Fade coroutine for an element, or queues the request if a fade on that
 * element is already running. When a fade ends, it releases its element and starts the first
 * queued request for the same element, so fades on one graphic run in order. The handler is found
 * lazily as the scene's instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using UnityEngine.UI;

public enum UIEffectTypes
{
    FadeInOut
}

[System.Serializable]
public class UIFadeTypes
{
    public string name;
    public AnimationCurve curve;
}

public class UIEffectProperties
{
    public MaskableGraphic uiElement;
    public UIEffectTypes effectType;
    /// <summary>
    /// Looked up by name in fadeTypes; with no match, Fade changes nothing and the next queued
    /// effect starts at once.
    /// </summary>
    public string effectCurve;
    /// <summary>
    /// When set, a fade that ends at alpha 0 also deactivates the GameObject of the element's
    /// parent Canvas.
    /// </summary>
    public bool disableCanvas;

    public UIEffectProperties()
    {

    }

    public UIEffectProperties(UIEffectTypes type, MaskableGraphic uiElement, string effectCurve, bool disableCanvas)
    {
        this.effectType = type;
        this.uiElement = uiElement;
        this.effectCurve = effectCurve;
        this.disableCanvas = disableCanvas;
    }
}

public class UIEffectsHandler : MonoBehaviour
{
    #region Variables
    [SerializeField]
    List<UIFadeTypes> fadeTypes;

    List<UIEffectProperties> activeUIElements;
    List<UIEffectProperties> queuedUIElements;
    #endregion

    #region Singleton
    static UIEffectsHandler _instance;
    public static UIEffectsHandler instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType(typeof(UIEffectsHandler)) as UIEffectsHandler;
            return _instance;
        }
    }
    #endregion

    #region Methods
    public void CreateUIEffect(UIEffectTypes type, MaskableGraphic uiElement, string effectCurve, bool disableCanvas)
    {
        if (activeUIElements == null)
            activeUIElements = new List<UIEffectProperties>();
        if (queuedUIElements == null)
            queuedUIElements = new List<UIEffectProperties>();

        UIEffectProperties newEffect = new UIEffectProperties(type, uiElement, effectCurve, disableCanvas);

        // Elements are matched by reference, so a second request for a graphic that is mid-fade
        // waits in queuedUIElements.
        if (activeUIElements.Exists(i=>i.uiElement == newEffect.uiElement))
            queuedUIElements.Add(newEffect);
        else
        {
            switch(newEffect.effectType)
            {
                case UIEffectTypes.FadeInOut:
                    StartCoroutine(Fade(newEffect));
                    break;
            }
        }
    }

    IEnumerator Fade(UIEffectProperties effect)
    {
        activeUIElements.Add(effect);
        UIFadeTypes fadeType = fadeTypes.Find(i => i.name == effect.effectCurve);
        if (fadeType != null)
        {
            float curveTimer = 0.0f;
            effect.uiElement.enabled = true;
            // The time of the curve's last key is the fade length. Time advances by fixedDeltaTime
            // each physics step, so a 1 s curve at 0.02 takes 50 steps.
            while (curveTimer < fadeType.curve.keys[fadeType.curve.length - 1].time)
            {
                // Only alpha is driven; the graphic's RGB is kept.
                effect.uiElement.color = new Color(effect.uiElement.color.r, effect.uiElement.color.g, effect.uiElement.color.b, fadeType.curve.Evaluate(curveTimer));
                curveTimer += Time.fixedDeltaTime;

                yield return new WaitForFixedUpdate();
            }
            // Ends on the curve's last value, which the loop's steps may skip.
            effect.uiElement.color = new Color(effect.uiElement.color.r, effect.uiElement.color.g, effect.uiElement.color.b, fadeType.curve.Evaluate(fadeType.curve.keys[fadeType.curve.length - 1].time));
            // A curve that ends at 0 also disables the graphic, so it stops rendering.
            if(effect.uiElement.color.a <= 0)
            {
                effect.uiElement.enabled = false;
                if (effect.disableCanvas)
                {
                    effect.uiElement.gameObject.GetComponentInParent<Canvas>().gameObject.SetActive(false);
                }
            }
        }
        activeUIElements.Remove(effect);
        // Find returns the earliest queued request for this element, which keeps requests first
        // in, first out.
        var nextEffect = queuedUIElements.Find(i => i.uiElement == effect.uiElement);
        if (nextEffect != null)
        {
            queuedUIElements.Remove(nextEffect);
            switch (nextEffect.effectType)
            {
                case UIEffectTypes.FadeInOut:
                    StartCoroutine(Fade(nextEffect));
                    break;
            }
        }
    }
    #endregion
}
