/*
 * Moves a UI Image along the path drawn in a UILineRenderer. When the line renderer reports the
 * path ended, the points are made denser by midpoint insertion pointScale times. A coroutine then
 * steps the image's anchoredPosition through the points and raises the start, per-point and end
 * events. A new path start stops a running move. Paths with fewer than four points are not
 * animated; they only raise the end event. The image's alpha is 0 except while it moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MoveOnPath : MonoBehaviour {

    private Image image;

    [System.Serializable]
    public class OnMoveStarted : UnityEvent { }
    public OnMoveStarted onMoveStarted;

    [System.Serializable]
    public class OnMoveUpdate : UnityEvent<Vector2> { }
    public OnMoveUpdate onMoveUpdate;

    [System.Serializable]
    public class OnMoveEnded : UnityEvent { }
    public OnMoveEnded onMoveEnded;

    public UILineRenderer lineRender;
    public Coroutine moveCoroutine;

    public float moveInterval = 0.05f;
    /// <summary>
    /// Number of midpoint passes; each pass turns n points into 2n − 1, so 4 points become 7 with
    /// one pass and 13 with two.
    /// </summary>
    public int pointScale = 1;

    void Awake () {
        image = GetComponent<Image> ();
        Hide ();
    }

    public void Show() {
        // This constructor sets alpha to 1; Hide keeps the same RGB and sets alpha to 0.
        image.color = new Color (255, 255, 255);
    }

    public void Hide() {
        image.color = new Color (255, 255, 255, 0);
    }

    // Use this for initialization
    void Start () {
        lineRender.onPathEnded.AddListener (OnPathEnded);
        lineRender.onPathStarted.AddListener (OnPathStated);
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    IEnumerator move (Vector2[] points) {
        // Waits half a second before the image appears and the start event fires.
        yield return new WaitForSeconds (0.5f);
        Show ();

        if (onMoveStarted != null) {
            onMoveStarted.Invoke ();
        }
        RectTransform rectTransform = GetComponent<RectTransform> ();
        for (int i = 0; i < points.Length; i++) {
            Vector2 pos = points[i];
            rectTransform.anchoredPosition = pos;
            if (onMoveUpdate != null) {
                onMoveUpdate.Invoke (pos);
            }
            yield return new WaitForSeconds (moveInterval);
        }

        if (onMoveEnded != null) {
            onMoveEnded.Invoke ();
        }
        Hide ();
        // Clears the drawn path only after the whole move has played.
        lineRender.Reset ();
    }

    List<Vector2> insertPoints (List<Vector2> points) {
        List<Vector2> newPoints = new List<Vector2> ();
        // Needs at least one point; OnPathEnded only calls this with four or more.
        newPoints.Add (points[0]);
        for (int i = 1; i < points.Count; i++) {
            Vector2 p1 = points[i - 1];
            Vector2 p2 = points[i];
            Vector2 mid = new Vector2 ((p1.x + p2.x) / 2.0f, (p1.y + p2.y) / 2.0f);
            newPoints.Add (mid);
            newPoints.Add (p2);
        }

        return newPoints;
    }

    public void OnPathEnded () {
        // insertPoints builds new lists and ToArray copies, so the coroutine never reads the
        // renderer's own list.
        List<Vector2> points = lineRender.Points;
        if (points.Count < 4) {
            Hide ();
            if (onMoveEnded != null) {
                onMoveEnded.Invoke ();
            }
            return;
        }

        for (int i = 0; i < pointScale; i++) {
            points = insertPoints (points);
        }

        // Stored so OnPathStated can stop it; a stopped move skips the end event, Hide and the
        // line reset.
        moveCoroutine = StartCoroutine (move (points.ToArray ()));
    }

    public void OnPathStated () {
        if (moveCoroutine != null) {
            StopCoroutine (moveCoroutine);
        }
    }
}
