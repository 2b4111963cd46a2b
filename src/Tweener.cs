using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Named UnityEvents of an object, fired by uid from an EventNode.
/// </summary>
public class Tweener : MonoBehaviour
{
	[System.Serializable]
	public class NamedUnityEvent
	{
		public string uid;
		public UnityEvent unityEvent = new UnityEvent();
	}

	public List<NamedUnityEvent> unityEvents = new List<NamedUnityEvent>();
}
