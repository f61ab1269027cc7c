/*
 * Main-menu buttons: a press records which GUITexture was hit, and a release loads that button's
 * scene only if the pointer is still over the same texture. Dragging off a button cancels it.
 */
using UnityEngine;

public class MainMenuActions : MonoBehaviour 
{
	public GUITexture start, credit;
	public GUITexture _buttonClicked;
	
	public InGameMenus Parent;
	
	
	void Awake()
	{
		Game.Init();
		Parent = GameObject.FindGameObjectWithTag("MenuContainer").GetComponent<InGameMenus>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		
		if(Input.GetMouseButtonDown(0))
		{
			if(start.HitTest(Input.mousePosition))
			{
				_buttonClicked = start;
			}

			if(credit.HitTest(Input.mousePosition))
			{
				_buttonClicked = credit;
			}

		}
		if(Input.GetMouseButtonUp(0))
		{
			if(_buttonClicked == start && start.HitTest(Input.mousePosition))
			{	
				Application.LoadLevel("LevelSelector");
			}

			if(_buttonClicked == credit && credit.HitTest(Input.mousePosition))
			{	
				Application.LoadLevel("Credits Menu");
			}
			// Cleared on every release, so a release with no fresh press over a button loads
			// nothing.
			_buttonClicked = null;	
		}
	}
}
