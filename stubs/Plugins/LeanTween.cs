// Stands in for the LeanTween tweening plug-in: textColor fades a Text to a colour over a time, frame by frame.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LeanTween : MonoBehaviour
{
	class Tween { public Color from, to; public float time, elapsed; }

	static LeanTween runner;
	readonly Dictionary<Text, Tween> tweens = new Dictionary<Text, Tween>();

	/// <summary>A new tween of the same Text replaces the running one, starting from the current colour.</summary>
	public static void textColor(RectTransform rectTransform, Color to, float time)
	{
		if (!runner)
		{
			GameObject go = new GameObject("LeanTween");
			DontDestroyOnLoad(go);
			runner = go.AddComponent<LeanTween>();
		}
		Text text = rectTransform.GetComponent<Text>();
		runner.tweens[text] = new Tween { from = text.color, to = to, time = time };
	}

	void Update()
	{
		foreach (KeyValuePair<Text, Tween> pair in tweens.ToList())
		{
			Tween t = pair.Value;
			t.elapsed += Time.deltaTime;
			float k = t.time > 0 ? t.elapsed / t.time : 1f;
			if (pair.Key)
				pair.Key.color = new Color(Mathf.Lerp(t.from.r, t.to.r, k), Mathf.Lerp(t.from.g, t.to.g, k), Mathf.Lerp(t.from.b, t.to.b, k), Mathf.Lerp(t.from.a, t.to.a, k));
			if (k >= 1f || !pair.Key)
				tweens.Remove(pair.Key);
		}
	}
}
