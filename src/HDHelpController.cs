/*
 * Help screen whose only action returns to the previous scene through LoadManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class HDHelpController : MonoBehaviour
{


  
    public void OnBack()
    {
        LoadManager.instance.Back(false);
    }

}
