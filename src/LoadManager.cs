/*
 * Loads the app's scenes and remembers the ones it leaves, so Back returns to the previous one.
 * It lives on an object kept across scenes; Instance creates it when there is none.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadManager : MonoBehaviour
{
	public static LoadManager instance;
	public static LoadManager Instance
	{
		get
		{
			if (!instance)
			{
				new GameObject("LoadManager").AddComponent<LoadManager>();
			}
			return instance;
		}
	}

	private Stack<string> history = new Stack<string>();

	void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	public void LoadSceneSync(string name)
	{
		history.Push(SceneManager.GetActiveScene().name);
		SceneManager.LoadScene(name);
	}

	public void LoadScene(string name)
	{
		history.Push(SceneManager.GetActiveScene().name);
		SceneManager.LoadSceneAsync(name);
	}

	public void Back(bool async)
	{
		if (history.Count == 0)
		{
			return;
		}
		string name = history.Pop();
		if (async)
		{
			SceneManager.LoadSceneAsync(name);
		}
		else
		{
			SceneManager.LoadScene(name);
		}
	}
}
