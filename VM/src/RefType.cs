/*
 * Names three reference kinds: field, array and stack.
 */
using System;
using System.Collections.Generic;

namespace VM
{
    enum RefType
    {
        Field,
        Array,
        Stack
    }
}
