/*
 * Finds and runs interaction methods by reflection. GetInteractionOptions scans an object's public
 * instance methods for InteractionAttribute. It requires each marked method to return a
 * UnitInteractionResult and wraps it together with its target object. Execute later invokes the
 * wrapped method on that target.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VoidKingdoms.Game
{
    public class UnitInteractionOption
    {
        public readonly object interactionTarget;
        public readonly MethodInfo interactionMethod;
        public readonly InteractionAttribute interactionAttribute;

        public UnitInteractionOption(object interactionTarget, MethodInfo interactionMethod)
        {
            this.interactionTarget = interactionTarget;
            this.interactionMethod = interactionMethod;
            this.interactionAttribute = interactionMethod.GetCustomAttribute<InteractionAttribute>();
        }

        /// <summary>
        /// Falls back to the method's own name when the attribute gives no name.
        /// </summary>
        public string Name => interactionAttribute.Name ?? interactionMethod.Name;

        public UnitInteractionResult Execute(UnitInteractAction interaction)
        {
            var methodParams = interactionMethod.GetParameters();

            // Only two signatures are accepted: no parameters, or exactly one parameter whose type
            // is UnitInteractAction itself. Any other signature throws here, at call time, not
            // when the options are gathered.
            if (methodParams.Length == 0)
                return (UnitInteractionResult)interactionMethod.Invoke(interactionTarget, Array.Empty<object>());
            else if (methodParams.Length == 1 && methodParams[0].ParameterType == typeof(UnitInteractAction))
                return (UnitInteractionResult)interactionMethod.Invoke(interactionTarget, new object[] { interaction });
            else
                throw new InvalidOperationException("Interaction method has invalid parameters: " + interactionTarget.GetType().Name + "." + interactionMethod.Name);
        }

        public static void GetInteractionOptions(object interactionTarget, List<UnitInteractionOption> options)
        {
            var type = interactionTarget.GetType();
            var methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public);

            foreach (var method in methods)
            {
                var attribute = method.GetCustomAttribute<InteractionAttribute>();

                if (attribute == null)
                    continue;

                // IsAssignableFrom also admits methods returning a subtype of
                // UnitInteractionResult. A bad method throws after earlier options were already
                // appended to the caller's list.
                if (!typeof(UnitInteractionResult).IsAssignableFrom(method.ReturnType))
                    throw new InvalidOperationException("Interaction method has invalid return type, must be type of UnitInteractionResult: " + type.Name + "." + method.Name);

                options.Add(new UnitInteractionOption(interactionTarget, method));
            }
        }
    }
}
