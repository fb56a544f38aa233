/*
 * Forwards each static entry point to the method of the same name on FahrpultEntryPoints in the
 * ZusiFahrpultTest assembly, which is found at run time by reflection. Every method first makes
 * sure the lib folder under _InstSetup is on the app domain's probing path. It then loads that
 * assembly by name and invokes the target with the executing assembly and the number 4 ahead of
 * its own arguments. The only shared state is the flag guarding the path append, so no call order
 * is needed: whichever method runs first adds the path. The three string methods turn any failure
 * into its message text, while the others let exceptions through.
 */
using System;
using System.Reflection;

namespace ZusiDllExportTest2
{
    public class FahrpultBridge 
    {
        /// <summary>
        /// Set by the first call of any method, so the probing path is appended only once per app
        /// domain; every method checks it before appending.
        /// </summary>
        private static bool AddedPrivatePath = false;
        
        /// <param name="parent">Handle des übergeordneten Fensters</param>
        public static void Config(System.IntPtr parent)
        {
            // The bridge's own assembly goes to the target as its first argument.
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Passed to every target as its second argument, ahead of the caller's own values.
            int clr = 4;
            if(!AddedPrivatePath)
                AppDomain.CurrentDomain.AppendPrivatePath(@"_InstSetup\lib\driversdesk\lib");
            AddedPrivatePath = true;
            // Resolved through the probing path added above; if the assembly can't be found, the
            // exception leaves Config uncaught.
            Assembly assemblyTemp = Assembly.Load("ZusiFahrpultTest"); 
            // Exceptions thrown inside the target come back from Invoke wrapped in a
            // TargetInvocationException.
            assemblyTemp.GetType("ZusiCLIProject.FileLibrary.Zusi3.FahrpultEntryPoints").GetMethod("Config").Invoke(null, new object[]{ assembly, clr, parent});
        }
        
        public static string Autor()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                int clr = 4;
                if(!AddedPrivatePath)
                    AppDomain.CurrentDomain.AppendPrivatePath(@"_InstSetup\lib\driversdesk\lib");
                AddedPrivatePath = true;
                Assembly assemblyTemp = Assembly.Load("ZusiFahrpultTest");
                return (string)assemblyTemp.GetType("ZusiCLIProject.FileLibrary.Zusi3.FahrpultEntryPoints").GetMethod("Autor").Invoke(null, new object[]{ assembly, clr});
            }
            catch (System.Exception ex)
            {
                // The caller gets failures as the returned text: for example, a missing assembly
                // yields the load error's message instead of the target's string.
                return ex.Message;
            }
        }
        
        public static string Bezeichnung()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                int clr = 4;
                if(!AddedPrivatePath)
                    AppDomain.CurrentDomain.AppendPrivatePath(@"_InstSetup\lib\driversdesk\lib");
                AddedPrivatePath = true;
                Assembly assemblyTemp = Assembly.Load("ZusiFahrpultTest");
                return (string)assemblyTemp.GetType("ZusiCLIProject.FileLibrary.Zusi3.FahrpultEntryPoints").GetMethod("Bezeichnung").Invoke(null, new object[]{ assembly, clr});
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }
        
        public static string dllVersion()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                int clr = 4;
                if(!AddedPrivatePath)
                    AppDomain.CurrentDomain.AppendPrivatePath(@"_InstSetup\lib\driversdesk\lib");
                AddedPrivatePath = true;
                Assembly assemblyTemp = Assembly.Load("ZusiFahrpultTest");
                return (string)assemblyTemp.GetType("ZusiCLIProject.FileLibrary.Zusi3.FahrpultEntryPoints").GetMethod("dllVersion").Invoke(null, new object[]{ assembly, clr});
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }
        
        public static int Befehlzahl()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            int clr = 4;
            if(!AddedPrivatePath)
                AppDomain.CurrentDomain.AppendPrivatePath(@"_InstSetup\lib\driversdesk\lib");
            AddedPrivatePath = true;
            Assembly assemblyTemp = Assembly.Load("ZusiFahrpultTest");
            // The boxed result is unboxed to int; a target returning another type throws
            // InvalidCastException here, and nothing catches it.
            return (int)assemblyTemp.GetType("ZusiCLIProject.FileLibrary.Zusi3.FahrpultEntryPoints").GetMethod("Befehlzahl").Invoke(null, new object[]{ assembly, clr});
        }
        
        /// <param name="pGeraeteEingabe">Zeiger zu den Zuständen</param>
        /// <param name="AnzEin">Anzahl der Zustände in pGeraeteEingabe</param>
        /// <param name="pZustandAusgabe">Zeiger zu den ausgegebenen Befehlen</param>
        public static void Berechnen(System.IntPtr pGeraeteEingabe, int AnzEin, System.IntPtr pZustandAusgabe)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            int clr = 4;
            if(!AddedPrivatePath)
                AppDomain.CurrentDomain.AppendPrivatePath(@"_InstSetup\lib\driversdesk\lib");
            AddedPrivatePath = true;
            Assembly assemblyTemp = Assembly.Load("ZusiFahrpultTest");
            // The two pointers and the count are passed on unchanged; the bridge neither reads nor
            // checks the memory they point to.
            assemblyTemp.GetType("ZusiCLIProject.FileLibrary.Zusi3.FahrpultEntryPoints").GetMethod("Berechnen").Invoke(null, new object[]{ assembly, clr, pGeraeteEingabe, AnzEin, pZustandAusgabe});
        }
        
        public static void Grundzustand()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            int clr = 4;
            if(!AddedPrivatePath)
                AppDomain.CurrentDomain.AppendPrivatePath(@"_InstSetup\lib\driversdesk\lib");
            AddedPrivatePath = true;
            Assembly assemblyTemp = Assembly.Load("ZusiFahrpultTest");
            // Like Config, this returns nothing and lets any load or invocation failure propagate
            // to the caller.
            assemblyTemp.GetType("ZusiCLIProject.FileLibrary.Zusi3.FahrpultEntryPoints").GetMethod("Grundzustand").Invoke(null, new object[]{ assembly, clr});
        }
    }
}
