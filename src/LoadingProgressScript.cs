/*
 * Polls the static ActiveLoader each frame and keeps the loading indicator on while the load is
 * unfinished.
 */
using UnityEngine;

public class LoadingProgressScript : MonoBehaviour {

    public static AsyncOperation ActiveLoader = null;
    public static bool IsLoading = false;
	// Use this for initialization
	void Start () {
        ActiveLoader = null;
	}
	
	// Update is called once per frame
	void Update () {
        if (ActiveLoader != null && !ActiveLoader.isDone)
        {
            SwfCameraManager.Instance.SetLoading(true);
            IsLoading = true;
        }
        //loading complete
        else if (IsLoading)
        {
            Debug.Log("LoadingProgressScript :: Update :: loading complete");
            IsLoading = false;
            SwfCameraManager.Instance.SetLoading(false);
        }
	}
}
