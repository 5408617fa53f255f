// Stand-in for the 2D Toolkit plug-in: sprite, sliced sprite and text mesh (no drawing: Commit has nothing to do).
using UnityEngine;

public class tk2dSprite : MonoBehaviour
{
	public Color color = Color.white;
	public string spriteName = "";
	public bool FlipX;

	public void SetSprite(string name)
	{
		spriteName = name;
	}
}

public class tk2dSlicedSprite : MonoBehaviour
{
	public Color color = Color.white;
	public Vector2 dimensions;
}

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;

	public void Commit()
	{
	}
}
