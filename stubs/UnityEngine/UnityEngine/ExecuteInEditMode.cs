// Stand-in for the engine's UnityEngine.ExecuteInEditMode: editor-only marker; no effect here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}
}
