/*
 * Declares the DoesNotReturn and DoesNotReturnIf attributes as internal classes in
 * System.Diagnostics.CodeAnalysis, where the C# compiler's nullable flow analysis recognizes them
 * by name.
 */
using System;

namespace System.Diagnostics.CodeAnalysis
{
  [global::System.AttributeUsage(global::System.AttributeTargets.Method, Inherited = false)]
	internal sealed class DoesNotReturnAttribute : global::System.Attribute 
	{
		public DoesNotReturnAttribute() { }
	}

  [global::System.AttributeUsage(global::System.AttributeTargets.Parameter, Inherited = false)]
	internal sealed class DoesNotReturnIfAttribute : global::System.Attribute 
	{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly bool _parameterValue;
		public DoesNotReturnIfAttribute(bool parameterValue) => _parameterValue = parameterValue;
	}
}
