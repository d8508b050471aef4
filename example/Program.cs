/*
 * Loads an assembly by name, finds a public static method named by the
 * "Assembly!Namespace.Class.Method" argument, and calls it with a Windows Installer session,
 * putting the optional second argument into CustomActionData first. It prints the returned
 * ActionResult and exits with 0 for Success, 1 for any other result and 2 for bad usage or a
 * missing method.
 */
using System;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;

namespace RunCustomAction
{
    /// <summary>
    /// Plays the installer's part: runs one [CustomAction] method with a session, as Windows
    /// Installer does. Usage: RunCustomAction.exe Assembly!Namespace.Class.Method [CustomActionData]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // For "Lib!Ns.Actions.Go" the split gives ["Lib", "Ns.Actions.Go"]. A second '!' or a
            // right part without a dot fails the check below.
            string[] entryPoint = args.Length > 0 ? args[0].Split('!') : new string[0];
            if (entryPoint.Length != 2 || entryPoint[1].LastIndexOf('.') < 0)
            {
                Console.Error.WriteLine("usage: RunCustomAction.exe Assembly!Namespace.Class.Method [CustomActionData]");
                return 2;
            }

            // Splitting at the last dot keeps the namespace in the type name: "Ns.Actions.Go"
            // gives type "Ns.Actions" and method "Go".
            int methodStart = entryPoint[1].LastIndexOf('.');
            // With throwOnError true a missing type throws here, so only a missing method reaches
            // the exit-code-2 branch below.
            Type type = Assembly.Load(entryPoint[0]).GetType(entryPoint[1].Substring(0, methodStart), true);
            MethodInfo method = type.GetMethod(entryPoint[1].Substring(methodStart + 1), BindingFlags.Public | BindingFlags.Static);
            if (method == null)
            {
                Console.Error.WriteLine("no custom action " + args[0]);
                return 2;
            }

            Session session = Session.FromHandle((IntPtr)1, false);
            if (args.Length > 1)
            {
                // Set before the call so the action can read it from the session.
                session["CustomActionData"] = args[1];
            }

            // The cast and argument array assume the method takes one Session and returns
            // ActionResult.
            ActionResult result = (ActionResult)method.Invoke(null, new object[] { session });
            Console.WriteLine(result);
            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
