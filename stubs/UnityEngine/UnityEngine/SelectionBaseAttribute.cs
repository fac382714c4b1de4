// Stand-in for the engine's UnityEngine.SelectionBaseAttribute: editor-only marker; no effect here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public class SelectionBaseAttribute : Attribute
	{
	}
}
