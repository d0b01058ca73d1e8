/*
 * Generates classes at run time that implement given interfaces by forwarding every call to an
 * IInvocationHandler. One builder owns one in-memory dynamic module; each BuildProxyType call
 * defines a public type there with a public handler field, a constructor that stores the handler,
 * and properties and IL method bodies for each interface and its base interfaces. Each generated
 * method packs its arguments into an object array and calls handler.Invoke with the proxy, its own
 * MethodBase and that array. It then converts the returned object to the method's declared return
 * type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace AlveFen.FFrx.Proxy
{
    /// <summary>
    ///  Dynamically build AOP proxies
    /// </summary>
    public class ProxyTypeBuilder
    {
        /// <summary>
        /// Every proxy type built by this instance is defined in this one module, so type names
        /// passed to BuildProxyType must differ from each other.
        /// </summary>
        private readonly ModuleBuilder moduleBuilder;

        public ProxyTypeBuilder(string modulName)
        {
            AssemblyName assemblyName = new AssemblyName();
            assemblyName.Name = modulName;

            // Run access keeps the assembly executable in memory only; it cannot be saved to disk.
            AssemblyBuilder assemblyBuilder =
                                    AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            moduleBuilder = assemblyBuilder.DefineDynamicModule(assemblyName.Name);
        }

        public string ModulName => moduleBuilder.Name;

        public Type BuildProxyType(string typeName, Type interfaceType)
        {
            return BuildProxyType(typeName, new[] { interfaceType });
        }

        public Type BuildProxyType(string typeName, Type[] interfaces)
        {
            // Base type null makes the proxy derive from object, so it has no inherited members to
            // override, only interface members to supply.
            TypeBuilder builder = moduleBuilder.DefineType(typeName, TypeAttributes.Public, null, interfaces);
            FieldBuilder handlerField = BuildHandlerField(builder);
            BuildConstructor(builder, handlerField);

            BuildInterfaceImpl(builder, interfaces, handlerField);

            return builder.CreateType();
        }

        #region Constructor

        /// <summary>
        /// Picks the indirect-load opcode that reads a value of the given type from the address
        /// that Unbox leaves on the stack. Types not listed, such as char, decimal or any other
        /// struct, throw ArgumentException.
        /// </summary>
        private static OpCode CastTypeToOpCode(Type type)
        {
            if (type.IsEnum)
            {
                // A default instance of the enum yields its underlying TypeCode; for example, an
                // enum declared as byte maps to typeof(byte) and then to Ldind_U1.
                switch (((Enum)Activator.CreateInstance(type)).GetTypeCode())
                {
                    case TypeCode.Byte:
                        type = typeof(byte);
                        break;
                    case TypeCode.Int16:
                        type = typeof(short);
                        break;
                    case TypeCode.Int32:
                        type = typeof(int);
                        break;
                    case TypeCode.Int64:
                        type = typeof(long);
                        break;
                    default:
                        type = Enum.GetUnderlyingType(type);
                        break;
                }
                return CastTypeToOpCode(type);
            }
            if (type.Equals(typeof(int)))
                return OpCodes.Ldind_I4;
            if (type.Equals(typeof(short)))
                return OpCodes.Ldind_I2;
            if (type.Equals(typeof(long)))
                return OpCodes.Ldind_I8;
            if (type.Equals(typeof(float)))
                return OpCodes.Ldind_R4;
            if (type.Equals(typeof(double)))
                return OpCodes.Ldind_R8;
            if (type.Equals(typeof(ushort)))
                return OpCodes.Ldind_U2;
            if (type.Equals(typeof(uint)))
                return OpCodes.Ldind_U4;
            if (type.Equals(typeof(byte)))
                return OpCodes.Ldind_U1;
            if (type.Equals(typeof(sbyte)))
                return OpCodes.Ldind_I1;
            // ulong shares the signed 8-byte load, because the bits read are the same.
            if (type.Equals(typeof(ulong)))
                return OpCodes.Ldind_I8;
            // bool is stored as one byte, so it uses the unsigned 1-byte load.
            if (type.Equals(typeof(bool)))
                return OpCodes.Ldind_U1;
            throw new ArgumentException("OpCode for Type " + type + " not supported!");
        }

        private FieldBuilder BuildHandlerField(TypeBuilder typeBuilder)
        {
            return typeBuilder.DefineField("handler", typeof(IInvocationHandler), FieldAttributes.Public);
        }

        /// <summary>
        /// The emitted constructor calls object's parameterless constructor on this, then stores
        /// argument 1 in the handler field.
        /// </summary>
        private void BuildConstructor(TypeBuilder typeBuilder, FieldBuilder handlerField)
        {
            ILGenerator generator = typeBuilder.DefineConstructor(
                MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(IInvocationHandler) }).GetILGenerator();
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Call, typeof(object).GetConstructor(new Type[0]));
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldarg_1);
            generator.Emit(OpCodes.Stfld, handlerField);
            generator.Emit(OpCodes.Ret);
        }
        #endregion

        #region Interfaceimplementation

        // FindInterfaces returns the bases of the bases too: leave out those that the list being built already holds
        private bool DelegateTypeFilter(Type type, object criteria)
        {
            return Array.IndexOf((Type[])criteria, type) < 0;
        }

        /// <summary>
        /// Recurses into base interfaces before the interface itself. FindInterfaces is filtered
        /// against the list of the current level, so a base already named there is not built twice
        /// at this level. A class passed in throws ArgumentException.
        /// </summary>
        private void BuildInterfaceImpl(TypeBuilder typeBuilder, Type[] interfaces, FieldBuilder handlerField)
        {
            foreach (Type interfc in interfaces)
            {
                if (!interfc.IsInterface)
                {
                    throw new ArgumentException("Expect Interface!");
                }
                Type[] interfaceTree = interfc.FindInterfaces(DelegateTypeFilter, interfaces);

                BuildInterfaceImpl(typeBuilder, interfaceTree, handlerField);
                List<PropertyBuilder> propertiesBuilder = BuildPropertiesImpl(typeBuilder, interfc);
                BuildMethodsImpl(typeBuilder, interfc, propertiesBuilder, handlerField);
            }
        }

        private List<PropertyBuilder> BuildPropertiesImpl(TypeBuilder typeBuilder, Type interfc)
        {
            List<PropertyBuilder> properties = new List<PropertyBuilder>();
            foreach (PropertyInfo propInfo in interfc.GetProperties())
            {
                // Indexer parameters are not copied (null), so each property is defined without
                // index parameters.
                properties.Add(typeBuilder.DefineProperty(propInfo.Name, propInfo.Attributes, propInfo.PropertyType, null));
            }
            return properties;
        }

        /// <summary>
        /// GetMethods on an interface also returns property accessors, so getters and setters get
        /// their bodies here too.
        /// </summary>
        private void BuildMethodsImpl(TypeBuilder typeBuilder, Type interfc, List<PropertyBuilder> propertiesBuilder, FieldBuilder handlerField)
        {
            foreach (MethodInfo method in interfc.GetMethods())
            {
                List<Type> parameterTypes = new List<Type>();
                foreach (System.Reflection.ParameterInfo info in method.GetParameters())
                {
                    parameterTypes.Add(info.ParameterType);
                }

                MethodAttributes methodAttributes;
                // FamANDAssem | Family together equal the Public access bits. Virtual lets the
                // public method implement the interface method by matching name and signature.
                if (method.Name.StartsWith("set_") || method.Name.StartsWith("get_"))
                {
                    methodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.SpecialName;
                }
                else
                {
                    methodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual;
                }

                MethodBuilder methodBuilder = typeBuilder.DefineMethod(
                        method.Name, methodAttributes, CallingConventions.Standard, method.ReturnType, parameterTypes.ToArray());

                if (method.Name.StartsWith("set_") || method.Name.StartsWith("get_"))
                {
                    foreach (PropertyBuilder propertyBuilder in propertiesBuilder)
                    {
                        // Substring(4) strips the four-character "get_" or "set_" prefix, so
                        // "get_Count" binds to the property named "Count" defined above.
                        if (propertyBuilder != null && propertyBuilder.Name.Equals(method.Name.Substring(4)))
                        {
                            if (methodBuilder.Name.StartsWith("set_"))
                            {
                                propertyBuilder.SetSetMethod(methodBuilder);
                            }
                            else
                            {
                                propertyBuilder.SetGetMethod(methodBuilder);
                            }
                        }
                    }
                }
                BuildMethodIL(methodBuilder, parameterTypes, handlerField);
            }
        }

        /// <summary>
        /// Locals: 0 holds the current MethodBase and 1 the return value if there is one. The
        /// argument array follows at localIndex, which is 1 for a void method and 2 otherwise. For
        /// int Sum(int a, int b) the array is local 2 with length 2.
        /// </summary>
        private void BuildMethodIL(MethodBuilder builder, List<Type> parameters, FieldBuilder handlerField)
        {
            int localIndex = 1;
            ILGenerator generator = builder.GetILGenerator();
            generator.DeclareLocal(typeof(MethodBase));
            if (builder.ReturnType != typeof(void))
            {
                generator.DeclareLocal(builder.ReturnType);
                localIndex = 2;
            }
            generator.DeclareLocal(typeof(object[]));

            //invoke method
            generator.Emit(OpCodes.Call, typeof(MethodBase).GetMethod("GetCurrentMethod"));
            // Inside the proxy, GetCurrentMethod returns the proxy's own method, not the interface
            // method, and that is what the handler receives.
            generator.Emit(OpCodes.Stloc_0);
            // The stack is built up as handler (the call target), this (the proxy), then the
            // MethodBase, in the order Invoke takes them.
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldfld, handlerField);
            generator.Emit(OpCodes.Ldarg_0);
            generator.Emit(OpCodes.Ldloc_0);

            //method parameters
            generator.Emit(OpCodes.Ldc_I4, parameters.Count);
            generator.Emit(OpCodes.Newarr, typeof(object));

            // The array is stored and reloaded so that one copy stays on the stack for Invoke
            // while each loop pass consumes another copy. With no parameters, the new empty array
            // is passed directly.
            if (parameters.Count > 0)
            {
                generator.Emit(OpCodes.Stloc, (short)localIndex);
                generator.Emit(OpCodes.Ldloc, (short)localIndex);
            }
            for (int index = 0; index < parameters.Count; index++)
            {
                generator.Emit(OpCodes.Ldc_I4, index);
                // Argument 0 is this, so parameter index i is argument i + 1.
                generator.Emit(OpCodes.Ldarg, (index + 1));
                // Stelem_Ref needs an object reference, so value-type arguments are boxed first.
                if (parameters[index].IsValueType)
                    generator.Emit(OpCodes.Box, parameters[index].UnderlyingSystemType);
                generator.Emit(OpCodes.Stelem_Ref);
                // Reloads the array so that a reference to it stays on the stack after each
                // element store, ready for the next pass or for Invoke.
                generator.Emit(OpCodes.Ldloc, (short)localIndex);
            }
            generator.Emit(OpCodes.Callvirt, typeof(IInvocationHandler).GetMethod("Invoke"));
            if (builder.ReturnType != typeof(void))
            {
                // Reference results are cast to the declared type; value results are unboxed to an
                // address and read through the matching Ldind opcode.
                if (!builder.ReturnType.IsValueType)
                {
                    generator.Emit(OpCodes.Castclass, builder.ReturnType);
                }
                else
                {
                    generator.Emit(OpCodes.Unbox, builder.ReturnType);
                    generator.Emit(CastTypeToOpCode(builder.ReturnType));
                }
                // The result passes through local 1 and a branch to the very next instruction
                // before it is reloaded and returned.
                generator.Emit(OpCodes.Stloc, (short)1);
                Label endLabel = generator.DefineLabel();
                generator.Emit(OpCodes.Br_S, endLabel);
                generator.MarkLabel(endLabel);
                generator.Emit(OpCodes.Ldloc, (short)1);
            }
            else
            {
                // For a void method, the value Invoke returned is dropped so that the stack is
                // empty at Ret.
                generator.Emit(OpCodes.Pop);
            }
            generator.Emit(OpCodes.Ret);
        }
        #endregion
    }
}
