/*
 * A self-removing message: Show puts it under the object named Canvas at its anchor position and
 * posts OnToastShow, and a coroutine destroys it after duration seconds and posts OnToastHide,
 * which lets ToastManager show the next one. ShowToast only queues text through ToastManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Toast : MonoBehaviour {

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    public void Show(float duration = 1f)
    {
        gameObject.SetActive(true);
        Transform canvas = GameObject.Find("Canvas").GetComponent<Transform>();
        gameObject.transform.SetParent(canvas); 
        RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
        rectTransform.anchoredPosition = new Vector2(0, 0);
        rectTransform.localScale = new Vector3(1, 1, 1);
        // Moves the canvas itself, not the toast, to the end of its own siblings.
        canvas.SetAsLastSibling();  
        NotificationCenter.Instance.Post("OnToastShow");
        StartCoroutine(hide(duration));
    }

    IEnumerator hide(float after)
    {
        yield return new WaitForSeconds(after);
        gameObject.SetActive(false);
        Destroy(gameObject);
        NotificationCenter.Instance.Post("OnToastHide");
    }

    public static void ShowToast(string text, float duration = 1f)
    {
        ToastManager.Instance.EnqueueToast(text, duration);
    }

}
