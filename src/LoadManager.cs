/*
 * Loads the app's scenes and remembers the scene left on every scene change (its own loads and
 * Application.LoadLevel alike, but not its own Back), so Back returns to the previous one.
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
	private string current;
	private bool goingBack;

	void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
		current = SceneManager.GetActiveScene().name;
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (!goingBack)
		{
			history.Push(current);
		}
		goingBack = false;
		current = scene.name;
	}

	public void LoadSceneSync(string name)
	{
		SceneManager.LoadScene(name);
	}

	public void LoadScene(string name)
	{
		SceneManager.LoadSceneAsync(name);
	}

	public void Back(bool async)
	{
		if (history.Count == 0)
		{
			return;
		}
		string name = history.Pop();
		goingBack = true;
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
