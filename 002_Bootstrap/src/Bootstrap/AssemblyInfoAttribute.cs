/*
 * Attribute taking one string, which its constructor ignores and does not store.
 */
using System;

namespace Bootstrap
{
internal class AssemblyInfoAttribute : Attribute
{
	public AssemblyInfoAttribute (String str) {}
}
}
