/*
 * Switches the children of this object between two name-marked groups, holding one state for
 * secondsShow and the other for secondsHide. StartTimer restarts the current phase without
 * switching.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class OnOff : MonoBehaviour {

	public float secondsShow;
	public float secondsHide;
	private float timeStart;
	private bool activeFlag;
	public OnOff() {
		secondsShow = 1F;
		secondsHide = 2F;
		activeFlag = true;
	}

	public virtual void Start() {
		timeStart = Time.time;
		activeFlag = true;
	}

	public virtual void StartTimer() {
		timeStart = Time.time;
	}

	public virtual void Update() {
		float localSeconds = secondsShow;
		if (!activeFlag) {
			localSeconds = secondsHide;
		}
		if ((Time.time - timeStart) > localSeconds) {
			// The flag flips before the children are set, so the first switch, after secondsShow,
			// hides the activate group and shows the deactivate group.
			activeFlag = !activeFlag;
			timeStart = Time.time;
			foreach (Transform child in transform) {
				string childName = child.name;
				if (childName.IndexOf("[activate]") != -1) {
					child.gameObject.SetActiveRecursively(activeFlag);
				}
				if (childName.IndexOf("[deactivate]") != -1) {
					child.gameObject.SetActiveRecursively(!activeFlag);
				}
			}
		}
	}

	public virtual void Main() {}
}
