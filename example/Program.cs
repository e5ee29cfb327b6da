/*
 * Converts one source into an XML file: a path ending in .xml is read by XMLFileDeserializer, and
 * anything else is opened as a key under HKEY_CURRENT_USER and read by SystemRegisterDeserializer
 * with environment-variable expansion. Each source uses its own validator factory, and the loaded
 * Document is then serialized to the second argument. The exit code is 0 on success and 1
 * otherwise.
 */
using System;
using Microsoft.Win32;
using ZwBase;
using ZwWinBase;
using ZwXML;

namespace ZwXMLWin.Example
{
    /// <summary>
    /// loads an XML file, or a registry key under HKEY_CURRENT_USER, into a Document and writes it to an XML file
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example.exe SOURCE.xml|KEY_PATH_UNDER_HKEY_CURRENT_USER OUT.xml");
                return 1;
            }

            try
            {
                Document doc;
                // Only the suffix decides, ignoring case: "a.XML" is read as a file, while
                // "a.xml.bak" is taken as a registry path.
                if (args[0].EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    doc = new Document(new ValidatorFactory());
                    doc.Load(new XMLFileDeserializer(args[0]));
                }
                else
                {
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(args[0]);
                    if (key == null)
                    {
                        Console.Error.WriteLine("no registry key HKEY_CURRENT_USER\\{0}", args[0]);
                        return 1;
                    }
                    SystemRegisterDeserializer reader = new SystemRegisterDeserializer(key);
                    reader.AddEnviromentVarHandle(new ZwEnvironmentVarHandle());
                    doc = new Document(new SystemRegistryValidatorFactory());
                    doc.Load(reader);
                }

                doc.Serialize(new XMLFileSerializer(args[1]));
                Console.WriteLine(System.IO.Path.GetFullPath(args[1]));
                return 0;
            }
            catch (ZwException e)
            {
                // Other exception types are not caught here and leave Main unhandled.
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
