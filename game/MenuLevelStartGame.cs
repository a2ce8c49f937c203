/*
 * Loads the scene named level1 when it receives ButtonClick, logging the click first.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class MenuLevelStartGame : MonoBehaviour {

	public MenuLevelStartGame() {}
	public virtual void Start() {}
	public virtual void ButtonClick() {
		print("StartGame");
		Application.LoadLevel("level1");
	}

	public virtual void Update() {}
	public virtual void Main() {}
}
