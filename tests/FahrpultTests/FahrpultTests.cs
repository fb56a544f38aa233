// Tests der Fahrpult-DLL, aufgerufen über FahrpultBridge, wie Zusi 3 sie aufruft.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;
using ZusiDllExportTest2;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FahrpultTests
{
    /// <summary>
    /// The tests share one config file, one data directory and the DLL's static key state, so they
    /// rely on the assembly attribute above that turns off parallel test runs; a test that changes
    /// the config leaves it for the next one.
    /// </summary>
    public class FahrpultTests
    {
        [DllImport("user32.dll")]
        static extern int PostThreadMessageA(int idThread, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern int PeekMessageA(byte[] lpMsg, IntPtr hWnd, int wMsgFilterMin, int wMsgFilterMax, int wRemoveMsg);

        [DllImport("kernel32.dll")]
        static extern int GetCurrentThreadId();

        // Zusis Datenverzeichnis für den ganzen Testlauf: die DLL merkt sich den Pfad beim ersten Aufruf.
        static readonly string datenVerzeichnis = Path.Combine(Path.GetTempPath(), "Zusi3Test_" + Guid.NewGuid().ToString("N"));
        static readonly string eingabePfad = Path.Combine(datenVerzeichnis, "_Setup", "input");
        static readonly string configDatei = Path.Combine(eingabePfad, "ZusiFahrpultTest_config.txt");

        // Zusis Thread: Grundzustand, Tastendrücke und Nachrichtenschleife laufen wie bei Zusi auf einem Thread.
        static readonly BlockingCollection<Action> zusiAuftraege = new BlockingCollection<Action>();

        /// <summary>
        /// Runs once, before the first test touches FahrpultBridge. The registry value is written
        /// first so that the DLL's first call already finds the data directory; only then does the
        /// worker thread start and run Grundzustand.
        /// </summary>
        static FahrpultTests()
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Zusi3", "DatenVerzeichnis", datenVerzeichnis);
            BlockingCollection<Action> auftraege = zusiAuftraege;
            // A background thread does not keep the test process alive, and its loop never ends
            // because CompleteAdding is never called on the queue.
            new Thread(() =>
            {
                foreach (Action auftrag in auftraege.GetConsumingEnumerable())
                {
                    auftrag();
                }
            }) { IsBackground = true }.Start();
            AufZusiThread(FahrpultBridge.Grundzustand);
        }

        /// <summary>
        /// Blocks the caller until the action has run on the Zusi thread. An exception thrown there
        /// is passed through the TaskCompletionSource, so Wait rethrows it wrapped in an
        /// AggregateException.
        /// </summary>
        static void AufZusiThread(Action auftrag)
        {
            var erledigt = new TaskCompletionSource<bool>();
            zusiAuftraege.Add(() =>
            {
                try { auftrag(); erledigt.SetResult(true); }
                catch (Exception ex) { erledigt.SetException(ex); }
            });
            erledigt.Task.Wait();
        }

        /// <summary>
        /// Runs on the test thread. Config() reads an existing file back rather than overwriting
        /// it, so the rules just written take effect.
        /// </summary>
        static void Konfiguriere(string config)
        {
            File.WriteAllText(configDatei, config);
            FahrpultBridge.Config(IntPtr.Zero);
        }

        // Taste drücken oder loslassen: WM_KEYDOWN/WM_KEYUP an Zusis Thread, dann dessen Schlange leeren.
        static void Taste(int key, bool runter)
        {
            AufZusiThread(() =>
            {
                // The key code travels in wParam. The loop removes messages until the queue is
                // empty, so no message is left over for the next key press. 64 bytes is larger
                // than a MSG structure on both x86 and x64.
                PostThreadMessageA(GetCurrentThreadId(), runter ? 0x100 : 0x101, new IntPtr(key), IntPtr.Zero);
                while (PeekMessageA(new byte[64], IntPtr.Zero, 0, 0, 1) != 0)
                {
                }
            });
        }

        // Taste, dann ein Zusi-Zyklus; gibt die übergebenen Zeilen in hex, ohne die Nullen am Ende.
        static List<string> Zeilen(int key, bool runter)
        {
            Taste(key, runter);
            int befehle = FahrpultBridge.Befehlzahl();
            byte[] eingabe = Berechne(befehle);
            var zeilen = new List<string>();
            // Row 0 is Zusi's own row and is skipped. Rows 1 to befehle start at i * 11. For
            // example, a row 0C 01 45 01 followed by seven zeros becomes "0C-01-45-01"; a row that
            // is all zeros keeps a single "00".
            for (int i = 1; i <= befehle; i++)
            {
                zeilen.Add(Regex.Replace(BitConverter.ToString(eingabe, i * 11, 11), "(-00)+$", ""));
            }
            return zeilen;
        }

        // Berechnen() auf einer eigenen Zeile (0xAA) und so vielen freien Zeilen, wie Befehle angefordert sind.
        static byte[] Berechne(int befehle)
        {
            // Each row is 11 bytes. Filling row 0 with 0xAA lets a test see whether the DLL leaves
            // Zusi's row untouched and writes its rows only after it.
            byte[] eingabe = new byte[(1 + befehle) * 11];
            for (int i = 0; i < 11; i++)
            {
                eingabe[i] = 0xAA;
            }
            // Berechnen takes a pointer, so the rows are copied into unmanaged memory, passed with
            // the row count 1 + befehle, and copied back. The finally frees the memory even if the
            // DLL throws.
            IntPtr pGeraeteEingabe = Marshal.AllocHGlobal(eingabe.Length);
            try
            {
                Marshal.Copy(eingabe, 0, pGeraeteEingabe, eingabe.Length);
                FahrpultBridge.Berechnen(pGeraeteEingabe, 1 + befehle, IntPtr.Zero);
                Marshal.Copy(pGeraeteEingabe, eingabe, 0, eingabe.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(pGeraeteEingabe);
            }
            return eingabe;
        }

        [Fact]
        public void Zusi_listet_das_Fahrpult()
        {
            // The expected version is the assembly version of ZusiFahrpultTest.dll in the
            // driversdesk\lib folder, compared as the string that dllVersion returns.
            string fahrpultDll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "_InstSetup", "lib", "driversdesk", "lib", "ZusiFahrpultTest.dll");
            Assert.Equal("M. Muster", FahrpultBridge.Autor());
            Assert.Equal("Fpt2_ ZusiDllExportTest2", FahrpultBridge.Bezeichnung());
            Assert.Equal(AssemblyName.GetAssemblyName(fahrpultDll).Version.ToString(), FahrpultBridge.dllVersion());
        }

        [Fact]
        public void Config_schreibt_die_Vorlage_und_laesst_eine_vorhandene_Datei()
        {
            // Without a file, Config writes the template; a file that is already there stays byte
            // for byte as it was.
            File.Delete(configDatei);
            FahrpultBridge.Config(IntPtr.Zero);
            string vorlage = File.ReadAllText(configDatei);
            Assert.StartsWith("//Konfiguration für ZusiFahrpultTes\r\n", vorlage);
            Assert.Contains("//+ 0x09 0x0C 0x01 0x45 0x01 //Tab down => Pfeife down\r\n", vorlage);

            File.WriteAllText(configDatei, "+ 0x31 0x01\r\n");
            FahrpultBridge.Config(IntPtr.Zero);
            Assert.Equal("+ 0x31 0x01\r\n", File.ReadAllText(configDatei));
        }

        [Fact]
        public void Taste_gibt_Zusi_ihre_Zeilen_in_den_letzten_Zeilen()
        {
            // Two rules on the same key and direction both fire. Their rows follow Zusi's AA row
            // in config order (33 bytes in all), and Befehlzahl drops back to 0 once Berechnen has
            // taken them.
            Konfiguriere("+ 0x09 0x0C 0x01 0x45 0x01\r\n+ 0x09 0x0C 0x03 0x47\r\n");
            Taste(0x09, true);
            Assert.Equal(2, FahrpultBridge.Befehlzahl());
            byte[] eingabe = Berechne(2);
            Assert.Equal("AA-AA-AA-AA-AA-AA-AA-AA-AA-AA-AA-0C-01-45-01-00-00-00-00-00-00-00-0C-03-47-00-00-00-00-00-00-00-00", BitConverter.ToString(eingabe));
            Assert.Equal(0, FahrpultBridge.Befehlzahl());
        }

        [Fact]
        public void Config_Regeln_fuer_Tasten_und_Zeilen()
        {
            // Expected results: comment lines and a trailing //comment are ignored; decimal 65 is
            // key 0x41 and 10 20 30 become 0A 14 1E; the token 0xZZ cuts its row off after 01; a
            // commented-out rule, a release with no rule and an unmapped key all give no rows.
            Konfiguriere(
                "// Kommentar\r\n" +
                "+ 0x09 0x0C 0x01 0x45 0x01\r\n" +
                "- 0x09 0x0C 0x02 0x46 0x05 //Tab up\r\n" +
                "+ 65 10 20 30\r\n" +
                "+ 0x41 0x0D 0x02\r\n" +
                "+ 0x42 0x01 0xZZ 0x03\r\n" +
                "//+ 0x43 0x01\r\n");
            Assert.Equal(new[] { "0C-01-45-01" }, Zeilen(0x09, true));
            Assert.Equal(new[] { "0C-02-46-05" }, Zeilen(0x09, false));
            Assert.Equal(new[] { "0A-14-1E", "0D-02" }, Zeilen(0x41, true));
            Assert.Equal(new[] { "01" }, Zeilen(0x42, true));
            Assert.Empty(Zeilen(0x43, true));
            Assert.Empty(Zeilen(0x41, false));
            Assert.Empty(Zeilen(0x44, true));

            // ohne Config-Datei gelten die eingebauten Tab-Zeilen
            File.Delete(configDatei);
            // LoadKeyTranslation reloads the rules with no file present. The built-in Tab release
            // row is 0C-02-46, without the 05 of the configured rule.
            Assembly.Load("ZusiFahrpultTest").GetType("ZusiCLIProject.FileLibrary.Zusi3.FahrpultEntryPoints").GetMethod("LoadKeyTranslation").Invoke(null, null);
            Assert.Equal(new[] { "0C-01-45-01" }, Zeilen(0x09, true));
            Assert.Equal(new[] { "0C-02-46" }, Zeilen(0x09, false));
        }

        [Fact]
        public void Debug_log_bekommt_den_Zyklus()
        {
            string debugLog = Path.Combine(eingabePfad, "ZusiFahrpultTest_debug.log");
            Konfiguriere("+ 0x09 0x0C 0x01 0x45 0x01\r\n");
            // The log is created empty before the cycle and deleted in the finally, so later tests
            // run without it.
            File.WriteAllText(debugLog, "");
            try
            {
                Assert.Equal(new[] { "0C-01-45-01" }, Zeilen(0x09, true));
                Assert.Contains("Befehlzahl() -> 1\r\n", File.ReadAllText(debugLog));
            }
            finally
            {
                File.Delete(debugLog);
            }
        }
    }
}
