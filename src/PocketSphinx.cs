/*
 * Wraps an Android PocketSphinx speech recognition plugin as a lazily created singleton that
 * survives scene loads. The Instance getter builds the GameObject, fetches the Java plugin
 * instance and registers the object's name with it. Setup, StartListening, Stop and Cancel then
 * call into the plugin, and the plugin's callbacks arrive at the public On methods, which re-raise
 * them as UnityEvents.
 */
using UnityEngine;
using UnityEngine.Events;

public class PocketSphinx : MonoBehaviour
{

	[System.Serializable]
	public class OnSetupEvent : UnityEvent { }
	[System.Serializable]
	public class OnBeginningOfSpeechEvent : UnityEvent { }
	[System.Serializable]
	public class OnEndOfSpeechEvent : UnityEvent { }
	[System.Serializable]
	public class OnPartialResultEvent : UnityEvent<string> { }
	[System.Serializable]
	public class OnResultEvent : UnityEvent<string> { }
	[System.Serializable]
	public class OnErrorEvent : UnityEvent { }
	[System.Serializable]
	public class OnTimeoutEvent : UnityEvent { }

	public bool isRecognizing = false;

	private static PocketSphinx instance;
	public OnSetupEvent onSetup = new OnSetupEvent();
	public OnBeginningOfSpeechEvent onBeginningOfSpeech = new OnBeginningOfSpeechEvent();
	public OnEndOfSpeechEvent onEndOfSpeech = new OnEndOfSpeechEvent();
	public OnPartialResultEvent onParticalResult = new OnPartialResultEvent();
	public OnResultEvent onResult = new OnResultEvent();
	public OnErrorEvent onError = new OnErrorEvent();
	public OnTimeoutEvent onTimeout = new OnTimeoutEvent();

	/// <summary>
	/// Assigned only inside the Instance getter, so that getter must run before Setup or any
	/// listening method is called.
	/// </summary>
	private static AndroidJavaObject bridge = null;

	private void sphinx_runRecognizerSetup(string lmDir)
	{
		bridge.Call("runRecognizerSetup", lmDir);
	}

	private void sphinx_startListening()
	{
		bridge.Call("startListening");
	}

	private void sphinx_stop()
	{
		bridge.Call("stop");
	}

	private void sphinx_cancel()
	{
		bridge.Call("cancel");
	}

	//-----------------Static methods------------------	
	public static PocketSphinx Instance
	{
		get
		{
			// Unity's overloaded bool test treats a destroyed component as missing, so a new
			// object is built and registered again if the old one was destroyed.
			if (!instance)
			{

				GameObject pocketSphinxObject = new GameObject("PocketSphinxObject");
				instance = pocketSphinxObject.AddComponent(typeof(PocketSphinx)) as PocketSphinx;
				DontDestroyOnLoad(pocketSphinxObject);

				AndroidJavaClass pocketSphinxCls = new AndroidJavaClass("com.ralsaro.unity.pocketsphinx_plugin.PocketSphinxPlugin");
				bridge = pocketSphinxCls.CallStatic<AndroidJavaObject>("getInstance");
				// The registered name is always "PocketSphinxObject", the name given to the
				// GameObject built just above.
				bridge.Call("registerUnity", pocketSphinxObject.name);

			}

			return instance;
		}

	}

	public void Setup(string lmDir)
	{
		sphinx_runRecognizerSetup(lmDir);
	}

	public void StartListening()
	{
		// isRecognizing records only what was requested; none of the callbacks, including
		// OnResult, OnError and OnTimeout, clear it.
		isRecognizing = true;
		sphinx_startListening();
	}

	public void Stop()
	{
		isRecognizing = false;
		sphinx_stop();
	}

	public void Cancel()
	{
		isRecognizing = false;
		sphinx_cancel();
	}


	public void OnBeginningOfSpeech()
	{
		if (onBeginningOfSpeech != null)
		{
			onBeginningOfSpeech.Invoke();
		}
	}

	public void OnEndOfSpeech()
	{
		if (onEndOfSpeech != null)
		{
			onEndOfSpeech.Invoke();
		}

	}

	public void OnPartialResult(string hypothesis)
	{
		if (onParticalResult != null)
		{
			onParticalResult.Invoke(hypothesis);
		}
	}

	public void OnResult(string hypothesis)
	{
		if (onResult != null)
		{
			onResult.Invoke(hypothesis);
		}
	}

	public void OnError()
	{
		if (onError != null)
		{
			onError.Invoke();
		}
	}

	public void OnTimeout()
	{
		if (onTimeout != null)
		{
			onTimeout.Invoke();
		}

	}

	public void OnSetup()
	{
		Debug.Log("OnSetup");
		if (onSetup != null)
		{
			onSetup.Invoke();
		}
	}



}
