/*
 * Stores one call in serializable fields and runs it against a target GameObject. Invoke either
 * fires a UnityEvent plus each uid-matching entry on the target's Tweener, or resolves a named
 * method on the stored type by reflection and calls it with the stored arguments. Either way a
 * node runs once until finished is cleared.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
 
[Serializable]
 public class EventNode
{ 
	 
	public System.Type SerializedType
	{
		get
		{
 
			string[] splits = type.Split('.');
			// Type.GetType needs an assembly qualifier for UnityEngine types, so
			// "UnityEngine.Transform" becomes "UnityEngine.Transform,UnityEngine"; other names get
			// none.
			return Type.GetType(type + (splits[0] == "UnityEngine" ? ",UnityEngine" : string.Empty));
		}
		set
		{
			type = value.ToString();
		}
	}
 
	public static System.Type GetType(string name)
	{
		string[] splits = name.Split('.');
		return Type.GetType(name + (splits[0] == "UnityEngine" ? ",UnityEngine" : string.Empty));
	}

	public string unityEventUid = string.Empty;
	public bool isUnityEvent;
    [System.Serializable]
    public class UnityEvents:UnityEngine.Events.UnityEvent { }
    public UnityEvents unityEvents = new UnityEvents();
	public string method;
	public List<MethodArgument> arguments;
	public float time = 3;
	[SerializeField] private string type;
 
 
	private bool cached;
	private MethodInfo methodInfo;
	private object[] args;
	private Component component;
	[NonSerialized] public bool finished;
 
	public void Invoke(GameObject target)
	{
		if (finished) { return; }
 
		if (isUnityEvent)
		{
 			unityEvents.Invoke();
 
			if (unityEventUid != null && unityEventUid.Length > 0)
			{
				var tweener = target.GetComponent<Tweener>();
 
				foreach (var evt in tweener.unityEvents)
				{
					if (evt.uid == unityEventUid) { evt.unityEvent.Invoke(); }
				}
			}
 
			finished = true;
			return;
		}
 
		if (!cached && target != null)
		{
			var argTypes = new List<System.Type>();
			var argObjs = new List<object>();
 
			foreach (var arg in arguments)
			{
				argTypes.Add(arg.SerializedType);
				argObjs.Add(arg.Get());
			}
 
			args = argObjs.ToArray();
			// The argument types pick the overload.
			methodInfo = SerializedType.GetMethod(method, argTypes.ToArray());
 
 
			// Non-Component types leave component null, so the method is invoked without an
			// instance.
			if (SerializedType == typeof(Component) || SerializedType.IsSubclassOf(typeof(Component)))
			{
				component = target.GetComponent(SerializedType);
			}
		}
 
        try
        {
            methodInfo.Invoke(component, args);
        }
        catch { }

		finished = true;	
	}
}
