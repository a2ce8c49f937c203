/*
 * Scrolls the object down by 0.06 local units every physics tick, with no limit; its trigger
 * handler does nothing.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class SpeedRaceGameGoingDown : MonoBehaviour {

	private Vector3 speed;
	public SpeedRaceGameGoingDown() {
		speed = new Vector3(0, -0.06F, 0);
	}

	public virtual void Start() {}
	public virtual void FixedUpdate() {
		transform.Translate(speed);
	}

	public virtual void OnTriggerStay(Collider other) {
	}

	public virtual void Main() {}
}
