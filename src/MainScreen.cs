using UnityEngine;

public class MainScreen : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		// -1000 marks that no level is active, and other screens compare against it.
		Game.currentLevel = -1000;
		SwfCameraManager.Instance.SetLoading(false);
        SwfCameraManager.InGame.UpdateVisibility(false);
        SwfCameraManager.LevelSelector.UpdateVisibility(false);
	}
	
	// Update is called once per frame
	void Update () {
	}
}
