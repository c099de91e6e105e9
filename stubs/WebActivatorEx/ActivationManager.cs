// Stand-in for WebActivatorEx, which NuGet does not serve here: its start and shutdown attributes,
// run at application pre-start and when the application ends.
using System;
using System.Reflection;
using System.Web;
using System.Web.Compilation;

[assembly: PreApplicationStartMethod(typeof(WebActivatorEx.ActivationManager), "Run")]

namespace WebActivatorEx
{
    public abstract class MethodAttribute : Attribute
    {
        protected MethodAttribute(Type type, string methodName)
        {
            Type = type;
            MethodName = methodName;
        }

        public Type Type { get; private set; }
        public string MethodName { get; private set; }

        public void InvokeMethod()
        {
            Type.GetMethod(MethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PreApplicationStartMethodAttribute : MethodAttribute
    {
        public PreApplicationStartMethodAttribute(Type type, string methodName) : base(type, methodName) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ApplicationShutdownMethodAttribute : MethodAttribute
    {
        public ApplicationShutdownMethodAttribute(Type type, string methodName) : base(type, methodName) { }
    }

    public static class ActivationManager
    {
        public static void Run()
        {
            RunMethods(typeof(PreApplicationStartMethodAttribute));
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => RunMethods(typeof(ApplicationShutdownMethodAttribute));
        }

        private static void RunMethods(Type attributeType)
        {
            foreach (Assembly assembly in BuildManager.GetReferencedAssemblies())
            {
                // Methods run in the order the assembly returns the attributes. WebActivatorEx
                // sorts them by an Order property, which this stub lacks.
                foreach (MethodAttribute attribute in assembly.GetCustomAttributes(attributeType, false))
                {
                    attribute.InvokeMethod();
                }
            }
        }
    }
}
