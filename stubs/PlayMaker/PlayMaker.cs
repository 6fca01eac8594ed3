// Stand-in for the PlayMaker plug-in (HutongGames.PlayMaker, PlayMakerFSM and three of its own
// actions in HutongGames.PlayMaker.Actions): own code written from the callers in src/ and the
// example, not the plug-in. There is no FSM editor or graph here: the scene's FSM is the host's
// part. Its scene builder says what each event does (PlayMakerFSM.On) and runs the actions of a
// state (PlayMakerFSM.RunState / ExitState).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        public Fsm Fsm { get; set; }

        /// <summary>True once the action called Finish in the state now running.</summary>
        public bool Finished { get; private set; }

        public void Finish()
        {
            Finished = true;
        }

        public virtual void Reset()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnExit()
        {
        }

        internal void Enter(Fsm fsm)
        {
            Fsm = fsm;
            Finished = false;
            FillUnsetVariables();
            OnEnter();
        }

        // As the FSM's serializer leaves them: a variable field left null is an unset ("None")
        // variable, an owner field left null means the owner. Event fields stay null.
        private void FillUnsetVariables()
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = GetType(); t != null && t != typeof(FsmStateAction); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(flags | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(this) != null)
                        continue;
                    if (typeof(NamedVariable).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                    {
                        NamedVariable variable = (NamedVariable)Activator.CreateInstance(field.FieldType);
                        variable.IsNone = true;
                        field.SetValue(this, variable);
                    }
                    else if (field.FieldType == typeof(FsmOwnerDefault))
                    {
                        field.SetValue(this, new FsmOwnerDefault());
                    }
                }
            }
        }
    }

    public class Fsm
    {
        private readonly Dictionary<string, Action> handlers = new Dictionary<string, Action>();
        private FsmStateAction[] stateActions;
        private int stateNumber;
        private int enteredFrame;
        private bool finishedSent;

        internal Fsm(PlayMakerFSM owner)
        {
            Owner = owner;
            Variables = new FsmVariables();
        }

        public PlayMakerFSM Owner { get; private set; }

        public GameObject GameObject
        {
            get { return Owner != null ? Owner.gameObject : null; }
        }

        public FsmVariables Variables { get; private set; }

        /// <summary>Raises the event on this FSM; a null event does nothing.</summary>
        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null)
                Raise(fsmEvent.Name);
        }

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault != null && ownerDefault.OwnerOption == OwnerDefaultOption.SpecifyGameObject)
                return ownerDefault.GameObject != null ? ownerDefault.GameObject.Value : null;
            return GameObject;
        }

        internal void On(string eventName, Action handler)
        {
            Action existing;
            handlers.TryGetValue(eventName, out existing);
            handlers[eventName] = existing + handler;
        }

        internal void Raise(string eventName)
        {
            EngineHost.Report("fsm", Owner, eventName);
            Action handler;
            if (handlers.TryGetValue(eventName, out handler) && handler != null)
                handler();
        }

        internal bool StateRunning
        {
            get { return stateActions != null; }
        }

        internal void RunState(FsmStateAction[] actions)
        {
            ExitState();
            int number = ++stateNumber;
            stateActions = actions ?? new FsmStateAction[0];
            enteredFrame = EngineHost.frameCount;
            finishedSent = false;
            foreach (FsmStateAction action in stateActions)
            {
                action.Enter(this);
                if (number != stateNumber)
                    return;
            }
            CheckFinished(number);
        }

        // OnUpdate runs from the frame after the state was entered.
        internal void UpdateState()
        {
            if (stateActions == null || enteredFrame == EngineHost.frameCount)
                return;
            int number = stateNumber;
            foreach (FsmStateAction action in stateActions)
            {
                if (!action.Finished)
                    action.OnUpdate();
                if (number != stateNumber)
                    return;
            }
            CheckFinished(number);
        }

        internal void ExitState()
        {
            if (stateActions == null)
                return;
            FsmStateAction[] leaving = stateActions;
            stateActions = null;
            stateNumber++;
            foreach (FsmStateAction action in leaving)
                action.OnExit();
        }

        // When every action of a state has finished, the state sends FINISHED once.
        private void CheckFinished(int number)
        {
            if (finishedSent || stateActions == null || stateActions.Length == 0)
                return;
            foreach (FsmStateAction action in stateActions)
            {
                if (!action.Finished)
                    return;
            }
            finishedSent = true;
            if (number == stateNumber)
                Raise(FsmEvent.Finished.Name);
        }
    }

    public class FsmEvent
    {
        public static readonly FsmEvent Finished = new FsmEvent("FINISHED");

        public FsmEvent(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public abstract class NamedVariable
    {
        public string Name { get; set; }

        /// <summary>True for a variable field left unset ("None").</summary>
        public bool IsNone { get; set; }
    }

    public class FsmString : NamedVariable
    {
        public string Value { get; set; }

        public static implicit operator FsmString(string value)
        {
            return new FsmString { Value = value };
        }
    }

    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }

        public static implicit operator FsmBool(bool value)
        {
            return new FsmBool { Value = value };
        }
    }

    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }

        public static implicit operator FsmFloat(float value)
        {
            return new FsmFloat { Value = value };
        }
    }

    public class FsmGameObject : NamedVariable
    {
        public GameObject Value { get; set; }

        public static implicit operator FsmGameObject(GameObject value)
        {
            return new FsmGameObject { Value = value };
        }
    }

    public class FsmEnum : NamedVariable
    {
        public Enum Value { get; set; }

        public static implicit operator FsmEnum(Enum value)
        {
            return new FsmEnum { Value = value };
        }
    }

    public class FsmTexture : NamedVariable
    {
        public Texture Value { get; set; }

        public static implicit operator FsmTexture(Texture value)
        {
            return new FsmTexture { Value = value };
        }
    }

    public enum OwnerDefaultOption
    {
        UseOwner,
        SpecifyGameObject
    }

    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption { get; set; }
        public FsmGameObject GameObject { get; set; }

        /// <summary>Names a GameObject instead of the FSM's owner.</summary>
        public static implicit operator FsmOwnerDefault(GameObject value)
        {
            return new FsmOwnerDefault
            {
                OwnerOption = OwnerDefaultOption.SpecifyGameObject,
                GameObject = new FsmGameObject { Value = value }
            };
        }
    }

    public class FsmVariables
    {
        private readonly List<NamedVariable> variables = new List<NamedVariable>();

        public FsmString FindFsmString(string name)
        {
            return Find<FsmString>(name);
        }

        /// <summary>Host side: declares a named variable of the scene's FSM (replacing one of the
        /// same name and type) and returns it, so actions can share it.</summary>
        public T Add<T>(T variable) where T : NamedVariable
        {
            variables.RemoveAll(v => v.Name == variable.Name && v is T);
            variables.Add(variable);
            return variable;
        }

        /// <summary>Host side: the named variable of that type, or null.</summary>
        public T Find<T>(string name) where T : NamedVariable
        {
            foreach (NamedVariable v in variables)
            {
                if (v.Name == name && v is T found)
                    return found;
            }
            return null;
        }
    }

    public enum UIHint
    {
        ScriptComponent
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category)
        {
            Category = category;
        }

        public string Category { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckForComponentAttribute : Attribute
    {
        public CheckForComponentAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UIHintAttribute : Attribute
    {
        public UIHintAttribute(UIHint hint)
        {
            Hint = hint;
        }

        public UIHint Hint { get; private set; }
    }

    public static class ReflectionUtils
    {
        /// <summary>Finds a type by full or simple name in the loaded assemblies; null if none.</summary>
        public static Type GetGlobalType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                Type type = assembly.GetType(typeName);
                if (type != null)
                    return type;
            }
            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    if (type != null && type.Name == typeName)
                        return type;
                }
            }
            return null;
        }
    }
}

