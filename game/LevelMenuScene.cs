/*
 * Forwards a gamefield speed to the GameLogic object, sending the default speed once at startup.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class LevelMenuScene : MonoBehaviour {

	private float speed;
	public LevelMenuScene() {
		speed = -0.08F;
	}

	public virtual void Start() {
		SetGamefieldSpeed(speed);
	}

	public virtual void FixedUpdate() {}
	public virtual void SetGamefieldSpeed(object ispeed) {
		// Unboxes the argument as a float, so SendMessage callers must pass a float value.
		speed = RuntimeServices.UnboxSingle(ispeed);
		GameObject gameLogic = GameObject.Find("GameLogic");
		gameLogic.SendMessage("SetSpeed", speed);
	}

	public virtual void Main() {}
}
