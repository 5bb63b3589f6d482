/*
 * Marker attribute with an empty constructor, allowed only on properties and fields.
 */
using System;
namespace Util
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IgnoreAttribute : Attribute
    {
        public IgnoreAttribute()
        {
        }
    }
}
