/*
 * Index attribute for fields and properties whose Unique property always reads true.
 */
using System;

namespace Util
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class UniqueAttribute: IndexedAttribute
    {
        public override bool Unique
        {
            get
            {
                return true;
            }
            // Assignments are discarded, so setting Unique to false has no effect.
            set
            {
                
            }
        }
    }
}
