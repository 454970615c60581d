// Stand-in for the Beebyte obfuscator: SkipRename, which marks a member the obfuscator must not rename (no effect here).
using System;

namespace Beebyte.Obfuscator
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
	public class SkipRenameAttribute : Attribute
	{
	}
}
