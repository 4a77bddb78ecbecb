/*
 * Holds one row's UI references and selection state; toggle flips isSelected and swaps the
 * checkbox sprite to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItem : MonoBehaviour {

	public Text topMsgText;

	public Text nameText;
	//semi alpha image
	public CanvasGroup topGroup;
	//默认显示或者编辑模式时显示
	public Image checkbox;

	public Sprite checkedImage;

	public Sprite uncheckedImage;

	public bool selectionMode;

	public bool isSelected;

	public void toggle(){
		isSelected = !isSelected;
		if (isSelected) {
			checkbox.sprite = checkedImage;
		} else {
			checkbox.sprite = uncheckedImage;
		}
	}
}
