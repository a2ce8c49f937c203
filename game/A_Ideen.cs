/*
 * Empty MonoBehaviour: its constructor and all its Unity event methods have empty bodies, so
 * attaching it adds no behaviour.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class A_Ideen : MonoBehaviour {

	public A_Ideen() {}
	public virtual void Start() {}
	public virtual void Update() {}
	public virtual void Main() {}
}
