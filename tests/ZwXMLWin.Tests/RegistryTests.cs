/*
 * Copies a registry key under HKEY_CURRENT_USER into a Document through
 * SystemRegisterDeserializer, writes it as an XML file and checks the text. One test covers each
 * value kind and nested keys; the other covers expansion of environment variables, the replacement
 * of '/' and entity escaping. Every test rebuilds the key from scratch and deletes it after
 * reading.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;
using ZwBase;
using ZwWinBase;
using ZwXML;

namespace ZwXMLWin.Tests
{
    public class RegistryTests
    {
        // Mono keeps key names in lower case
        private const string KeyPath = @"software\zwxmlwintests";

        // loads the test key into a Document and writes it as XML; returns the file's text
        private static string LoadAndWrite(ZwEnvironmentVarHandle handle)
        {
            // OpenSubKey without a writable flag opens the key read-only.
            SystemRegisterDeserializer reader = new SystemRegisterDeserializer(Registry.CurrentUser.OpenSubKey(KeyPath));
            if (handle != null)
                reader.AddEnviromentVarHandle(handle);
            Document doc = new Document(new SystemRegistryValidatorFactory());
            doc.Load(reader);

            string path = Path.GetTempFileName();
            // UTF8Encoding(false) writes no byte-order mark, so the file text begins with exactly
            // TempFile.Header.
            doc.Serialize(new XMLFileSerializer(new UTF8Encoding(false), path));
            string text = File.ReadAllText(path);
            File.Delete(path);
            return text;
        }

        private static RegistryKey CreateKeyWithValues()
        {
            // With false, a missing key throws nothing, so each test starts from an empty key.
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
            // The outer key is disposed here; the returned "values" key stays open, and the caller
            // disposes it.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                return key.CreateSubKey("values");
        }

        [Fact]
        public void KeyTreeIsWrittenAsRegRootEntriesAndItems()
        {
            using (RegistryKey values = CreateKeyWithValues())
            {
                values.SetValue("Str", "text", RegistryValueKind.String);
                values.SetValue("Exp", "expand", RegistryValueKind.ExpandString);
                // DWORD -5 comes out unsigned: 2^32 - 5 = 4294967291. QWORD -1 likewise becomes
                // 2^64 - 1 = 18446744073709551615.
                values.SetValue("DW", -5, RegistryValueKind.DWord);
                values.SetValue("QW", -1L, RegistryValueKind.QWord);
                // Bytes are written as two-digit hex separated by spaces, "01 FF", with the count
                // in ValueCount.
                values.SetValue("Bin", new byte[] { 1, 0xFF }, RegistryValueKind.Binary);
                // The strings are joined with Constan.s_strNewLine, and ValueCount holds 2.
                values.SetValue("Multi", new[] { "x", "y" }, RegistryValueKind.MultiString);
                // An empty subkey becomes an empty RegEntry, written after all of its parent's
                // values.
                values.CreateSubKey("inner").Close();
            }

            string text = LoadAndWrite(null);
            // Without the false flag this throws if the key is already gone.
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath);

            // The root's name is the last segment of the key's path, and RootPath holds the key's
            // full name.
            Assert.StartsWith(TempFile.Header + "<RegRoot name=\"zwxmlwintests\" RootPath=\"HKEY_CURRENT_USER\\" + KeyPath + "\">\n\t<RegEntry name=\"values\">\n", text);
            Assert.Contains("\t\t<RegItem name=\"Str\" ValueType=\"String\">text</RegItem>\n", text);
            Assert.Contains("\t\t<RegItem name=\"Exp\" ValueType=\"ExpandString\">expand</RegItem>\n", text);
            Assert.Contains("\t\t<RegItem name=\"DW\" ValueType=\"DWord\">4294967291</RegItem>\n", text);
            Assert.Contains("\t\t<RegItem name=\"QW\" ValueType=\"QWord\">18446744073709551615</RegItem>\n", text);
            Assert.Contains("\t\t<RegItem name=\"Bin\" ValueType=\"Binary\" ValueCount=\"2\">01 FF</RegItem>\n", text);
            Assert.Contains("\t\t<RegItem name=\"Multi\" ValueType=\"MultiString\" ValueCount=\"2\">x" + Constan.s_strNewLine + "y</RegItem>\n", text);
            Assert.EndsWith("\t\t<RegEntry name=\"inner\"></RegEntry>\n\t</RegEntry>\n</RegRoot>\n", text);
        }

        [Fact]
        public void ValuesAreResolvedAndEscaped()
        {
            // Set for this process only, which is where ExpandEnvironmentVariables looks.
            Environment.SetEnvironmentVariable("ZWXMLWIN_TEST_VAR", "resolved");
            using (RegistryKey values = CreateKeyWithValues())
            {
                values.SetValue("Env", "%ZWXMLWIN_TEST_VAR%", RegistryValueKind.String);
                values.SetValue("a/b", "c/d & e", RegistryValueKind.String);
            }

            string kept = LoadAndWrite(null);
            // Without a handle the %...% text stays as stored; with ZwEnvironmentVarHandle it is
            // expanded.
            string resolved = LoadAndWrite(new ZwEnvironmentVarHandle());
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath);

            Assert.Contains(">%ZWXMLWIN_TEST_VAR%</RegItem>", kept);
            Assert.Contains(">resolved</RegItem>", resolved);
            // Both the name and the value have '/' replaced by sLeftSlash, and '&' becomes
            // "&amp;".
            string slash = SystemRegistryElementValidator.sLeftSlash;
            Assert.Contains("<RegItem name=\"a" + slash + "b\" ValueType=\"String\">c" + slash + "d &amp; e</RegItem>", resolved);

            string cls, id, parentId, name, nssymble, ns, value;
            System.Collections.Generic.Dictionary<string, string> atts;
            // Reading from a null key throws LogicalException.
            Assert.Throws<LogicalException>(() => new SystemRegisterDeserializer(null).ReadNextElement(new Document(new SystemRegistryValidatorFactory()), out cls, out id, out parentId, out name, out nssymble, out ns, out atts, out value));
        }
    }
}
