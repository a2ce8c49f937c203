/*
 * Measures the Playfield object at startup and sends its bounds, a start height fraction and a
 * start command to the GameLogic object.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class LevelMenu : MonoBehaviour {

	public float playfieldHeightInPercent;
	public LevelMenu() {
		playfieldHeightInPercent = 0.3F;
	}

	public virtual void Start() {
		print("LevelMenu.Start()");
		GameObject gameLogic = GameObject.Find("GameLogic");
		GameObject playfield = GameObject.Find("Playfield");
		float playfieldPositionX = playfield.transform.position.x;
		float playfieldPositionY = playfield.transform.position.y;
		float playfieldSizeX = playfield.transform.localScale.x;
		float playfieldSizeY = playfield.transform.localScale.y;
		// The bounds treat position as the centre and scale as the full size: position 0 with
		// scale 10 gives a range of -5 to 5.
		float minPositionX = playfieldPositionX - playfieldSizeX / 2;
		float minPositionY = playfieldPositionY - playfieldSizeY / 2;
		float maxPositionX = minPositionX + playfieldSizeX;
		float maxPositionY = minPositionY + playfieldSizeY;
		gameLogic.SendMessage("SetMinPositionX", minPositionX);
		gameLogic.SendMessage("SetMinPositionY", minPositionY);
		gameLogic.SendMessage("SetMaxPositionX", maxPositionX);
		gameLogic.SendMessage("SetMaxPositionY", maxPositionY);
		gameLogic.SendMessage("SetStartHeight", playfieldHeightInPercent);
		// Sent last, so the receiver already has the bounds and the start height when the level
		// starts.
		gameLogic.SendMessage("StartLevel");
	}

	public virtual void Update() {}
	public virtual void Main() {}
}
