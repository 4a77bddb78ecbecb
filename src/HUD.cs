/*
 * A status panel that shows a spinning progress icon, a check icon or an error icon with a
 * message. Setting type swaps the sprite through OnTypeChanged, Show attaches the panel under the
 * object named Canvas, and Hide removes it, either at once or after a delay.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUD : MonoBehaviour
{

    #region Inspector
    public Sprite progressSprite;
    public Sprite checkSprite;
    public Sprite errorSprite;

    public Image image;
    public Text text;

    public enum Type { Progress, Success, Error };
	[SerializeField, SetProperty("type")]
	private Type _type;
	public Type type
	{
		get {
			return _type;
		}
		set
		{
			// Only a real change refreshes the sprite and resets the rotation.
			if(_type != value)
			{
				_type= value;
				OnTypeChanged();
			}
		} 
	}

	[SerializeField, SetProperty("message")]
	private string _message;
	public string message
	{
		get {
			return _message;
		}
		set
		{
			_message = value;
			text.text = _message;
		} 
	}

	public float rotationSpeed = 2f;
	#endregion

	// Use this for initialization
	void Start()
	{
		// Serialized values are written to the fields without the setters running, so they are
		// applied here.
		text.text = _message;
		OnTypeChanged();
	}

    void Success()
    {
        message = "Success";
        type = Type.Success;
        Hide(2.0f);
    }

    public void Hide(float delay)
    {
        // Calls the parameterless Hide overload by name after delay seconds.
        Invoke("Hide", delay);
    }

    public void Hide()
    {
        Destroy(gameObject);
    }

    public void Show()
    {
        GameObject canvas = GameObject.Find("Canvas");
        this.transform.SetParent(canvas.transform);
        RectTransform rectTransform = GetComponent<RectTransform>();
        rectTransform.localScale = new Vector3(1, 1, 1);
        // Zero offsets make the rect match its anchors.
        rectTransform.offsetMax = new Vector2(0, 0);
        rectTransform.offsetMin = new Vector2(0, 0);
    }
    // Update is called once per frame
    void Update()
    {
		if(this.type == Type.Progress)
		{
			// Turns clockwise by rotationSpeed degrees per second, 2 by default.
			float z = image.rectTransform.localRotation.eulerAngles.z - Time.deltaTime * rotationSpeed;
			image.rectTransform.localRotation = Quaternion.Euler(0f, 0f, z);
		}
    }

	#region Custom Methods

	/// <summary>
	/// Raises the type was changed event.
	/// </summary>
	public void OnTypeChanged()
	{
		image.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);

		switch(_type)
		{
		case Type.Progress:
			image.sprite = this.progressSprite;
			break;
		case Type.Success:
			image.sprite = this.checkSprite;
			break;
		case Type.Error:
			image.sprite = this.errorSprite;
			break;
		}
	}

    #endregion
}
