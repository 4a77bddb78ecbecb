// Stands in for the speech recognizer behind the Java plug-in com.ralsaro.unity.pocketsphinx_plugin.PocketSphinxPlugin;
// SpeechRecognizer is the host's side of it (Say a phrase into the microphone).
using UnityEngine;

public static class SpeechRecognizer
{
	static string unityObject;
	static string hypothesis;

	public static bool Listening { get; private set; }
	/// <summary>The language model folder of the last runRecognizerSetup.</summary>
	public static string ModelDirectory { get; private set; }

	public static void Reset()
	{
		unityObject = null;
		hypothesis = null;
		Listening = false;
		ModelDirectory = null;
	}

	/// <summary>The user says a phrase: heard only while listening (OnBeginningOfSpeech, OnPartialResult, OnEndOfSpeech next frame).</summary>
	public static void Say(string phrase)
	{
		if (!Listening)
			return;
		EngineHost.Post(() =>
		{
			Send("OnBeginningOfSpeech", "");
			hypothesis = phrase;
			Send("OnPartialResult", phrase);
			Send("OnEndOfSpeech", "");
		});
	}

	static void Send(string method, string arg)
	{
		GameObject go = unityObject == null ? null : GameObject.Find(unityObject);
		if (go)
			go.SendMessage(method, arg);
	}

	static void Post(string method, string arg)
	{
		EngineHost.Post(() => Send(method, arg));
	}

	internal class PocketSphinxJava
	{
		public PocketSphinxJava getInstance() { return this; }
		public void registerUnity(string name) { unityObject = name; }
		public void runRecognizerSetup(string dir) { ModelDirectory = dir; Post("OnSetup", ""); }
		public void startListening() { Listening = true; hypothesis = null; }
		public void stop()
		{
			Listening = false;
			if (hypothesis != null)
				Post("OnResult", hypothesis);
			hypothesis = null;
		}
		public void cancel() { Listening = false; hypothesis = null; }
	}
}
