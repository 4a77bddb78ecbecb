/*
 * Runs work off the main thread and hands results back to it: RunInNewThread starts a background
 * thread, RunInMainThread queues an action that the Looper object (made on first use from the main
 * thread, kept across scenes) runs in its next Update.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class Looper : MonoBehaviour
{
	private static Looper instance;
	private static Queue<Action> actions = new Queue<Action>();

	public static void RunInNewThread(Action action)
	{
		if (!instance)
		{
			GameObject looperObject = new GameObject("Looper");
			instance = looperObject.AddComponent<Looper>();
			DontDestroyOnLoad(looperObject);
		}
		Thread thread = new Thread(() => action());
		thread.IsBackground = true;
		thread.Start();
	}

	public static void RunInMainThread(Action action)
	{
		lock (actions)
		{
			actions.Enqueue(action);
		}
	}

	void Update()
	{
		while (true)
		{
			Action action;
			lock (actions)
			{
				if (actions.Count == 0)
				{
					return;
				}
				action = actions.Dequeue();
			}
			action();
		}
	}
}
