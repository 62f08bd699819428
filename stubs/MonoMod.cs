// Stand-in for MonoMod's HookGen (MonoMod.RuntimeDetour.HookGen), working on Lib.Harmony: a hook
// added to a method runs in its place as hook(orig, self, args...), and orig runs the hook added
// before it or, for the first, the method's own body. Only methods returning void are hooked here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new("MonoMod.RuntimeDetour.HookGen");
        // Each hook with its orig, built once when the hook is added.
        private static readonly Dictionary<MethodBase, List<(Delegate hook, Delegate orig)>> hooks = [];

        // Set by orig just before it calls the method, so that the prefix lets the body run.
        [ThreadStatic]
        private static bool runOriginal;

        public static void Add(MethodBase method, Delegate hook)
        {
            if (!hooks.TryGetValue(method, out var methodHooks))
            {
                hooks[method] = methodHooks = [];
                harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
            }
            var index = methodHooks.Count;
            var origType = hook.Method.GetParameters()[0].ParameterType;
            var parameters = origType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            Action<object[]> next = method.IsStatic
                ? origArgs => CallHook(method, index - 1, null, origArgs)
                : origArgs => CallHook(method, index - 1, origArgs[0], origArgs.Skip(1).ToArray());
            var orig = Expression.Lambda(origType,
                Expression.Invoke(Expression.Constant(next), Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object))))),
                parameters).Compile();
            methodHooks.Add((hook, orig));
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args)
        {
            if (runOriginal)
            {
                runOriginal = false;
                return true;
            }
            CallHook(__originalMethod, hooks[__originalMethod].Count - 1, __instance, __args);
            return false;
        }

        // Hook index -1 is the method's own body.
        private static void CallHook(MethodBase method, int index, object self, object[] args)
        {
            if (index < 0)
            {
                runOriginal = true;
                method.Invoke(self, BindingFlags.DoNotWrapExceptions, null, args, null);
                return;
            }
            var (hook, orig) = hooks[method][index];
            var hookArgs = method.IsStatic ? args.Prepend(orig) : args.Prepend(self).Prepend(orig);
            hook.Method.Invoke(hook.Target, BindingFlags.DoNotWrapExceptions, null, hookArgs.ToArray(), null);
        }
    }
}
