// Stand-in for the engine's UnityEngine.HideInInspector: editor-only marker; no effect here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}
}
