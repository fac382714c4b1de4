// Stand-in for TextMeshPro's TMP_FontAsset: a font by name only.
using UnityEngine;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
	}
}
