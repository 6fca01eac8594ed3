/*
 * Runs public methods by name after a delay. AddMethod stores each call with an absolute due time.
 * Each Update then invokes, through reflection, every entry whose due time has passed and drops
 * the entries marked as called. The scene's instance is found lazily by the static accessor.
 */
using UnityEngine;

using System.Reflection;
using System.Collections.Generic;

public class DelayedMethodCaller : MonoBehaviour
{
    List<MethodData> methods;

    static DelayedMethodCaller _instance;
    public static DelayedMethodCaller instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType(typeof(DelayedMethodCaller)) as DelayedMethodCaller;
            return _instance;
        }
    }

    void Start()
    {

    }

    void Update()
    {
        if (methods != null && methods.Count > 0)
        {
            foreach (var item in methods)
            {
                if(item.time < Time.time)
                {
                    CallMethod(item);
                }
            }
            // Entries are removed after the loop, not inside it, because removing from a List
            // while iterating it with foreach throws.
            methods.RemoveAll(i => i.called);
        }
    }

    public void AddMethod(string methodName, object methodObject, object[] parameters, float time)
    {
        if(methods == null)
            methods = new List<MethodData>();
        // A delay of 2 added at Time.time 10 is stored as 12, so it fires on the first Update
        // after 12 seconds.
        methods.Add(new MethodData(methodName, methodObject, parameters, Time.time+time));
    }

    void CallMethod(MethodData method)
    {
        method.methodObject.GetType().GetMethod(method.methodName).Invoke(method.methodObject, method.parameters);
        method.called = true;
    }
}
