/*
 * Declares two marker attributes for generic type parameters, one for delegate and one for enum
 * constraints; both constructors ignore their arguments and store nothing.
 */
namespace ExtraConstraints
{
    [System.AttributeUsage(System.AttributeTargets.GenericParameter)]
    public class DelegateConstraintAttribute : System.Attribute
    {
        public DelegateConstraintAttribute() {}
        public DelegateConstraintAttribute(System.Type type) {}
    }

    [System.AttributeUsage(System.AttributeTargets.GenericParameter)]
    public class EnumConstraintAttribute : System.Attribute
    {
        public EnumConstraintAttribute() {}
        public EnumConstraintAttribute(System.Type type) {}
    }
}
