// A small host that starts QuadaLia under Mono and gives it the two COM services that Windows
// gives and Mono lacks: Type.GetTypeFromProgID finds the stand-in Outlook by its [ProgId], and
// Marshal.ReleaseComObject releases the stand-ins' objects. A third prefix lets the program find
// another running copy by its name, which Mono can't. All are Harmony prefixes on the running
// Mono; src/ stays as it is.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using HarmonyLib;

namespace OutlookHost
{
    public static class Host
    {
        private static bool installed;

        /// <summary>
        /// Runs QuadaLia.exe in a fresh domain based in this folder, so that it is the entry
        /// assembly there: its product name, StartupPath and settings are its own.
        /// </summary>
        public static int Main(string[] args)
        {
            string folder = Path.GetDirectoryName(typeof(Host).Assembly.Location);
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = folder;
            AppDomain domain = AppDomain.CreateDomain("QuadaLia", null, setup);
            domain.DoCallBack(new CrossAppDomainDelegate(Install));
            return domain.ExecuteAssembly(Path.Combine(folder, "QuadaLia.exe"), args);
        }

        public static void Install()
        {
            if (installed)
            {
                return;
            }
            Harmony harmony = new Harmony("QuadaLia.OutlookHost");
            Prefix(harmony, typeof(Type), "GetTypeFromProgID", typeof(string), typeof(bool));
            Prefix(harmony, typeof(Marshal), "ReleaseComObject", typeof(object));
            Prefix(harmony, typeof(Process), "GetProcessesByName", typeof(string));
            installed = true;
        }

        /// <summary>
        /// Puts this class's method of the same name in front of the public method.
        /// </summary>
        private static void Prefix(Harmony harmony, Type type, string name, params Type[] parameters)
        {
            harmony.Patch(type.GetMethod(name, parameters), new HarmonyMethod(typeof(Host).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)));
        }

        /// <summary>
        /// A ProgID that a [ProgId] of the stand-in Outlook names gives that class; any other gives
        /// null, as an unregistered ProgID does.
        /// </summary>
        private static bool GetTypeFromProgID(string __0, ref Type __result)
        {
            __result = null;
            foreach (Type type in typeof(Microsoft.Office.Interop.Outlook.ApplicationClass).Assembly.GetTypes())
            {
                foreach (ProgIdAttribute progId in type.GetCustomAttributes(typeof(ProgIdAttribute), false))
                {
                    if (progId.Value == __0)
                    {
                        __result = type;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Mono names every other Mono process after the runtime, so the program's name finds no
        /// other copy; here the processes that run this host are the program's copies.
        /// </summary>
        private static bool GetProcessesByName(string __0, ref Process[] __result)
        {
            if (__0 != "QuadaLia")
            {
                return true;
            }
            List<Process> copies = new List<Process>();
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    string[] arguments = File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0');
                    if (Path.GetFileName(arguments[0]).StartsWith("mono") && Array.Exists(arguments, argument => Path.GetFileName(argument) == "OutlookHost.exe"))
                    {
                        copies.Add(process);
                    }
                }
                catch (IOException)
                {
                }
            }
            __result = copies.ToArray();
            return false;
        }

        /// <summary>
        /// An object of the stand-ins is released without error and gives 0; any other goes on to
        /// Mono's own.
        /// </summary>
        private static bool ReleaseComObject(object __0, ref int __result)
        {
            if (__0 != null && (__0.GetType().Assembly == typeof(Microsoft.Office.Interop.Outlook.ApplicationClass).Assembly
                || __0.GetType().Assembly == typeof(MAPIConcubine.Fabric).Assembly))
            {
                __result = 0;
                return false;
            }
            return true;
        }
    }
}