/// <summary>A PlayMaker FSM on a GameObject. What its events do and which actions its states run
/// are the host's part (the members marked host side).</summary>
public class PlayMakerFSM : MonoBehaviour
{
    private readonly HutongGames.PlayMaker.Fsm fsm;
    private HutongGames.PlayMaker.FsmStateAction[] startState;
    private bool fsmStarted;

    public PlayMakerFSM()
    {
        fsm = new HutongGames.PlayMaker.Fsm(this);
    }

    public HutongGames.PlayMaker.Fsm Fsm
    {
        get { return fsm; }
    }

    public HutongGames.PlayMaker.FsmVariables FsmVariables
    {
        get { return fsm.Variables; }
    }

    public void SendEvent(string eventName)
    {
        fsm.Raise(eventName);
    }

    /// <summary>Host side: adds what the FSM does when the named event is raised (by SendEvent or
    /// by an action's Fsm.Event).</summary>
    public void On(string eventName, System.Action handler)
    {
        fsm.On(eventName, handler);
    }

    /// <summary>Host side: leaves the running state (if any) and enters one running these actions:
    /// OnEnter now, then OnUpdate once a frame (in this component's Update, from the next frame on)
    /// for each unfinished action, until ExitState or the next RunState. When all have finished, the FSM raises
    /// "FINISHED" once. Called before the FSM has started (e.g. by the scene builder), it sets the
    /// start state, entered when the component starts.</summary>
    public void RunState(params HutongGames.PlayMaker.FsmStateAction[] actions)
    {
        if (fsmStarted)
            fsm.RunState(actions);
        else
            startState = actions;
    }

