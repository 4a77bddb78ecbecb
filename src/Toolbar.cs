/*
 * Back navigation: OnBackButtonTouched loads the named scene only when one is set, and GoBack
 * defers to LoadManager.
 */
using UnityEngine;

public class Toolbar : MonoBehaviour {

    public string backSceneName;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void OnBackButtonTouched()
    {
        if(!string.IsNullOrEmpty(backSceneName))
        {
            Application.LoadLevel(backSceneName);
        }
    }

	public void GoBack()
	{
		LoadManager.instance.Back(false);
	}
}
