// Stand-in machinery (no engine counterpart): the message methods of a script type, found by name as the engine does.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
	internal sealed class Messages
	{
		static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

		public Action<object> Awake;
		public Action<object> OnEnable;
		public Action<object> Start;
		public Action<object> Update;
		public Action<object> LateUpdate;
		public Action<object> OnDisable;
		public Action<object> OnDestroy;
		public Action<object> OnApplicationQuit;
		public Action<object, int> OnLevelWasLoaded;

		public static Messages For(Type type)
		{
			if (!cache.TryGetValue(type, out Messages m))
			{
				m = new Messages
				{
					Awake = Find(type, "Awake"),
					OnEnable = Find(type, "OnEnable"),
					Start = Find(type, "Start"),
					Update = Find(type, "Update"),
					LateUpdate = Find(type, "LateUpdate"),
					OnDisable = Find(type, "OnDisable"),
					OnDestroy = Find(type, "OnDestroy"),
					OnApplicationQuit = Find(type, "OnApplicationQuit"),
					OnLevelWasLoaded = FindWithInt(type, "OnLevelWasLoaded")
				};
				cache[type] = m;
			}
			return m;
		}

		static MethodInfo Lookup(Type type, string name, Type[] parameters)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
			{
				MethodInfo mi = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parameters, null);
				if (mi != null)
				{
					return mi;
				}
			}
			return null;
		}

		static Action<object> Find(Type type, string name)
		{
			MethodInfo mi = Lookup(type, name, Type.EmptyTypes);
			if (mi == null)
			{
				return null;
			}
			ParameterExpression target = Expression.Parameter(typeof(object));
			// The compiled call throws away whatever the method returns. A Start written as an
			// iterator only creates its enumerator here and none of its body runs, whereas Unity
			// runs such a method as a coroutine.
			return Expression.Lambda<Action<object>>(Expression.Call(Expression.Convert(target, mi.DeclaringType), mi), target).Compile();
		}

		static Action<object, int> FindWithInt(Type type, string name)
		{
			MethodInfo mi = Lookup(type, name, new[] { typeof(int) });
			if (mi == null)
			{
				return null;
			}
			ParameterExpression target = Expression.Parameter(typeof(object));
			ParameterExpression arg = Expression.Parameter(typeof(int));
			return Expression.Lambda<Action<object, int>>(Expression.Call(Expression.Convert(target, mi.DeclaringType), mi, arg), target, arg).Compile();
		}
	}
}
