/*
 * Moves the object at a constant speed in one of four directions chosen in the inspector, one step
 * per physics tick.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class NPCSideTraffic : MonoBehaviour {

	private Vector3 speed;
	public string direction;
	public float speedType;
	private float speedValue;
	public NPCSideTraffic() {
		speed = new Vector3();
		direction = "left";
		speedType = 1F;
		speedValue = .1335F;
	}

	public virtual void Start() {
		// Scales the base step once: with speedType 2, each tick moves 0.267 units. An
		// unrecognised direction leaves speed at zero.
		speedValue = speedValue * speedType;
		if (direction == "left") {
			speed.x = -speedValue;
		}
		if (direction == "right") {
			speed.x = speedValue;
		}
		if (direction == "up") {
			speed.y = speedValue;
		}
		if (direction == "down") {
			speed.y = -speedValue;
		}
	}

	public virtual void FixedUpdate() {
		transform.Translate(speed);
	}

	public virtual void Main() {}
}
