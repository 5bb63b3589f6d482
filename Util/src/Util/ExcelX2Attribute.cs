/*
 * Memberless marker attribute that can be applied only to fields and properties.
 */
using System;

namespace Util
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExcelX2Attribute : Attribute
    {
    }
}
