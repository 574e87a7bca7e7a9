/*
 * Struct attribute that keeps the enum Type passed to its constructor, stored through a private
 * set-only property.
 */
using System;

namespace Quantum.Core {
    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = false)]
    public class EnumWrapperAttribute : Attribute {
        private Type _enumType;

        private Type EnumType { set { _enumType = value; } }

        public EnumWrapperAttribute(Type enumType) {
            this.EnumType = enumType;
        }
    }
}
