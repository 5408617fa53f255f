using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Frame animation of the object's tk2dSprite: frame i of a clip is the sprite "<spriteName><i>", i from 0.
/// </summary>
public class MySpriteAnimation : MonoBehaviour
{
	class Clip
	{
		public string sprite;
		public int frames;
		public float seconds;
		public bool loop;
	}

	private Dictionary<string, Clip> clips = new Dictionary<string, Clip>();
	private Clip current;
	private int frame;
	private float timer;

	public void AddAnimationClip(string name, string spriteName, int frames, float secondsPerFrame, bool loop)
	{
		clips[name] = new Clip { sprite = spriteName, frames = frames, seconds = secondsPerFrame, loop = loop };
	}

	/// <summary>
	/// A clip already playing goes on unless restart is set.
	/// </summary>
	public void PlayAnimation(string name, bool restart)
	{
		if (current == clips[name] && !restart) return;
		current = clips[name];
		frame = 0;
		timer = 0;
		ShowFrame();
	}

	void Update()
	{
		if (current == null) return;
		timer += DeltaTime.time;
		while (timer >= current.seconds)
		{
			timer -= current.seconds;
			frame = current.loop ? (frame + 1) % current.frames : Mathf.Min(frame + 1, current.frames - 1);
			ShowFrame();
		}
	}

	void ShowFrame()
	{
		GetComponent<tk2dSprite>().SetSprite(current.sprite + frame);
	}
}
