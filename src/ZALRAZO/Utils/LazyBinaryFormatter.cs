using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ZALRAZO.Utils
{
	/// <summary>
	/// BinaryFormatter whose types are resolved by full name in whatever assembly holds them, so a
	/// file written by one program (the Unity player, a tool) reads back in another.
	/// </summary>
	public static class LazyBinaryFormatter
	{
		public static BinaryFormatter Create()
		{
			return new BinaryFormatter { Binder = new LazyBinder() };
		}

		private sealed class LazyBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				return Type.GetType(typeName, FindAssembly, FindType, true);
			}

			private static System.Reflection.Assembly FindAssembly(System.Reflection.AssemblyName name)
			{
				return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name);
			}

			private static Type FindType(System.Reflection.Assembly assembly, string name, bool ignoreCase)
			{
				var type = assembly != null ? assembly.GetType(name, false, ignoreCase) : null;
				return type ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false, ignoreCase)).FirstOrDefault(t => t != null);
			}
		}
	}
}
