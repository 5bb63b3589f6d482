using System;
using System.Collections.Generic;
using Mono.Cecil;

namespace VM
{
    public partial class Env
    {
        private abstract partial class ITypeParser
        {
            /// <summary>
            /// Resolves a type reference: generic parameters take the type (targs) or method (margs)
            /// argument at their position, by-ref and modified types become their element type,
            /// arrays are made from their resolved element, generic instances from their resolved
            /// arguments; any other reference is a plain type.
            /// </summary>
            public IType Init(Env env, TypeReference typeRef, IList<IType> targs, IList<IType> margs)
            {
                var gp = typeRef as GenericParameter;
                if (gp != null)
                    return gp.Type == GenericParameterType.Method ? margs[gp.Position] : targs[gp.Position];
                if (typeRef.IsByReference || typeRef is IModifierType || typeRef is PinnedType)
                    return env.GetType(((TypeSpecification)typeRef).ElementType, targs, margs);
                var at = typeRef as ArrayType;
                if (at != null)
                {
                    var elem = env.GetType(at.ElementType, targs, margs);
                    var ret = env.m_sysTypes.GetType(env, at.IsVector ? elem.type.MakeArrayType() : elem.type.MakeArrayType(at.Rank), elem);
                    env.Add(ret);
                    return ret;
                }
                var git = typeRef as GenericInstanceType;
                if (git != null)
                {
                    var gargs = new IType[git.GenericArguments.Count];
                    for (int i = 0; i < gargs.Length; i++)
                        gargs[i] = env.GetType(git.GenericArguments[i], targs, margs);
                    return Inst(env, git, gargs);
                }
                return Norm(env, typeRef);
            }
        }
    }
}
