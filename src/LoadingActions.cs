/*
 * Reads the scene name from the LevelToLoad object's LoadingLevel component, destroys that object,
 * then loads the scene.
 */
using UnityEngine;

public class LoadingActions : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		GameObject _loadingObject = GameObject.Find("LevelToLoad");
		string _levelToLoad = _loadingObject.GetComponent<LoadingLevel>().levelToLoad;
		Destroy(_loadingObject);
		Application.LoadLevel(_levelToLoad);
	}

}
