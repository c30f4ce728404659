// A small replacement of MonoMod's HookEndpointManager, whose package isn't to be had here: it
// hands the detour itself to Harmony. Only instance methods with no parameters and no result are
// hooked.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, List<Delegate>> hooksByMethod = new Dictionary<MethodBase, List<Delegate>>();

        /// <summary>
        /// Set while orig runs the method's own body, so that the prefix lets it through once.
        /// </summary>
        [ThreadStatic]
        private static MethodBase runningOriginal;

        /// <summary>
        /// A call of the method runs the hook with (orig, self); several hooks chain, the last
        /// added outermost.
        /// </summary>
        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            if (!hooksByMethod.TryGetValue(method, out var hooks))
            {
                hooksByMethod[method] = hooks = new List<Delegate>();
                harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
            }
            hooks.Add(hookDelegate);
        }

        /// <summary>
        /// Takes off the hook equal to the one given; once none is left the method runs as before.
        /// </summary>
        public static void Remove(MethodBase method, Delegate hookDelegate)
        {
            if (!hooksByMethod.TryGetValue(method, out var hooks) || !hooks.Remove(hookDelegate))
            {
                return;
            }
            if (hooks.Count == 0)
            {
                hooksByMethod.Remove(method);
                harmony.Unpatch(method, HarmonyPatchType.Prefix, harmony.Id);
            }
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance)
        {
            if (Equals(runningOriginal, __originalMethod))
            {
                runningOriginal = null;
                return true;
            }
            var hooks = hooksByMethod[__originalMethod].ToArray();
            Run(__originalMethod, hooks, hooks.Length - 1, __instance);
            return false;
        }

        /// <summary>
        /// Runs hooks[index] with an orig that runs the hooks below it, and below the last the
        /// method's own body.
        /// </summary>
        private static void Run(MethodBase method, Delegate[] hooks, int index, object self)
        {
            if (index < 0)
            {
                runningOriginal = method;
                method.Invoke(self, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
            var hook = hooks[index];
            var origSelf = Expression.Parameter(method.DeclaringType, "self");
            var orig = Expression.Lambda(hook.Method.GetParameters()[0].ParameterType,
                Expression.Call(typeof(HookEndpointManager).GetMethod(nameof(Run), BindingFlags.Static | BindingFlags.NonPublic),
                    Expression.Constant(method, typeof(MethodBase)), Expression.Constant(hooks), Expression.Constant(index - 1), Expression.Convert(origSelf, typeof(object))),
                origSelf).Compile();
            hook.Method.Invoke(hook.Target, BindingFlags.DoNotWrapExceptions, null, new[] { orig, self }, null);
        }
    }
}
