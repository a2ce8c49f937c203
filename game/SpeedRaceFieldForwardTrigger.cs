/*
 * Scrolls the object down 0.06 units each physics tick and moves it back up 80 units once it drops
 * below y -47, so it loops.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class SpeedRaceFieldForwardTrigger : MonoBehaviour {

	private Vector3 speed;
	public SpeedRaceFieldForwardTrigger() {
		speed = new Vector3(0, -0.06F, 0);
	}

	public virtual void Start() {}
	public virtual void FixedUpdate() {
		transform.Translate(speed);
		if (transform.position.y < -47) {
			transform.Translate(0, 80, 0);
		}
	}

	public virtual void OnTriggerStay(Collider other) {
	}

	public virtual void Main() {}
}
