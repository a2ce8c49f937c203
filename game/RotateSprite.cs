/*
 * Spins the object about its local z axis by 1.1 degrees every physics tick.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class RotateSprite : MonoBehaviour {

	public RotateSprite() {}
	public virtual void Start() {}
	public virtual void FixedUpdate() {
		transform.Rotate(0, 0, 1.1F);
	}

	public virtual void Main() {}
}
