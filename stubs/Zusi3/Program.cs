// Stand-in für Zusi 3: tut nur Zusis Teil gegenüber einer Fahrpult-DLL (FPT2).
// Setzt DatenVerzeichnis in der Registry, lädt die DLL, ruft ihre Funktionen beim Namen auf
// und lässt Tastendrücke über die Nachrichtenschlange des eigenen Threads laufen.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Zusi3
{
    public static class Program
    {
        [DllImport("user32.dll")]
        static extern int PostThreadMessageA(int idThread, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern int PeekMessageA(byte[] lpMsg, IntPtr hWnd, int wMsgFilterMin, int wMsgFilterMax, int wRemoveMsg);

        [DllImport("kernel32.dll")]
        static extern int GetCurrentThreadId();

        const int WM_KEYDOWN = 0x100;
        const int WM_KEYUP = 0x101;
        const int PM_REMOVE = 1;
        const int Zeilenlaenge = 11;

        static Type fahrpult;

        static object Rufe(string name, params object[] args)
        {
            return fahrpult.GetMethod(name).Invoke(null, args);
        }

        public static int Main(string[] args)
        {
            string basis = AppDomain.CurrentDomain.BaseDirectory;
            string datenVerzeichnis = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(basis, "Zusi3Daten"));
            string pultDll = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(basis, "_InstSetup", "lib", "driversdesk", "ZusiDllExportTest2.dll"));

            // wie Zusis Setup
            Directory.CreateDirectory(datenVerzeichnis);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Zusi3", "DatenVerzeichnis", datenVerzeichnis);

            fahrpult = Assembly.LoadFrom(pultDll).GetType("ZusiDllExportTest2.FahrpultBridge", true);
            Console.WriteLine("Bezeichnung: " + Rufe("Bezeichnung"));
            Console.WriteLine("Autor: " + Rufe("Autor"));
            Console.WriteLine("dllVersion: " + Rufe("dllVersion"));
            Rufe("Grundzustand");
            Console.WriteLine("Eingabe: config | + KEY | - KEY (KEY als 0x.. oder dezimal)");

            string zeile;
            while ((zeile = Console.ReadLine()) != null)
            {
                string[] teile = zeile.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (teile.Length == 1 && teile[0] == "config")
                {
                    Rufe("Config", IntPtr.Zero);
                    Console.WriteLine("Config() aufgerufen");
                }
                else if (teile.Length == 2 && (teile[0] == "+" || teile[0] == "-"))
                {
                    int key = teile[1].StartsWith("0x")
                        ? int.Parse(teile[1].Substring(2), NumberStyles.HexNumber)
                        : int.Parse(teile[1]);
                    PostThreadMessageA(GetCurrentThreadId(), teile[0] == "+" ? WM_KEYDOWN : WM_KEYUP, new IntPtr(key), IntPtr.Zero);
                    byte[] msg = new byte[64];
                    while (PeekMessageA(msg, IntPtr.Zero, 0, 0, PM_REMOVE) != 0)
                    {
                    }
                    Zyklus();
                }
                else if (teile.Length > 0)
                {
                    Console.WriteLine("Unbekannt: " + zeile);
                }
            }
            return 0;
        }

        // Ein Zusi-Zyklus: Befehlzahl(), dann Berechnen() auf einer eigenen Zeile und so vielen freien Zeilen.
        static void Zyklus()
        {
            int befehle = (int)Rufe("Befehlzahl");
            int anzEin = 1 + befehle;
            byte[] eingabe = new byte[anzEin * Zeilenlaenge];
            IntPtr pGeraeteEingabe = Marshal.AllocHGlobal(eingabe.Length);
            try
            {
                Marshal.Copy(eingabe, 0, pGeraeteEingabe, eingabe.Length);
                Rufe("Berechnen", pGeraeteEingabe, anzEin, IntPtr.Zero);
                Marshal.Copy(pGeraeteEingabe, eingabe, 0, eingabe.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(pGeraeteEingabe);
            }
            Console.WriteLine("Befehlzahl() = " + befehle);
            for (int i = 0; i < anzEin; i++)
            {
                Console.WriteLine("Zeile " + i + ": " + BitConverter.ToString(eingabe, i * Zeilenlaenge, Zeilenlaenge).Replace("-", " "));
            }
        }
    }
}
