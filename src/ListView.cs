/*
 * Places row objects under a scrolling content and loads their textures on demand.
 * TableLayoutManager positions each row as it is added. Once scrolling stops and no touch is held,
 * Update frees the textures of far-off rows and asks textureForIndex to fill one empty visible row
 * per frame.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ListView : MonoBehaviour {

	public delegate void TextureForIndex(int index, RawImage rawImage);

	public TextureForIndex textureForIndex;

	public List<GameObject> itemList = new List<GameObject>();

	/// <summary>
	/// content holder
	/// </summary>
	public Transform viewPort ;

	/// <summary>
	/// content,list items
	/// </summary>
	public RectTransform content;

	/// <summary>
	/// content  top padding;
	/// </summary>
	public float paddingTop;

	public float paddingLeft;

	public float paddingRight;

	public float paddingBottom;

	public TableLayoutManager layoutManager;

	ScrollRect scrollRect;

	private Vector2 scrollPos = Vector2.zero;
	private Vector2 preScrollPos =  Vector2.zero;

	Canvas canvas;

	float contentHeight;

	// Use this for initialization
	void Start() {
		layoutManager = GetComponent<TableLayoutManager> ();
		scrollRect = GetComponent<ScrollRect> ();
		scrollRect.onValueChanged.AddListener (delegate(Vector2 pos) {
			scrollPos = pos;
		});
		canvas = GameObject.Find ("Canvas").GetComponent<Canvas> ();

	}

	bool touched;
	public void TouchDown(){
		Debug.Log ("TouchDown");
		touched = true;
	}

	public void TouchUp(){
		touched = false;
	}

	void UpdateViews(){

	}

	// Update is called once per frame
	void Update () {

		
		// While the scroll position differs from last frame's or a touch is held, nothing is
		// loaded or freed.
		if (preScrollPos.x != scrollPos.x  || preScrollPos.y != scrollPos.y || touched) {
		}else{

			for (int i= 0; i < itemList.Count; i++){
				GameObject item = itemList [i];
				RectTransform rect = item.GetComponent<RectTransform> ();

				Vector2 pos;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(
					canvas.transform as RectTransform,
					rect.position,
					null,
					out pos);
				// Position is measured in canvas-local units. A row is dropped if its bottom
				// (pos.y minus its height) lies above 375 or its top lies below -375.
				if (pos.y - rect.rect.size.y > 375 || pos.y < -375) {
					if (item.GetComponent<RawImage> ().texture != null) {
						item.GetComponent<RawImage> ().texture = null;
						//收集texture
						Resources.UnloadUnusedAssets ();
					}
				} else {
					if (item.GetComponent<RawImage> ().texture == null) {
						// The placeholder goes in first, so this row isn't requested again next
						// frame. The break limits requests to one per frame.
						item.GetComponent<RawImage> ().texture = new Texture2D (1, 1, TextureFormat.RGB24, false);
						if (textureForIndex != null) {
							textureForIndex (i, item.GetComponent<RawImage> ());
							break;
						}
					}
				}
			}

		}

		// Saved last, so the next frame can compare against it.
		preScrollPos = scrollPos;
	}

	public void AddItem(GameObject item){
		RectTransform rect = item.GetComponent<RectTransform> ();
		if ( rect != null) {
			//list item parent
			item.transform.SetParent (content.gameObject.transform);
			// The index is the count before adding, so the first row gets 0. Rows without a
			// RectTransform are skipped.
			layoutManager.SetPosition (rect, itemList.Count);
			itemList.Add (item);
		}
	}

	public void Clear(){
		foreach (GameObject item in itemList) {
			Debug.Log ("Destroy item");
			DestroyImmediate (item);
		}
		itemList.Clear ();
		// Resets the content size after the rows are destroyed, then releases the unused textures.
		content.sizeDelta = new Vector2(0, 0);
		Resources.UnloadUnusedAssets ();
	}
}
