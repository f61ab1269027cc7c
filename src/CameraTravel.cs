using UnityEngine;

/// <summary>
/// The level camera's component: the position it starts at is the level's main view.
/// </summary>
public class CameraTravel : MonoBehaviour
{
    private Vector3 mMainView;

    void Awake()
    {
        mMainView = transform.position;
    }

    public void GoToMainView()
    {
        transform.position = mMainView;
    }
}
