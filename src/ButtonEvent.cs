/*
 * A press-and-hold button: pressing fires the long-press event at once and then again every
 * interval seconds while held, alongside separate press and release events. Leaving the button or
 * clicking it stops the repetition.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonEvent : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerClickHandler {

    private bool isPointDown;
    private float lastInvokeTime;

    public float interval = 0.1f;

    /// <summary>
    /// The long press event, repeated while the pointer stays down.
    /// </summary>
    [SerializeField]
    UnityEvent m_OnLongpress = new UnityEvent();

    /// <summary>
    /// The pointer begin to down event.
    /// </summary>
    [SerializeField]
    UnityEvent m_OnTouchDown = new UnityEvent();

    /// <summary>
    /// The pointer end to tuch up event.
    /// </summary>
    [SerializeField]
    UnityEvent m_OnTouchUpInSide = new UnityEvent();

    void Update()
    {

        if (isPointDown)
        {
            // Checked once per frame, so repeats land on the first frame after interval passes: at
            // 60 fps and 0.1 s that is about every seventh frame.
            if ((Time.time - lastInvokeTime) > interval)
            {
                m_OnLongpress.Invoke();
                lastInvokeTime = Time.time;
                Debug.Log("长按");
            }
        }
    }

    /// <summary>
    /// Raises the pointer down event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerDown(PointerEventData eventData)
    {
        //长按
        m_OnLongpress.Invoke();
        // Starting the timer now delays the first repeat by a full interval after the immediate
        // call, so a quick tap still fires the long-press event once.
        isPointDown = true;
        lastInvokeTime = Time.time;
        m_OnTouchDown.Invoke();
    }
    /// <summary>
    /// Raises the pointer up event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerUp(PointerEventData eventData)
    {
        isPointDown = false;
        // Raised on every release, with no check of where the pointer is.
        m_OnTouchUpInSide.Invoke();

    }

    /// <summary>
    /// Raises the pointer exit event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerExit(PointerEventData eventData)
    {
        isPointDown = false; 
    }

    /// <summary>
    /// Raises the pointer click event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerClick(PointerEventData eventData)
    {
        isPointDown = false;
        
    }
}
