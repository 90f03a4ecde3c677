/*
 * AppDomain extension that finds each type in all loaded assemblies that derives from a given
 * type, not counting that type itself.
 */
using System;
using System.Linq;

namespace dortelor.tech
{
	public static class ReflectionUtil
	{
		public static Type[] GetAllDerivedTypes(this AppDomain aAppDomain, Type aType)
		{
			var result = aAppDomain.GetAssemblies()
				.SelectMany(assembly => assembly.GetTypes())
				.Select(type => new {assembly = type.Assembly, type = type})
				.Where(a => a.type.IsSubclassOf(aType))
				.Select(a => a.type);
			return result.ToArray();
		}
	}
}
