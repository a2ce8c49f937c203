/*
 * Moves the object in the direction received through StartShoot for one second, then destroys it.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class Shoot : MonoBehaviour {

	private float timeToGo;
	private float timeStart;
	public string directionType;
	public Shoot() {
		timeToGo = 1F;
		directionType = string.Empty;
	}

	public virtual void Start() {}
	public virtual void StartShoot(object idirectionType) {
		print("StartShoot( " + idirectionType + " )");
		timeStart = Time.time;
		// A non-string argument becomes null, which is not equal to the empty string, so the
		// object stays still and is then destroyed once the second has passed.
		directionType = idirectionType as string;
	}

	public virtual void FixedUpdate() {
		if (directionType != string.Empty) {
			if ((Time.time - timeStart) < timeToGo) {
				// This is the step per physics tick; an unknown direction moves nothing but still
				// ends in destruction.
				float localGo = .4F;
				if (directionType == "left") {
					transform.Translate(-localGo, 0, 0);
				}
				if (directionType == "right") {
					transform.Translate(localGo, 0, 0);
				}
				if (directionType == "up") {
					transform.Translate(0, localGo, 0);
				}
				if (directionType == "down") {
					transform.Translate(0, -localGo, 0);
				}
			}
			else {
				Destroy(gameObject);
			}
		}
	}

	public virtual void Main() {}
}
