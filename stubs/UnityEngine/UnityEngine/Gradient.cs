// Stand-in for the engine's UnityEngine.Gradient: colour and alpha keys blended linearly.
using System;

namespace UnityEngine
{
	[Serializable]
	public class Gradient
	{
		GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = (GradientColorKey[])colorKeys.Clone();
			this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
			Array.Sort(this.colorKeys, (a, b) => a.time.CompareTo(b.time));
			Array.Sort(this.alphaKeys, (a, b) => a.time.CompareTo(b.time));
		}

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			for (int i = 0; i < colorKeys.Length; i++)
			{
				if (i == 0 && time <= colorKeys[0].time || i == colorKeys.Length - 1)
				{
					c = colorKeys[i].color;
					break;
				}
				if (time <= colorKeys[i + 1].time)
				{
					float t = (time - colorKeys[i].time) / (colorKeys[i + 1].time - colorKeys[i].time);
					c = Color.Lerp(colorKeys[i].color, colorKeys[i + 1].color, t);
					break;
				}
			}
			float a = 1f;
			for (int i = 0; i < alphaKeys.Length; i++)
			{
				if (i == 0 && time <= alphaKeys[0].time || i == alphaKeys.Length - 1)
				{
					a = alphaKeys[i].alpha;
					break;
				}
				if (time <= alphaKeys[i + 1].time)
				{
					float t = (time - alphaKeys[i].time) / (alphaKeys[i + 1].time - alphaKeys[i].time);
					a = Mathf.Lerp(alphaKeys[i].alpha, alphaKeys[i + 1].alpha, t);
					break;
				}
			}
			c.a = a;
			return c;
		}
	}
}
