/*
 * Empty MonoBehaviour: its constructor and all its Unity event methods have empty bodies and do
 * nothing.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class B_Probleme : MonoBehaviour {

	public B_Probleme() {}
	public virtual void Start() {}
	public virtual void Update() {}
	public virtual void Main() {}
}