    /// <summary>Host side: leaves the running state, calling each action's OnExit.</summary>
    public void ExitState()
    {
        startState = null;
        fsm.ExitState();
    }

    /// <summary>Host side: whether a state is running.</summary>
    public bool StateRunning
    {
        get { return fsm.StateRunning; }
    }

    private void Start()
    {
        fsmStarted = true;
        if (startState != null)
        {
            HutongGames.PlayMaker.FsmStateAction[] actions = startState;
            startState = null;
            fsm.RunState(actions);
        }
    }

    private void Update()
    {
        fsm.UpdateState();
    }
}

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>PlayMaker's Get Main Camera: stores the main camera's object in a variable.</summary>
    public sealed class GetMainCameraAction : FsmStateAction
    {
        public FsmGameObject storeGameObject;

        public override void OnEnter()
        {
            storeGameObject.Value = Camera.main != null ? Camera.main.gameObject : null;
            Finish();
        }
    }

    /// <summary>PlayMaker's Float Interpolate: moves a float variable linearly to a value over a
    /// time, then (the frame after, so that actions reading it see the last value) sends its event.</summary>
    public sealed class FloatInterpolateAction : FsmStateAction
    {
        public FsmFloat fromFloat;
        public FsmFloat toFloat;
        public FsmFloat storeResult;
        public float time;
        public FsmEvent finishEvent;
        private float elapsed;
        private bool done;

        public override void OnEnter()
        {
            elapsed = 0f;
            done = false;
            storeResult.Value = fromFloat.Value;
        }

        public override void OnUpdate()
        {
            if (done)
            {
                Finish();
                Fsm.Event(finishEvent);
                return;
            }
            elapsed += Time.deltaTime;
            storeResult.Value = Mathf.Lerp(fromFloat.Value, toFloat.Value, time > 0f ? elapsed / time : 1f);
            done = elapsed >= time;
        }
    }

    /// <summary>PlayMaker's Call Method (with a Bool Test on its result): calls a method of a scene
    /// component once (interval below 0), or again at an interval (0: every frame) until it returns
    /// true, then sends the event.</summary>
    public sealed class CallMethodAction : FsmStateAction
    {
        public System.Func<bool> method;
        public float interval;
        public FsmEvent trueEvent;
        private float next;

        public override void OnEnter()
        {
            Call();
        }

        public override void OnUpdate()
        {
            if (Time.time >= next)
                Call();
        }

        private void Call()
        {
            next = Time.time + interval;
            bool result = method();
            if (interval < 0f || result)
                Finish();
            if (result)
                Fsm.Event(trueEvent);
        }
    }
}
