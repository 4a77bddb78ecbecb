/*
 * On start, when App.isVALLATRONoControlDevice is set, hides the control overlay and the speed,
 * height, gravity, show/hide, more and simulator buttons of the ControlController on the same
 * GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
/**
 * 用来做定制化的脚本，适用于jieli，realtek等厂商对于apk方面的差异
 */
public class CustomizationController : MonoBehaviour
{

    ControlController mainController;

	// Use this for initialization
	void Start ()
    {
        // Requires a ControlController on this GameObject.
        mainController = GetComponent<ControlController>();
        if (App.isVALLATRONoControlDevice)
        {
            NoControlLayout();
        }

    }

/*
 * 要求没有操控的飞行器 
 */
    private void NoControlLayout()
    {
        mainController.controlWrapper.gameObject.SetActive(false);
        mainController.speedButton.gameObject.SetActive(false);
        mainController.staticHeightButton.gameObject.SetActive(false);
        mainController.gravityButton.gameObject.SetActive(false);
        mainController.showHideButton.gameObject.SetActive(false);
        mainController.moreButton.gameObject.SetActive(false);
        mainController.simulatorButton.gameObject.SetActive(false);
    }
}
