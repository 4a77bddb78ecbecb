/*
 * The path-drawing area: a touch that starts in its half of the screen (the right half when
 * rightAreaDraw, else the left) begins a new path (onPathStarted), dragging adds the points, in the
 * area's local coordinates, to Points, and lifting the finger ends it (onPathEnded).
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class UILineRenderer : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
	public UnityEvent onPathStarted = new UnityEvent();
	public UnityEvent onPathEnded = new UnityEvent();
	public bool rightAreaDraw = true;
	public List<Vector2> Points = new List<Vector2>();

	private bool drawing;

	public void OnPointerDown(PointerEventData eventData)
	{
		if (!InDrawArea(eventData.position))
		{
			return;
		}
		Reset();
		drawing = true;
		AddPoint(eventData);
		onPathStarted.Invoke();
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (drawing && InDrawArea(eventData.position))
		{
			AddPoint(eventData);
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (drawing)
		{
			drawing = false;
			onPathEnded.Invoke();
		}
	}

	public void Reset()
	{
		Points.Clear();
	}

	private bool InDrawArea(Vector2 screenPoint)
	{
		return rightAreaDraw == (screenPoint.x >= Screen.width / 2f);
	}

	private void AddPoint(PointerEventData eventData)
	{
		Vector2 local;
		if (RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponent<RectTransform>(), eventData.position, eventData.pressEventCamera, out local))
		{
			Points.Add(local);
		}
	}
}
