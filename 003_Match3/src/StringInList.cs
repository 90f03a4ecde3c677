/*
 * An attribute that carries a string list, given directly or by calling a public static
 * parameterless method of a type by name. If no such method exists, it logs an error and List
 * stays null.
 */
using UnityEngine;
using System;
using System.Reflection;

public class StringInList : PropertyAttribute
{
	public delegate string [] GetStringList();
	
	public string [] List { get; private set; }
	
	public StringInList (params string [] list)
	{
		this.List = list;
	}
	
	public StringInList (Type type, string methodName)
	{
		MethodInfo method = type.GetMethod(methodName);
		
		if (method != null)
			this.List = method.Invoke (null, null) as string [];
		else
			Debug.LogError ("NO SUCH METHOD " + methodName + " FOR " + type);
	}
}
