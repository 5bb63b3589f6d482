using System;

namespace Util
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class IndexedAttribute : Attribute
    {
        public virtual bool Unique { get; set; }
    }
}
