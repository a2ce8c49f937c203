/*
 * Reacts to colliders entering this trigger by acting on the entering object's direct children
 * according to markers in their names: showing them, hiding them, or moving the object named Scene
 * back to the spot recorded at Start.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class ActivationTrigger : MonoBehaviour {

	public Vector3 startPosition;
	public ActivationTrigger() {
		startPosition = new Vector3();
	}

	public virtual void Start() {
		// Saved once at startup so that a restart marker can later put Scene back at exactly these
		// coordinates; Scene must exist when Start runs.
		startPosition.x = GameObject.Find("Scene").transform.position.x;
		startPosition.y = GameObject.Find("Scene").transform.position.y;
		startPosition.z = GameObject.Find("Scene").transform.position.z;
	}

	public virtual void Update() {}
	public virtual void OnTriggerEnter(Collider other) {
		GameObject switcher = other.gameObject;
		// Only direct children are checked, and a name holding several markers triggers each
		// matching action in turn.
		foreach (Transform child in switcher.transform) {
			string childName = child.gameObject.name;
			if (childName.IndexOf("[activate]") != -1) {
				child.gameObject.SetActiveRecursively(true);
			}
			if (childName.IndexOf("[deactivate]") != -1) {
				child.gameObject.SetActiveRecursively(false);
			}
			if (childName.IndexOf("[restart]") != -1) {
				GameObject.Find("Scene").transform.position = new Vector3(startPosition.x, GameObject.Find("Scene").transform.position.y, GameObject.Find("Scene").transform.position.z);
				GameObject.Find("Scene").transform.position = new Vector3(GameObject.Find("Scene").transform.position.x, startPosition.y, GameObject.Find("Scene").transform.position.z);
				GameObject.Find("Scene").transform.position = new Vector3(GameObject.Find("Scene").transform.position.x, GameObject.Find("Scene").transform.position.y, startPosition.z);
			}
		}
	}

	public virtual void Main() {}
}
