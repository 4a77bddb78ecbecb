/*
 * The photo viewer: shows texture full screen under the Canvas; its delete and export buttons raise
 * onDelete and onExport, and Hide removes it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ImagePreview : MonoBehaviour
{
	public RawImage rawImage;
	public Button delButton;
	public Button exportButton;
	public UnityEvent onDelete = new UnityEvent();
	public UnityEvent onExport = new UnityEvent();

	public Texture texture
	{
		get
		{
			return rawImage.texture;
		}
		set
		{
			rawImage.texture = value;
		}
	}

	void Start()
	{
		delButton.onClick.AddListener(() => onDelete.Invoke());
		exportButton.onClick.AddListener(() => onExport.Invoke());
	}

	public void Show()
	{
		transform.SetParent(GameObject.Find("Canvas").transform);
		RectTransform rectTransform = GetComponent<RectTransform>();
		rectTransform.localScale = new Vector3(1, 1, 1);
		rectTransform.offsetMin = new Vector2(0, 0);
		rectTransform.offsetMax = new Vector2(0, 0);
	}

	public void Hide()
	{
		Destroy(gameObject);
	}
}
