/*
 * An assembly attribute that can be applied repeatedly; its argument isn't stored.
 */
using System;

namespace vc.cppcli.attributes.bt
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		public CppInlineNamespaceAttribute(string inlineNamespace)
		{
		}
	}
}
