/*
 * Holds one pending delayed call: the target object, method name, arguments, absolute due time in
 * Time.time seconds, and a flag that marks it for removal once invoked.
 */
using UnityEngine;

public class MethodData
{
    public string methodName;
    public object methodObject;
    public float time;
    public object[] parameters;
    public bool called;

    public MethodData()
    {
        called = false;
    }

    public MethodData(string methodName, object methodObject, object[] parameters, float time)
    {
        this.methodName = methodName;
        this.methodObject = methodObject;
        this.parameters = parameters;
        this.time = time;
        this.called = false;
    }
}
