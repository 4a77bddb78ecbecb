/*
 * Swaps the Image sprite on this object to pressedSprite while the pointer is down and back to
 * normalSprite on release or exit, with the normal sprite set at Start.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HNButton : MonoBehaviour , IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerClickHandler {

    public Sprite normalSprite;
    public Sprite pressedSprite;
    // Use this for initialization
    void Start()
    {
        // Requires an Image on the same object; every handler looks it up anew.
        transform.GetComponent<Image>().sprite = normalSprite;
    }

    // Update is called once per frame
    void Update()
    {

    }
    public void OnPointerDown(PointerEventData eventData)
    {
        transform.GetComponent<Image>().sprite = pressedSprite;
        
    }
    /// <summary>
    /// Raises the pointer up event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerUp(PointerEventData eventData)
    {
        transform.GetComponent<Image>().sprite = normalSprite;
    }

    /// <summary>
    /// Raises the pointer exit event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerExit(PointerEventData eventData)
    {
        // Restores the normal look when the pointer slides off while still held, before any
        // release arrives.
        transform.GetComponent<Image>().sprite = normalSprite;
    }

    /// <summary>
    /// Raises the pointer click event.
    /// </summary>
    /// <param name="eventData">Event data.</param>
    public void OnPointerClick(PointerEventData eventData)
    {

    }
}
