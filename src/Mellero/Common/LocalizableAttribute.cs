/*
 * Marks a property or field with a target kind, String when none is given, and a settable start
 * index.
 */
using System;

namespace Mellero.Common
{
    [AttributeUsage(AttributeTargets.Property|AttributeTargets.Field)]
    public class LocalizableAttribute : Attribute
    {
        public LocalizableTargetKind TargetKind { private set; get; }
        public int StartIndex { set; get; }

        public LocalizableAttribute() : this(LocalizableTargetKind.String) { }
        public LocalizableAttribute(LocalizableTargetKind targetKind)
        {
            TargetKind = targetKind;
        }
    }
}
