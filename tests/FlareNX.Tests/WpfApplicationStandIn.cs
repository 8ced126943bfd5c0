// STAND-IN (tests only): the WPF runtime is not on these machines, so the test host cannot load
// PresentationFramework. This emits a minimal System.Windows.Application in an assembly of that
// name, with the two members the view models call (Current, Shutdown), and hands it to the runtime
// when PresentationFramework is asked for. Shutdown only records that it was called.
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace FlareNX.Tests
{
    public static class WpfApplicationStandIn
    {
        private static Assembly _loaded;

        public static bool ShutdownCalled => (bool)_loaded.GetType("System.Windows.Application").GetField("ShutdownCalled").GetValue(null);

        [ModuleInitializer]
        internal static void Register()
        {
            var assembly = new PersistedAssemblyBuilder(new AssemblyName("PresentationFramework"), typeof(object).Assembly);
            var application = assembly.DefineDynamicModule("PresentationFramework")
                                      .DefineType("System.Windows.Application", TypeAttributes.Public | TypeAttributes.Class);
            var shutdownCalled = application.DefineField("ShutdownCalled", typeof(bool), FieldAttributes.Public | FieldAttributes.Static);
            var constructor = application.DefineDefaultConstructor(MethodAttributes.Public);

            var getCurrent = application.DefineMethod("get_Current", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.SpecialName, application, null);
            var il = getCurrent.GetILGenerator();
            il.Emit(OpCodes.Newobj, constructor);
            il.Emit(OpCodes.Ret);
            application.DefineProperty("Current", PropertyAttributes.None, application, null).SetGetMethod(getCurrent);

            il = application.DefineMethod("Shutdown", MethodAttributes.Public).GetILGenerator();
            il.Emit(OpCodes.Ldc_I4_1);
            il.Emit(OpCodes.Stsfld, shutdownCalled);
            il.Emit(OpCodes.Ret);
            application.CreateType();
            var image = new MemoryStream();
            assembly.Save(image);

            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                if (name.Name != "PresentationFramework") return null;
                image.Position = 0;
                return _loaded ??= context.LoadFromStream(image);
            };
        }
    }
}
