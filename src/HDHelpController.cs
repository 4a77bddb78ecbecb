using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class HDHelpController : MonoBehaviour
{


  
    public void OnBack()
    {
        LoadManager.instance.Back(false);
    }

}
