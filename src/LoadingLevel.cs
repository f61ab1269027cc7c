using UnityEngine;

public class LoadingLevel : MonoBehaviour {

	public string levelToLoad;
	
	// Use this for initialization
	void Start () {
		// Keeps this object alive through the scene change so the loading scene can read
		// levelToLoad.
		DontDestroyOnLoad(this);
	}
	// Update is called once per frame
	void Update () {
	
	}
}
