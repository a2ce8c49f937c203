// Stand-in for the 2D text and sprite library (tk2d), not the library itself: only the members the
// scripts call. There is no art: a sprite is a list of sprite names, and a text mesh "draws" by
// writing "<object name>: <text>" to the console when Commit finds the text changed.
using System;
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = new Color(1f, 1f, 1f, 1f);
	private string committedText;

	public void Commit()
	{
		if (text != committedText) {
			committedText = text;
			Console.WriteLine(gameObject.name + ": " + text);
		}
	}
}

public class tk2dSprite : MonoBehaviour
{
	public Color color = new Color(1f, 1f, 1f, 1f);
	public int spriteId;
	public string[] spriteNames = new string[0];

	public int GetSpriteIdByName(string spriteName)
	{
		return Array.IndexOf(spriteNames, spriteName);
	}
}

public class tk2dAnimatedSprite : MonoBehaviour
{
	public string playingClip = "";

	public void Play(string clipName)
	{
		playingClip = clipName;
	}
}
