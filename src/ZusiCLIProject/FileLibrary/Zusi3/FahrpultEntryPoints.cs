/*
 * Lets a host train simulator receive extra device-input records generated from keyboard presses.
 * InitHook, reached through Grundzustand, installs a message hook on the calling thread. For each
 * key-down or key-up, GetMsgHook looks up the virtual key in the tables built by
 * LoadKeyTranslation and appends the matching byte records to the shared translatedKeyCodes queue.
 * Befehlzahl reports the queue length and saves it in anfordernOld. Berechnen then moves that many
 * records from the queue front into the tail slots of the host's 11-byte-per-entry input buffer.
 * All files live in the directory resolved once by InitZusiDatenPfad.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ZusiCLIProject.FileLibrary.Zusi3
{
    /// <summary>
    /// All state is static, so every call from the host shares one hook, one queue, one pair of
    /// translation tables and one data directory.
    /// </summary>
    public static class FahrpultEntryPoints
    {

        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowsHookExA(int idHook, IntPtr lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll")]
        public static extern int UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern int CallNextHookEx(IntPtr hhk, int nCode, Int32 wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern int GetCurrentThreadId();

        // Info: Attribut 'extern' und Definition von *externer* Methode ist absolut korrekt! 
        //       https://docs.microsoft.com/en-us/dotnet/csharp/language-reference/keywords/extern-alias#wrapping-native-methods


        #region Pflicht-Funktionen FPT2

        private static string GetCfgName(Assembly origin)
        {
            string[] codeSplit = origin.CodeBase.Split(new string[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries);
            return codeSplit[codeSplit.Length-1];
        }

        private static string GetCfgBez(Assembly origin)
        {
            // Following the example above, "My_Pult.dll" becomes "My Pult", and Bezeichnung then
            // returns "Fpt2_ My Pult".
            return GetCfgName(origin).Replace(".dll", "").Replace(".exe", "").Replace("_", " ");
        }

        /// <summary>
        /// Writes the annotated sample config only when no config file exists, so user edits
        /// survive, then rebuilds the translation tables; a parse exception from LoadKeyTranslation
        /// is not caught here.
        /// </summary>
        public static void Config(Assembly origin, int std, IntPtr parent)
        {
            InitZusiDatenPfad();
            if (!File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_config.txt"))
            {
                string conf = "//Konfiguration für ZusiFahrpultTes\r\n";
                conf += "//Jede Zeile startet mit einem + für KeyDown oder einem - für KeyUp.\r\n";
                conf += "//Es folgt mit leerzeichen getrennt der Keycode gemäß https://docs.microsoft.com/de-de/windows/win32/inputdev/virtual-key-codes?redirectedfrom=MSDN (max. 1 byte) \r\n";
                conf += "//Anschließend folgt für jede Zahl, die TpGeraeteEingabeArrayMaxArrayKonst pGeraeteEingabe übergeben wird ein byte. Maximallänge für TpGeraeteEingabeArrayMaxArrayKonst sind 11 Bytes.\r\n";
                conf += "//Typischerweise ist das also: \r\n// - Ein Byte für Keycode (siehe oben) \r\n// - Ein Byte für Tastaturzuordnung gem. 11.3.3.4 \r\n// - Ein Byte für Tastaturaktion gem. 11.3.3.4 \r\n// - Ein Byte für Tastaturkommando gem. 11.3.3.4 \r\n// - Ein Byte mutmaßlich für Schalterposition \r\n";
                conf += "//Es ist noch nicht untersucht, aber es kann sein, dass Probleme beim nichtübereinstimmen von Tastaturzuordnung, -aktion und kommando schwer zuzuordnen sind.\r\n";
                conf += "//Ein Keycode darf mehrfach definiert werden.\r\n//\r\n";
                conf += "//Beispiel:\r\n";
                conf += "//+ 0x09 0x0C 0x01 0x45 0x01 //Tab down => Pfeife down\r\n";
                conf += "//- 0x09 0x0C 0x02 0x46 0x00 //Tab up => Pfeife up\r\n";
                conf += "//+ 0x31 0x01 0x03 0x01 //1 down => Fahrschalter auf Anfang\r\n";
                conf += "//- 0x31 0x01 0x04 0x02 //1 up => Fahrschalter auf Ende\r\n";
                conf += "//+ 0x32 0x01 0x05 0x03 //2 down => Fahrschalter down Anfang\r\n";
                conf += "//- 0x32 0x01 0x06 0x04 //2 up => Fahrschalter down Ende\r\n";
                File.WriteAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_config.txt", conf, Encoding.UTF8);
            }
            // Reloading here makes edits to the config file take effect without reinstalling the
            // hook.
            LoadKeyTranslation();
        }

        public static string Autor(Assembly origin, int std)
        {
            return "M. Muster";
        }

        public static string Bezeichnung(Assembly origin, int std)
        {
            return "Fpt2_ " + GetCfgBez(origin);
        }

        public static string dllVersion(Assembly origin, int std)
        {
            // Reports the version of the assembly containing this code, not of origin.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Number of queued records promised to the host by the last Befehlzahl; Berechnen fills
        /// exactly that many slots and then resets it to 0.
        /// </summary>
        private static Int32 anfordernOld = 0;

        /// <summary>
        /// Every virtual key seen as key-down or key-up by the hook is appended here; Grundzustand
        /// clears it.
        /// </summary>
        private static List<Int32> keyCodes = new List<Int32>();
        /// <summary>
        /// FIFO queue of translated records: GetMsgHook appends at the end, and Berechnen removes
        /// from index 0.
        /// </summary>
        private static List<byte[]> translatedKeyCodes = new List<byte[]>();
        /// <summary>
        /// Non-zero once InitHook has obtained the function pointer, which makes InitHook run only
        /// once.
        /// </summary>
        private static IntPtr keybdHookProc = IntPtr.Zero;
        private static IntPtr hhk = IntPtr.Zero;

        /// <summary>
        /// Keyed by virtual key; each value is a list because the config may define the same key
        /// several times, producing several records in file order.
        /// </summary>
        private static Dictionary<Int32, List<byte[]>> keyTranslationDown = new Dictionary<Int32, List<byte[]>>();
        private static Dictionary<Int32, List<byte[]>> keyTranslationUp = new Dictionary<Int32, List<byte[]>>();
        public delegate int GetMsgProc(int nCode, int wParam, IntPtr lParam);
        /// <summary>
        /// Holds the delegate so the garbage collector cannot reclaim it while native code still
        /// calls the function pointer made from it.
        /// </summary>
        static GetMsgProc keepAlive = null;

        public static Int32 Befehlzahl(Assembly origin, int std)
        {
            try
            {
                Int32 v = translatedKeyCodes.Count;
                if (v == 0)
                {
                    // With nothing queued, the method returns 0 and leaves anfordernOld unchanged.
                    return 0;
                }

                // This is a snapshot: records the hook adds before Berechnen runs are not copied
                // then and stay queued for the next round.
                anfordernOld = v;
                InitZusiDatenPfad();
                if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                {
                    File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", String.Format("{0} Befehlzahl() -> {1}\r\n", DateTime.Now.ToLongTimeString(), anfordernOld));
                }
                return anfordernOld;
            }
            catch(Exception ex)
            {
                InitZusiDatenPfad();
                // The error log is appended unconditionally and is created on the first error,
                // unlike the debug log, which is written only if it already exists.
                File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_error.log", DateTime.Now.ToLongTimeString() + " Error on Befehlzahl " + ex.Message + "\r\n");
                return 0;
            }
            
        }

        public static void Berechnen(Assembly origin, int std, IntPtr pGeraeteEingabe, Int32 AnzEin, IntPtr pZustandAusgabe)
        {
            try
            {
                // Returns early only when both the count is zero and the pointer is null.
                if (AnzEin == 0 && pGeraeteEingabe == IntPtr.Zero)
                {
                    return;
                }

                InitZusiDatenPfad();
                if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                {
                    File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", String.Format("{0} Berechnen( pGeraeteEingabe={3}, AnzEin={1}, pZustandAusgabe={2})", DateTime.Now.ToLongTimeString(), AnzEin, pZustandAusgabe.ToInt64(), pGeraeteEingabe.ToInt64()));
                }

                // Scratch buffer for the hex dump. Each pass re-copies the first a+1 bytes and
                // logs byte a. With AnzEin of 94 or more (1034 bytes), the copy exceeds 1024
                // bytes; the caught exception ends only the dump, not the writing below.
                byte[] pWert = new byte[1024];

                try
                {
                    for (Int32 a = 0; a < AnzEin * 11; a++)
                    {
                        Marshal.Copy(pGeraeteEingabe, pWert, 0, a + 1);
                        if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                        {
                            File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", " " + pWert[a].ToString("X2"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                    {
                        File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", " ex=" + ex.Message);
                    }
                }

                if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                {
                    File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", " | ");
                }

                // Records go into the last anfordernOld slots. Example: AnzEin=5 and
                // anfordernOld=2 give cnt=3, so the records land at byte offsets 33 and 44.
                int cnt = AnzEin - anfordernOld;
                for (var i = 0; i < anfordernOld; i++)
                {

                    if (translatedKeyCodes.Count <= 0 && File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                    {
                        File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", String.Format(" +++ ERR-COUNT +++ | "));
                    }
                    // Taking and removing the front element keeps the records in the order the
                    // hook queued them.
                    byte[] key = translatedKeyCodes[0];

                    if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                    {
                        File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", String.Format(" +{0}+ {1} + | ", key.Length, cnt));
                    }
                    translatedKeyCodes.RemoveAt(0);
                    // Only key.Length bytes are written at the slot start; the rest of the 11-byte
                    // slot keeps whatever the buffer already held.
                    Marshal.Copy(key, 0, new IntPtr(pGeraeteEingabe.ToInt64()+(cnt*11)), key.Length);
                    cnt++;
                }

                // Resetting means a Berechnen call without a preceding Befehlzahl writes nothing.
                anfordernOld = 0;

                try
                {
                    // A second dump of the same range shows the buffer after the records were
                    // written.
                    for (Int32 a = 0; a < AnzEin * 11; a++)
                    {
                        Marshal.Copy(pGeraeteEingabe, pWert, 0, a + 1);
                        if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                        {
                            File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", " " + pWert[a].ToString("X2"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                    {
                        File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", " ex=" + ex.Message);
                    }
                }

                if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                {
                    File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", ") \r\n");
                }
            }
            catch (Exception ex)
            {
                InitZusiDatenPfad();
                File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_error.log", DateTime.Now.ToLongTimeString() + " Error on Berechnen " + ex.Message + "\r\n");
            }
        }

        public static void Grundzustand(Assembly origin, int std)
        {
            if(File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
            {
                File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", String.Format("{0} Grundzustand()\r\n", DateTime.Now.ToLongTimeString()));
            } 

            // InitHook installs the hook only on its first call, but it still finishes by
            // rebuilding the tables; the key history is then cleared.
            InitHook();
            keyCodes.Clear();
        }

        /// <summary>
        /// Null until InitZusiDatenPfad first runs, then fixed for the life of the process.
        /// </summary>
        private static string fahrpultDatenPfad = null;

        private static int GetMsgHook(int nCode, int wParam, IntPtr lParam)
        {
            try
            {
                // Only nCode 0 is processed; any other value is passed straight on.
                if (nCode != 0)
                {
                    return CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
                }

                // The MSG structure has a pointer-sized window handle first, so message sits at
                // offset IntPtr.Size, wParam at twice and lParam at three times that; 256 and 257
                // are WM_KEYDOWN and WM_KEYUP.
                int[] pMsg = new int[4];

                pMsg[1] = Marshal.ReadInt32(lParam, IntPtr.Size);
                if (pMsg[1] != 256 && pMsg[1] != 257)
                {
                    return CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
                }

                // For key messages, wParam carries the virtual key code and lParam the repeat and
                // flag bits.
                pMsg[2] = Marshal.ReadInt32(lParam, 2 * IntPtr.Size);
                pMsg[3] = Marshal.ReadInt32(lParam, 3 * IntPtr.Size);

                var vkCode = pMsg[2];
                var flags = pMsg[3];

                //Prüfung vorab erforderlich. Sonst kommen diese 
                //allgemeinen Key-Down/KeyUp-Events noch durch, die nicht
                //explizit behandelt werden. 
                keyCodes.Add(vkCode);
                // Key-down messages use keyTranslationDown; key-up messages use keyTranslationUp.
                var translate = pMsg[1] == 256 ? keyTranslationDown : keyTranslationUp;
                if (translate.ContainsKey(vkCode))
                {
                    // All records for the key are appended in order; with the built-in default,
                    // Tab down adds the single record 0C 01 45 01.
                    translatedKeyCodes.AddRange(translate[vkCode]);
                    if(File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                    {
                        foreach (byte[] l in translate[vkCode])
                        {
                            File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", String.Format("{0} keyCodes2.Add(", DateTime.Now.ToLongTimeString(), vkCode, ((Keys)vkCode).ToString()));
                            foreach (byte b in l)
                            {
                                File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", String.Format(" 0x{0:X2}", b));
                            }
                            File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", " );\r\n");
                        }
                    }
                }
                // The message is always passed on, so the simulator still receives the key itself.
                return CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
            }
            catch(Exception ex)
            {
                InitZusiDatenPfad();
                File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_error.log", DateTime.Now.ToLongTimeString() + " Error on Hook-Method " + ex.Message + "\r\n");
                return CallNextHookEx(IntPtr.Zero, nCode, wParam, lParam);
            }
        }

        private static void InitHook()
        {
            try
            {
                if (keybdHookProc != IntPtr.Zero)
                {
                    return;
                }

                InitZusiDatenPfad();

                keepAlive = GetMsgHook;
                keybdHookProc = Marshal.GetFunctionPointerForDelegate(keepAlive);

                int threadId = GetCurrentThreadId();
                // idHook 3 is WH_GETMESSAGE. With no module handle and the current thread id, only
                // messages retrieved by this thread are seen. A failure is only logged, and
                // keybdHookProc is already set, so later calls do not retry.
                IntPtr ptrHooked = SetWindowsHookExA(3, keybdHookProc, IntPtr.Zero, threadId);

                if(ptrHooked == IntPtr.Zero)
                {
                    var ex = new Win32Exception(Marshal.GetLastWin32Error());
                    if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                    {
                        File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", String.Format("{0} SetWindowsHookExA() Err => {1} \r\n", DateTime.Now.ToLongTimeString(), ex.ToString()));
                    }
                }

                if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                {
                    File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", String.Format("{0} SetWindowsHookExA() => {1} {2} \r\n", DateTime.Now.ToLongTimeString(), ptrHooked.ToInt64(), threadId));
                }

                // The tables are rebuilt after hooking; GetMsgHook reads them on every key
                // message.
                LoadKeyTranslation();
            }
            catch(Exception ex)
            {
                InitZusiDatenPfad();
                File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_error.log", DateTime.Now.ToLongTimeString() + " Error on InitHook-Method " + ex.Message + "\r\n");
            }
            GC.Collect();
        }

        public static void LoadKeyTranslation()
        {
            // Used only when no config file exists: Tab down and Tab up each map to one record.
            string conf = 
                   "+ 0x09 0x0C 0x01 0x45 0x01 //Tab\r\n" +
                               "- 0x09 0x0C 0x02 0x46 0x00 //Tab";

            InitZusiDatenPfad();
            if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_config.txt"))
            {
                conf = File.ReadAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_config.txt", Encoding.UTF8);
            }

            keyTranslationDown.Clear();
            keyTranslationUp.Clear();

            // Lines are separated only by CR LF, and empty lines are dropped by the split.
            foreach(string line in conf.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                {
                    continue;
                }
                // A line is a comment only if its first token starts with "//".
                if (parts[0].StartsWith("//"))
                {
                    continue;
                }
                
                byte key;
                // The second token is the key, read as hex with a "0x" prefix and as decimal
                // otherwise. byte.Parse throws for a missing token or values above 255, leaving
                // the tables partly rebuilt.
                if (parts[1].Contains("0x"))
                {
                    key = byte.Parse(parts[1].Replace("0x", ""), System.Globalization.NumberStyles.HexNumber);
                } else
                {
                    key = byte.Parse(parts[1], System.Globalization.NumberStyles.Number);
                }
                List<byte> translation = new List<byte>();

                if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                {
                    File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", String.Format("{0} SetWindowsHookExA() =>  key => 0x{1:X2} ( \r\n", DateTime.Now.ToLongTimeString(), key));
                    
                }
                // Example: "+ 0x09 0x0C 0x01 0x45 0x01 //Tab" gives key 0x09 and record 0C 01 45
                // 01; the key byte itself is not part of the record.
                for(int i = 2; i < parts.Length; i++)
                {
                    byte b;
                    bool s;   
                    if (parts[i].Contains("0x"))
                    {
                        s = byte.TryParse(parts[i].Replace("0x", ""), System.Globalization.NumberStyles.HexNumber, null, out b);
                    } else
                    {
                        s = byte.TryParse(parts[i], System.Globalization.NumberStyles.Number, null, out b);
                    }

                    if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                    {
                        File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", String.Format("{0} SetWindowsHookExA() => d => 0x{1:X2} \r\n", DateTime.Now.ToLongTimeString(), b));
                    }

                    // Parsing stops at the first token that is not a byte, so a trailing "//" note
                    // ends the record.
                    if (!s)
                    {
                        break;
                    }
                    translation.Add(b);
                }

                if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                {
                    File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", String.Format("{0} SetWindowsHookExA() =>  ) lng={1} \r\n", DateTime.Now.ToLongTimeString(), translation.Count));
                }
                // A line without any valid record bytes adds nothing.
                if (translation.Count > 0)
                {
                    // Any first token other than "+" is treated as key-up.
                    if (parts[0] == "+")
                    {
                        if (!keyTranslationDown.ContainsKey(key))
                        {
                            keyTranslationDown.Add(key, new List<byte[]>());
                        }
                        keyTranslationDown[key].Add(translation.ToArray());
                    } else
                    {
                        if (!keyTranslationUp.ContainsKey(key))
                        {
                            keyTranslationUp.Add(key, new List<byte[]>());
                        }
                        keyTranslationUp[key].Add(translation.ToArray());
                    }
                    if (File.Exists(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log"))
                    {
                        File.AppendAllText(fahrpultDatenPfad + "\\ZusiFahrpultTest_debug.log", String.Format("{0} SetWindowsHookExA() =>  keyTranslation.Add => {1} \r\n", DateTime.Now.ToLongTimeString(), translation.Count));
                    }
                }
            }


        }

        private static void InitZusiDatenPfad()
        {
            if (fahrpultDatenPfad != null)
            {
                return;
            }

            // Checks two value names, each under the native and the Wow6432Node registry views.
            // Registry.GetValue yields the "" default for a missing value and null for a missing
            // key, and IsNullOrEmpty catches both.
            string DatenPfad = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Zusi3", "DatenVerzeichnis", "");
            if (string.IsNullOrEmpty(DatenPfad))
            {
                DatenPfad = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Zusi3", "DatenVerzeichnis", "");
            }
            if (string.IsNullOrEmpty(DatenPfad))
            {
                DatenPfad = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Zusi3", "DatenVerzeichnisSteam", "");
            }
            if (string.IsNullOrEmpty(DatenPfad))
            {
                DatenPfad = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Zusi3", "DatenVerzeichnisSteam", "");
            }
            if (string.IsNullOrEmpty(DatenPfad))
            {
                try
                {
                    // If the registry gives nothing, the path falls back to the common documents
                    // folder, with "Steam" appended when that directory does not exist.
                    DatenPfad = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\Zusi3";
                }
                catch
                {
                    DatenPfad = @"C:\Users\Public\Documents\Zusi3";
                }
                if (!Directory.Exists(DatenPfad))
                {
                    DatenPfad += "Steam";
                }
            }

            // CreateDirectory does nothing if the folder already exists, so later file writes have
            // a valid target.
            fahrpultDatenPfad = DatenPfad + @"\_Setup\input";

            Directory.CreateDirectory(fahrpultDatenPfad);
        }

        #endregion


    }
}
