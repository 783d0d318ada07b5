/*
 * Reads a configuration link ID and returns it with the machine's hardware UUID, or returns null
 * when no ID is found. The ID comes from a hex-encoded file in the app data directory if that file
 * exists. Otherwise it is rebuilt from the names of entries in a folder inside the app bundle,
 * then hex-decoded as UTF-8. The file also has a 32-bit FNV-1a string hash.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using AppShell;
using Foundation;
using AlertLog.Views;
using App.Platform;
using Controls;
using Seldevel.Controller;

namespace AlertLog.Views
{
    public class AgentConfigLoader : IDisposable
    {
        public CloudConnectAgentConfig GetAgentConfig()
        {
            CloudConnectAgentConfig result;
            try
            {
                string text = this.ReadConfigLinkId();
                // A null ID means no configuration, so the caller gets null instead of an
                // exception.
                result = ((text != null) ? new CloudConnectAgentConfig
                {
                    ConfigLinkID = text,
                    MachineID = SystemInfoReport.GetHardwareUuid()
                } : null);
            }
            catch (Exception)
            {
                // Callers see only this StringTable message, not the original exception.
                throw new Exception(StringTable.GetString523());
            }
            return result;
        }

        private string ReadConfigLinkId()
        {
            string text = Path.Combine(AppHost.AppDataDirectory, StringTable.GetString524());
            string result;
            if (File.Exists(text))
            {
                string data = File.ReadAllText(text);
                // Each even index starts a two-character hex pair, so "4142" gives bytes 0x41 and
                // 0x42. An odd-length string makes the last Substring throw, which GetAgentConfig
                // reports as its own exception.
                byte[] bytes = (from x in Enumerable.Range(0, data.Length)
                                where x % 2 == 0
                                select Convert.ToByte(data.Substring(x, 2), 16)).ToArray<byte>();
                result = Encoding.UTF8.GetString(bytes);
            }
            else
            {
                string text2 = Path.Combine(NSBundle.MainBundle.BundlePath, StringTable.bQ());
                NSError nserror;
                // Takes the first entry, in the order the listing returns them, whose name starts
                // with the StringTable.bk() prefix.
                string text3 = (from fi in NSFileManager.DefaultManager.GetDirectoryContent(text2, out nserror)
                                where fi.StartsWith(StringTable.bk(), StringComparison.Ordinal)
                                select fi).FirstOrDefault<string>();
                if (!string.IsNullOrEmpty(text3))
                {
                    text3 = Path.Combine(text2, text3);
                }
                bool flag = false;
                // FileExists sets flag to whether the path is a directory, and only a directory is
                // read further.
                if (text3 != null && NSFileManager.DefaultManager.FileExists(text3, ref flag) && flag)
                {
                    NSError nserror2;
                    string[] directoryContent = NSFileManager.DefaultManager.GetDirectoryContent(text3, out nserror2);
                    if (directoryContent != null && directoryContent.Any<string>())
                    {
                        // Each name is read as a two-digit order number, one separator character,
                        // then a hex fragment, so "01_4142" becomes (1, "4142"). The names are
                        // sorted by number, the first is skipped, and the rest are joined. A name
                        // with a non-numeric prefix makes int.Parse throw.
                        string hex = string.Concat((from fi in (from fi in directoryContent
                                                                select new Pair<int, string>(int.Parse(fi.Substring(0, 2)), fi.Substring(3))).OrderBy(delegate (Pair<int, string> fi) {
                                                                    return fi.First;
                                                                })
                                                    select fi.Second).Skip(1));
                        // The text is rewritten with this substitution before it is decoded.
                        hex = hex.Replace(StringTable.GetString525(), StringTable.M());
                        byte[] bytes2 = (from x in Enumerable.Range(0, hex.Length)
                                         where x % 2 == 0
                                         select Convert.ToByte(hex.Substring(x, 2), 16)).ToArray<byte>();
                        result = Encoding.UTF8.GetString(bytes2);
                        return result;
                    }
                }
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Only sets the disposed flag, and later calls change nothing.
        /// </summary>
        protected virtual void Dispose2(bool disposing)
        {
            bool flag = this.disposed;
            if (!flag)
            {
                this.disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose2(true);
        }

        private bool disposed;
    }
}

namespace AlertLog.Views
{
    internal sealed class Fnv1aHasher
    {
        internal static uint ComputeHash(string text)
        {
            uint result = 0U;
            if (text != null)
            {
                // Null input skips this and returns 0. Any other string starts from the FNV offset
                // basis.
                result = 2166136261U;
                int i = 0;
                int length = text.Length;
                while (i < length)
                {
                    // Each UTF-16 code unit, not each UTF-8 byte, is XORed in and then multiplied
                    // by the FNV prime, wrapping modulo 2^32.
                    result = (uint)((int)text[i] ^ (int)result) * 16777619U;
                    i++;
                }
            }
            return result;
        }
    }
}
