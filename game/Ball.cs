/*
 * Moves the ball along its local y axis and spins its visual object for a fixed time after each
 * kick, and counts the kicks.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class Ball : MonoBehaviour {

	private int hit;
	private string status;
	private float timeStart;
	private float timeToFly;
	public GameObject visualObject;
	public Ball() {
		// Starts at 1, so GetHits returns the number of kicks plus one; after two StartKick calls
		// it returns 3.
		hit = 1;
		status = string.Empty;
		timeToFly = 1.5F;
	}

	public virtual void Start() {}
	public virtual void FixedUpdate() {
		if (status == "fly") {
			if ((Time.time - timeStart) <= timeToFly) {
				transform.Translate(0, .5F, 0);
				visualObject.transform.Rotate(0, 0, 14.5F);
			}
			else {
				status = string.Empty;
			}
		}
	}

	public virtual void StartKick() {
		status = "fly";
		timeStart = Time.time;
		hit++;
	}

	public virtual int GetHits() {
		return hit;
	}

	public virtual void Main() {}
}
