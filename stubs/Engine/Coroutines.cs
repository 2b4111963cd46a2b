// Stand-in for the Unity engine (coroutines and what they wait on) so the game's scripts run without it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine;

public class YieldInstruction
{
}

public sealed class Coroutine : YieldInstruction
{
	internal MonoBehaviour owner;
	internal string methodName;
	internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
	internal object wait;
	internal int frame;
	internal double until;
	internal bool done;

	// Runs to the next yield; a yielded IEnumerator runs nested.
	internal void Step()
	{
		while (!done)
		{
			var top = stack.Peek();
			try
			{
				if (!top.MoveNext())
				{
					stack.Pop();
					done = stack.Count == 0;
					continue;
				}
			}
			catch (Exception e)
			{
				EngineHost.Exception(e);
				done = true;
				return;
			}
			wait = top.Current;
			if (wait is IEnumerator inner && !(wait is CustomYieldInstruction))
			{
				stack.Push(inner);
				continue;
			}
			frame = EngineHost.frame;
			if (wait is WaitForSeconds w) until = Time.now + w.seconds;
			return;
		}
	}
}

public abstract class CustomYieldInstruction : IEnumerator
{
	public abstract bool keepWaiting { get; }
	public object Current => null;
	public bool MoveNext() => keepWaiting;
	public void Reset()
	{
	}
}

// Scaled time.
public sealed class WaitForSeconds : YieldInstruction
{
	internal readonly float seconds;

	public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class WaitForSecondsRealtime : CustomYieldInstruction
{
	readonly double until;

	public WaitForSecondsRealtime(float time) => until = Time.real + time;
	public override bool keepWaiting => Time.real < until - 1e-6;
}

public sealed class WaitForFixedUpdate : YieldInstruction
{
}

public sealed class WaitForEndOfFrame : YieldInstruction
{
}

// A real HTTP GET; the frame that checks it waits for the answer (5 s at most), so runs stay repeatable.
public class WWW : CustomYieldInstruction
{
	static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
	readonly Task task;
	byte[] bytes;
	string failure;

	public WWW(string url)
	{
		task = Task.Run(async () =>
		{
			try
			{
				bytes = await http.GetByteArrayAsync(url);
			}
			catch (Exception e)
			{
				failure = string.IsNullOrEmpty(e.Message) ? e.GetType().Name : e.Message;
			}
		});
	}

	public override bool keepWaiting
	{
		get
		{
			task.Wait();
			return false;
		}
	}

	public string error => task.IsCompleted ? failure : null;

	// The size comes from a PNG header; anything else gives the engine's 8x8 placeholder.
	public Texture2D texture
	{
		get
		{
			task.Wait();
			var b = bytes;
			if (b == null || b.Length < 24 || b[1] != 'P' || b[2] != 'N' || b[3] != 'G') return new Texture2D(8, 8);
			return new Texture2D(b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]);
		}
	}
}
