/*
 * Marker attribute with no data, usable at most once per field.
 */
using System;
using System.Runtime.CompilerServices;

namespace Quantum.Core {
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class DegreesAttribute : Attribute
    { }
}
