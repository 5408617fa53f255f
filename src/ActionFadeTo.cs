using UnityEngine;

/// <summary>
/// Fades the alpha of every tk2dSprite on the object and its children to the target.
/// </summary>
public class ActionFadeTo : BaseAction
{
	GameObject mObject;
	float mAlpha;
	tk2dSprite[] mSprites;
	float[] mStart;

	public ActionFadeTo(GameObject go, float alpha, float seconds) : base(seconds)
	{
		mObject = go;
		mAlpha = alpha;
	}

	public override void Step(float t)
	{
		if (mSprites == null)
		{
			mSprites = mObject.GetComponentsInChildren<tk2dSprite>();
			mStart = new float[mSprites.Length];
			for (int i = 0; i < mSprites.Length; i++)
			{
				mStart[i] = mSprites[i].color.a;
			}
		}
		for (int i = 0; i < mSprites.Length; i++)
		{
			Color c = mSprites[i].color;
			c.a = MyMath.Lerp(mStart[i], mAlpha, t);
			mSprites[i].color = c;
		}
	}
}
