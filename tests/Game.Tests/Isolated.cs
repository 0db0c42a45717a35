using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

namespace Game.Tests
{
    /// <summary>
    /// Runs a test body in a fresh load of the game (its static state starts anew, as in a new
    /// process) with GAME_DATA pointing at the given data folder.
    /// </summary>
    public static class Isolated
    {
        private static readonly string[] Fresh = { "Game", "Stubs", "Host", "Game.Tests" };

        public static string NewDataFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The body is a lambda of the test class; its captured strings and numbers are handed
        /// over, everything else is rebuilt inside the fresh load.
        /// </summary>
        public static void Run(Action body, string dataFolder = null)
        {
            Environment.SetEnvironmentVariable("GAME_DATA", dataFolder ?? NewDataFolder());
            var context = new FreshContext();
            try
            {
                var assembly = context.LoadFromAssemblyName(typeof(Isolated).Assembly.GetName());
                var type = assembly.GetType(body.Method.DeclaringType.FullName, true);
                var method = type.GetMethod(body.Method.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                object target = null;
                if (!method.IsStatic)
                {
                    target = RuntimeHelpers.GetUninitializedObject(type);
                    foreach (var field in body.Method.DeclaringType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        type.GetField(field.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, field.GetValue(body.Target));
                    }
                }
                try
                {
                    method.Invoke(target, null);
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
            finally
            {
                context.Unload();
            }
        }

        private class FreshContext : AssemblyLoadContext
        {
            public FreshContext() : base(true)
            {
            }

            protected override Assembly Load(AssemblyName name)
            {
                if (Array.IndexOf(Fresh, name.Name) < 0)
                {
                    return null;
                }
                return LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
            }
        }
    }
}
