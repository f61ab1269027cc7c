/*
 * After MoveAwayNow, each frame closes 2% of the remaining x gap, 4% of the y gap and all of the z
 * gap toward dest. The object is destroyed once it is within 0.1 units.
 */
using UnityEngine;

public class MoveLuckyCatAway : MonoBehaviour {

	private bool MoveAway = false;
	public Vector3 dest;
	
	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {
	
		if(MoveAway)
		{
			Vector3 _delta = dest - gameObject.transform.position;
			
			_delta.Scale(new Vector3(.02f,.04f,1f));
			gameObject.transform.position = gameObject.transform.position + _delta;
			if(Vector3.Distance(gameObject.transform.position,dest) < .1f)
			{
				Destroy(gameObject);
			}
		}
	
	}
	
	public void MoveAwayNow()
	{
		MoveAway = true;
	}
}
