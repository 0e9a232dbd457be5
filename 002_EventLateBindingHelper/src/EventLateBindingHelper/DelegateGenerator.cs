/*
 * Builds a delegate of a given delegate type that forwards its arguments to a chosen method on a
 * target object. It first checks parameter counts and types with Assert.IsTrue, then emits a
 * DynamicMethod whose first parameter is the target. That method loads every argument, boxes where
 * needed, calls the method and adjusts the return value; the target is bound last.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

using Utilities;

namespace EventLateBindingHelper
{
    public class DelegateGenerator
    {
        public static Delegate CreateEventHandlerMethod(Type createdEventType, MethodInfo invokedMethod, object invocationTarget)
        {
            // Reads the Invoke signature of the delegate type, which is the shape the generated
            // handler must match.
            MethodInfo createdTypeMethod = (MethodInfo)createdEventType.GetMember("Invoke")[0];
            ParameterInfo[] createdMethodParameters = createdTypeMethod.GetParameters();
            ParameterInfo[] invokedMethodParameters = invokedMethod.GetParameters();

            Assert.IsTrue(createdMethodParameters.Length == invokedMethodParameters.Length, "Both created delegate and invoked method must have the same parameters count.");

            for (int i = 0; i < createdMethodParameters.Length; ++i)
            {
                // Each delegate argument goes straight to the matching parameter, so an EventArgs
                // argument fits an object parameter but not the reverse.
                Assert.IsTrue(invokedMethodParameters[i].ParameterType.IsAssignableFrom(createdMethodParameters[i].ParameterType), "Created event handler parameter types must assinable to invoked method parameters types.");
            }

            if (createdTypeMethod.ReturnType != typeof(void))
            {
                // A void delegate accepts any invoked method, because its result is popped later.
                Assert.IsTrue(invokedMethod.ReturnType != typeof(void) && createdTypeMethod.ReturnType.IsAssignableFrom(invokedMethod.ReturnType), "Invoked method return type must assinable to created event handler return type.");
            }

            String invokerName = invokedMethod.Name + "DynamicInvoker";

            // Slot 0 holds the target; for EventHandler and a target of type T this gives [T,
            // object, EventArgs].
            Type[] parameterTypes = new Type[createdMethodParameters.Length + 1];
            parameterTypes[0] = invocationTarget.GetType();
            for (int i = 0; i < createdMethodParameters.Length; ++i)
            {
                parameterTypes[i + 1] = createdMethodParameters[i].ParameterType;
            }

            // DynamicMethod takes null to mean a void return.
            Type returnType = createdTypeMethod.ReturnType == typeof(void) ? null : createdTypeMethod.ReturnType;
            DynamicMethod dynamicMethod = new DynamicMethod(invokerName, returnType, parameterTypes, invocationTarget.GetType());

            ILGenerator generator = dynamicMethod.GetILGenerator();
            // Loads argument 0, the target, and then every delegate argument in order for the
            // call.
            for (short i = 0; i < invokedMethodParameters.Length + 1; ++i)
            {
                generator.Emit(OpCodes.Ldarg_S, i);
                // A value type passed to a reference type parameter must be boxed.
                if (i > 0 && parameterTypes[i].IsValueType && !invokedMethodParameters[i - 1].ParameterType.IsValueType)
                {
                    generator.Emit(OpCodes.Box, parameterTypes[i]);
                }
            }

            // Call binds directly to invokedMethod without virtual dispatch.
            generator.EmitCall(OpCodes.Call, invokedMethod, null);
            // A void delegate drops the invoked method's return value.
            if (returnType == null && invokedMethod.ReturnType != typeof(void))
            {
                generator.Emit(OpCodes.Pop);
            }
            // A value type returned as a reference type must be boxed.
            else if (returnType != null && invokedMethod.ReturnType.IsValueType && !returnType.IsValueType)
            {
                generator.Emit(OpCodes.Box, invokedMethod.ReturnType);
            }
            generator.Emit(OpCodes.Ret);

            // Binding the target fills slot 0, so the delegate exposes only the parameters of the
            // delegate type.
            return dynamicMethod.CreateDelegate(createdEventType, invocationTarget);
        }
    }
}
