// The host's part: what Unity's serializer does for an object of a scene or prefab file, that plain
// construction does not: a serialized array or list field is never null, an empty one at the least.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace PrileTia.Example
{
	public static class Inspector
	{
		/// <summary>Gives every serialized (public or [SerializeField]) array or list field left null an empty one.</summary>
		public static T Defaults<T>(T component) where T : Component
		{
			for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = (field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsDefined(typeof(NonSerializedAttribute), false);
					if (!serialized || field.IsInitOnly || field.GetValue(component) != null)
						continue;
					if (field.FieldType.IsArray)
						field.SetValue(component, Array.CreateInstance(field.FieldType.GetElementType(), 0));
					else if (typeof(IList).IsAssignableFrom(field.FieldType) && field.FieldType.IsGenericType)
						field.SetValue(component, Activator.CreateInstance(field.FieldType));
				}
			}
			return component;
		}
	}
}
