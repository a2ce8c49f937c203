// Stand-in for the Boo and UnityScript runtimes that came with the engine (Boo.Lang is not served
// by NuGet here): only what the level components call or name in a using.
using System;

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		// Turns a boxed number, as SendMessage hands it on, into a float.
		public static float UnboxSingle(object value)
		{
			return Convert.ToSingle(value);
		}
	}
}

namespace UnityScript.Lang
{
	// Only here so that the namespace exists for the scripts' using.
	public static class UnityBuiltins
	{
	}
}
