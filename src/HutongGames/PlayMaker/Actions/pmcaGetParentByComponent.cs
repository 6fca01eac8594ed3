/*
 * PlayMaker action that looks up a component type by its name on the target GameObject and its
 * ancestors. It stores the GameObject that carries the component in result. It runs once when the
 * state is entered and then finishes, or it repeats every frame while everyFrame is set.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Fennorex")]
    public class pmcaGetParentByComponent : FsmStateAction
    {
        [Tooltip("The GameObject that owns the component.")]
        public FsmOwnerDefault gameObject;

        [UIHint(UIHint.ScriptComponent)]
        public FsmString componentType;

        public FsmGameObject result;

        [Tooltip("Repeat every frame.")]
        public bool everyFrame;

        public override void Reset()
        {
            gameObject = null;
            componentType = null;
            everyFrame = false;
            result = null;
        }

        public override void OnEnter()
        {
            DoGetComponent();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoGetComponent();
        }

        void DoGetComponent()
        {
            var go = Fsm.GetOwnerDefaultTarget(gameObject);

            // With no target or no component name, result keeps its previous value.
            if (go == null)
            {
                return;
            }

            if (componentType.IsNone)
            {
                return;
            }

            // GetComponentInParent checks the object itself first and then climbs its parents; if
            // nothing matches, result is set to null.
            var component = go.GetComponentInParent(ReflectionUtils.GetGlobalType(componentType.Value));
            result.Value = component != null ? component.gameObject : null;
        }
    }
}
