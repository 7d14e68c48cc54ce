/*
 * Fills every public field of a type chosen by metadata token with a delegate to a method,
 * resolved from a token offset from that field's own token.
 */
using System;
using System.Reflection;

namespace DelegateBinding
{
    internal class DelegateBinder
    {
		internal static void BindDelegateFields(int typemdt)
		{
			Type type = DelegateBinder.ManifestModule.ResolveType(typemdt + 33554432);
			FieldInfo[] fields = type.GetFields();
			foreach (FieldInfo fieldInfo in fields)
			{
				MethodInfo value = (MethodInfo)DelegateBinder.ManifestModule.ResolveMethod(fieldInfo.MetadataToken + 100663296);
				// SetValue with a null target requires these fields to be static.
				fieldInfo.SetValue(null, Delegate.CreateDelegate(type, value));
			}
		}

		static DelegateBinder()
		{
			ManifestModule = typeof(DelegateBinder).Assembly.ManifestModule;
		}

		internal delegate void CallbackHandler(object o);

		internal static Module ManifestModule;
	}
}
