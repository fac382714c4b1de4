// Stand-in machinery for Object.Instantiate: copies an object tree the way the engine's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		const int MaxDepth = 10;
		static readonly object Skip = new object();
		static readonly Dictionary<Type, FieldInfo[]> plans = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, bool> plain = new Dictionary<Type, bool>();
		static readonly Assembly engine = typeof(Object).Assembly;

		public static Object Instantiate(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
		{
			// Only a real null reference is refused. An object already destroyed, which equals
			// null under Object's ==, is still copied, while Unity refuses it with this same
			// exception.
			if ((object)original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			// Anything that is neither a GameObject nor a Component, such as a ScriptableObject,
			// fails the Material cast below with an InvalidCastException, where Unity would return
			// a copy of it.
			if (source == null)
			{
				// Besides object trees the code copies only materials: a copy with values of its own.
				Material material = new Material((Material)original);
				material.name = original.name + "(Clone)";
				return material;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component> originals = new List<Component>();
			GameObject root = CopyTree(source, map, originals);
			foreach (Component c in originals)
			{
				if (!(c is Transform))
				{
					(c as ISerializationCallbackReceiver)?.OnBeforeSerialize();
					Component copy = (Component)map[c];
					CopyFields(c, copy, map);
					(copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
				}
			}
			root.name = source.name + "(Clone)";
			Transform t = root.transform;
			if (parent != null)
			{
				t.Link(parent);
			}
			if (setPose)
			{
				t.position = position;
				t.rotation = rotation;
			}
			else if (parent == null)
			{
				t.position = source.transform.position;
				t.rotation = source.transform.rotation;
			}
			EngineLoop.ActivateTree(root);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<Component> originals)
		{
			GameObject go = new GameObject(source.name);
			go.m_ActiveSelf = source.m_ActiveSelf;
			go.layer = source.layer;
			go.tag = source.tag;
			go.hideFlags = source.hideFlags;
			map[source] = go;
			foreach (Component c in source.components)
			{
				originals.Add(c);
				Component copy;
				if (c is Transform t)
				{
					Transform tc = go.transform;
					if (t is RectTransform rt)
					{
						RectTransform rc = new RectTransform();
						tc.ReplaceWith(rc);
						rc.sizeDelta = rt.sizeDelta;
						tc = rc;
					}
					tc.m_LocalPosition = t.m_LocalPosition;
					tc.m_LocalRotation = t.m_LocalRotation;
					tc.m_LocalScale = t.m_LocalScale;
					copy = tc;
				}
				else
				{
					copy = (Component)Activator.CreateInstance(c.GetType(), true);
					if (c is Behaviour b)
					{
						((Behaviour)copy).m_Enabled = b.m_Enabled;
					}
					copy.hideFlags = c.hideFlags;
					go.AddComponentRaw(copy);
				}
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children)
			{
				CopyTree(child.gameObject, map, originals).transform.Link(go.transform);
			}
			return go;
		}

		static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Plan(source.GetType()))
			{
				object v = Copy(f.GetValue(source), f.FieldType, map, IsEngine(f.DeclaringType), 0);
				if (v != Skip)
				{
					f.SetValue(target, v);
				}
			}
		}

		static bool IsEngine(Type t)
		{
			return t.Assembly == engine;
		}

		static bool IsCore(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(object) || t == typeof(ValueType);
		}

		static bool IsSerializableClass(Type t)
		{
			return (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && !t.Assembly.GetName().Name.StartsWith("System");
		}

		// The fields copied for a type: all of an engine type's or a struct's own, the serialized ones of the game's classes.
		static FieldInfo[] Plan(Type type)
		{
			if (plans.TryGetValue(type, out FieldInfo[] plan))
			{
				return plan;
			}
			List<FieldInfo> fields = new List<FieldInfo>();
			for (Type t = type; t != null && !IsCore(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (!f.IsNotSerialized && (type.IsValueType || IsEngine(t) || IsSerialized(f)))
					{
						fields.Add(f);
					}
				}
			}
			plan = fields.ToArray();
			plans[type] = plan;
			return plan;
		}

		// A struct whose fields hold no references is copied as it is.
		static bool IsPlain(Type t)
		{
			if (!plain.TryGetValue(t, out bool result))
			{
				result = true;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					Type ft = f.FieldType;
					result &= ft.IsPrimitive || ft.IsEnum || ft.IsValueType && IsPlain(ft);
				}
				plain[t] = result;
			}
			return result;
		}

		static bool IsSerialized(FieldInfo f)
		{
			return !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
			}
			if (IsList(t))
			{
				return IsSerializableElement(t.GetGenericArguments()[0]);
			}
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsValueType && IsEngine(t) || IsSerializableClass(t);
		}

		static bool IsSerializableElement(Type t)
		{
			return !t.IsArray && !IsList(t) && IsSerializableType(t);
		}

		static bool IsList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		static object New(Type t)
		{
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
		}

		// The copy of one value: engine objects re-pointed into the copied tree, containers and plain data copied deeply.
		// A null in a game field comes back as the engine's deserializer leaves it: "", an empty container or a new object.
		static object Copy(object v, Type declared, Dictionary<object, object> map, bool engineField, int depth)
		{
			if (v == null)
			{
				if (engineField || depth >= MaxDepth)
				{
					return null;
				}
				if (declared == typeof(string))
				{
					return "";
				}
				if (declared.IsArray)
				{
					return Array.CreateInstance(declared.GetElementType(), 0);
				}
				if (IsList(declared) || !typeof(Object).IsAssignableFrom(declared) && IsSerializableClass(declared) && !declared.IsAbstract && !declared.IsValueType)
				{
					return New(declared);
				}
				return null;
			}
			Type t = v.GetType();
			if (v is Object o)
			{
				return map.TryGetValue(o, out object mapped) ? mapped : o;
			}
			if (t.IsPrimitive || t.IsEnum || v is string)
			{
				return v;
			}
			if (depth >= MaxDepth)
			{
				return Skip;
			}
			if (v is Array a)
			{
				Type element = t.GetElementType();
				if (element.IsPrimitive || element.IsEnum || element == typeof(string) || element.IsValueType && IsPlain(element))
				{
					return a.Clone();
				}
				Array copy = Array.CreateInstance(element, a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e = Copy(a.GetValue(i), element, map, engineField, depth + 1);
					copy.SetValue(e == Skip ? null : e, i);
				}
				return copy;
			}
			if (IsList(t))
			{
				Type element = t.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v)
				{
					object e = Copy(item, element, map, engineField, depth + 1);
					copy.Add(e == Skip ? null : e);
				}
				return copy;
			}
			// Structs, plain or not, are copied with all their fields, private ones included.
			// Unity copies only the public or SerializeField fields of a serializable struct and
			// leaves the rest at their defaults.
			if (t.IsValueType && IsPlain(t))
			{
				return v;
			}
			if (t.IsValueType || IsSerializableClass(t))
			{
				// An instance of a serializable class reached twice gives one shared copy here.
				// Unity's serializer writes such plain classes inline, so each field referring to
				// it would get a copy of its own.
				if (!t.IsValueType && map.TryGetValue(v, out object seen))
				{
					return seen;
				}
				object copy = t.IsValueType ? Activator.CreateInstance(t) : New(t);
				if (!t.IsValueType)
				{
					map[v] = copy;
				}
				foreach (FieldInfo f in Plan(t))
				{
					object fv = Copy(f.GetValue(v), f.FieldType, map, IsEngine(t) || t.IsValueType, depth + 1);
					if (fv != Skip)
					{
						f.SetValue(copy, fv);
					}
				}
				return copy;
			}
			return Skip;
		}
	}
}
