/*
 * Places grid cells by index into a fixed number of square columns inside scrollContent, and grows
 * the content height so the last row stays within the scrollable area.
 */
using UnityEngine;

public class TableLayoutManager : MonoBehaviour {
	
	public RectTransform scrollContent;
	public int columnNumber = 4;
	public float columnSpacing = 10f;
	
	public void SetPosition(RectTransform rectTransform, int index){
		int columnIndex = index% columnNumber;
		int rowIndex = index / columnNumber;

		Debug.Log("scrollContent " + Screen.width);
		if (scrollContent) {
			Debug.Log ("scrollContent.rect.width " + scrollContent.rect.width);
		}
		// Cells are square. Content 450 wide with spacing 10 and four columns gives (450-50)/4 =
		// 100. Index 5 lands at column 1, row 1, so x = 120 and y = 120, and the content height
		// grows to at least 230.
		float width = (scrollContent.rect.width - columnSpacing * (columnNumber + 1))/columnNumber;
		Debug.Log ("width: " + width);
		rectTransform.sizeDelta = new Vector2 (width, width);
		float xPos = columnIndex * width + (columnIndex + 1) * columnSpacing;
		float yPos = rowIndex * width + (rowIndex + 1) * columnSpacing;
		Debug.Log ("row: " + rowIndex + " column: " + columnIndex + " x= " + xPos + " y= " +yPos);
		rectTransform.anchoredPosition = new Vector2(xPos, -yPos);
		rectTransform.localScale = new Vector3 (1, 1, 1);
		if (yPos + width + columnSpacing > scrollContent.sizeDelta.y) {
			scrollContent.sizeDelta = new Vector2(scrollContent.sizeDelta.x, yPos + width + columnSpacing);
		}
	}
}
