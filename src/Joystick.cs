/*
 * An on-screen stick that turns pointer presses and drags into an InputVector kept inside the unit
 * circle, moves the knob to match, and spins the knob's ring while deflected. Each axis can be
 * disabled, given a dead zone, or left where it is on release instead of springing back to zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Joystick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    /*
    *控杆
    */
    private Image knob;
    /*
    *外圈
    */
    private Image circle;
    /*
    *背景
    */ 
    private Image bg;
    /// <summary>
    /// The area whose half-size maps to an input of 1; it defaults to this object's own
    /// RectTransform on enable.
    /// </summary>
    public RectTransform rect;
    public Vector2 inputVector;
    public float rotaionSpeed = 10;

    public bool horizontal = true;
    public bool vertical = true;
    public bool bounceHorizontal = true;
    public bool bounceVertical = true;

    /*
     * 是否可以移动
     * */
    public bool touchable = true;
    public float horizontalStartMove = 0;
    public float verticalStartMove = 0;
    
    private bool touchDown = false;
	#region Properties
	/// <summary>
	/// Vectors longer than 1 are normalised, so (1, 1) becomes about (0.707, 0.707); the knob is
	/// then moved to match.
	/// </summary>
	public Vector2 InputVector
	{ 
		get { return inputVector;}
		set 
		{ 
			inputVector = value;
			if(inputVector.magnitude > 1)
				inputVector = inputVector.normalized;
			UpdatePosition(inputVector);
		}
    }
    #endregion

    private void Awake()
    {
        bg = GetComponent<Image>();
        knob = transform.Find("JoystickKnob").GetComponent<Image>();
        circle = knob.transform.Find("Circle").GetComponent<Image>();
    }

    private void OnEnable()
    {
        if (rect == null)
        {
            rect = bg.GetComponent<RectTransform>();
        }
    }

    private void Start()
    {
        // Runs the inspector value through the setter so the clamp applies and the knob starts at
        // the matching spot.
        InputVector = inputVector;
    }

    private void Update()
    {
        if (inputVector.x != 0 || inputVector.y != 0)
        {
            // The ring turns rotaionSpeed degrees per second while there is any input and snaps
            // back upright at rest.
            circle.rectTransform.Rotate(Vector3.forward * rotaionSpeed * Time.deltaTime);
        }
        else
        {
            circle.rectTransform.rotation = Quaternion.identity;
        }
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        if (touchable)
        {
            touchDown = true;
            OnDrag(eventData);
        }
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        if (touchable)
        {
            // Only axes set to bounce are zeroed; the other axes keep the last dragged value.
            Vector3 vec = new Vector3(inputVector.x, inputVector.y, 0);
            if (bounceHorizontal)
            {
                vec.x = 0;
            }
            if (bounceVertical)
            {
                vec.y = 0;
            }
            InputVector = new Vector2(vec.x, vec.y);
            touchDown = false;
        }
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        Vector2 pos;
        if (touchable && RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, eventData.pressEventCamera, out pos))
        {
            // The local point is relative to the pivot and is divided by half the size; with width
            // 200, a local x of 50 gives 0.5.
            pos.x = (pos.x / (rect.sizeDelta.x / 2));
            pos.y = (pos.y / (rect.sizeDelta.y / 2));
            if (pos.magnitude > 1)
                pos = pos.normalized;

            // Dead zones are tested after clamping; with verticalStartMove 0.2, a y of 0.1 becomes
            // 0. A disabled axis is always zeroed.
            if (!vertical || verticalStartMove > Mathf.Abs(pos.y))
            {
                pos.y = 0;
            }

            if (!horizontal || horizontalStartMove > Mathf.Abs(pos.x))
            {
                pos.x = 0;
            }
            InputVector = pos;
        }
    }

    public void UpdatePosition(Vector2 pos)
    {
        // Knob travel is half the area minus a quarter of the knob width; an area 200 wide with an
        // 80-wide knob gives offset 20, so x = 1 places the knob at 80. With both axes disabled
        // the knob never moves.
        float offset = knob.rectTransform.sizeDelta.x / 4;
        if (horizontal && vertical)
        {
            knob.rectTransform.anchoredPosition = new Vector2(pos.x * ((rect.sizeDelta.x / 2) - offset), pos.y * ((rect.sizeDelta.y / 2) - offset));
        }
        else if (horizontal && !vertical)
        {
            knob.rectTransform.anchoredPosition = new Vector2(pos.x * ((rect.sizeDelta.x / 2) - offset), knob.rectTransform.anchoredPosition.y);
        }
        else if (!horizontal && vertical)
        {
            knob.rectTransform.anchoredPosition = new Vector2(knob.rectTransform.anchoredPosition.x, pos.y * ((rect.sizeDelta.y / 2) - offset));
        }
    }

    public float Horizontal()
    {
        
        return inputVector.x;
    }

    public float Vertical()
    {
        return inputVector.y;
    }
}
