/*
 * Field attribute holding a minimum and maximum length, both fixed at construction and stored in
 * read-only fields.
 */
using System;

namespace Quantum.Core {

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class FixedArrayAttribute : Attribute
    {
        private readonly int _minLength;
        private readonly int _maxLength;

        /// <summary>
        /// A single length sets both bounds: length 4 gives minimum 4 and maximum 4.
        /// </summary>
        public FixedArrayAttribute(int length) : this(length, length)
        {
        }

        public FixedArrayAttribute(int minLength, int maxLength)
        {
            _minLength = minLength;
            _maxLength = maxLength;
        }
    }
}
