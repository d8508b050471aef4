using System;
using Microsoft.Deployment.WindowsInstaller;

namespace Tests
{
    /// <summary>The session as the example (the installer's part) makes it.</summary>
    internal static class Installer
    {
        public static Session Session(string customActionData)
        {
            Session session = Microsoft.Deployment.WindowsInstaller.Session.FromHandle((IntPtr)1, false);
            session["CustomActionData"] = customActionData;
            return session;
        }
    }
}
