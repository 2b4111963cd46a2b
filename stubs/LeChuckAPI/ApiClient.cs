// Stand-in for the portal SDK's API client so that the game's scripts run without it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LeChuckAPI.Api;

// Answers as the service does for a guest in an external session; grants nothing.
public class ApiClient
{
	bool ready;
	public bool getDemoUserInSimulationMode = true, debug, debugMethodCalls;
	public Info apiInfo = new Info { isInternal = false, unityApiVersion = "1.0" };
	public User currentUser = new User { isGuest = true, uid = "guest", level = 0, avatarBig = "" };

	// Every stat sent, in order.
	public readonly List<StatPut> stats = new List<StatPut>();

	public void onReady(Action<bool, Info, User> callback)
	{
		ready = true;
		callback(true, apiInfo, currentUser);
	}

	public bool isReady() => ready;

	[Obsolete("Stand-in of a deprecated SDK call.")]
	public void putStat(Action<StatPut> callback, string stat, int value, bool flag)
	{
		StatPut put = new StatPut { stat = stat, value = value };
		stats.Add(put);
		callback?.Invoke(put);
	}

	public void login() => Debug.Log("LeChuck login");
}
