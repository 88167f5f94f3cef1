// Does the host program's part: creates Diagnostics by its type name, calls the method named
// with the bytes of the XML file given as Parameter1, and prints the text that it returns.
using System;
using System.IO;
using System.Text;

namespace Example
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: Example.exe CompressFiles|DecompressFiles parameters.xml");
                return 1;
            }

            Type _type = Type.GetType("SYSPROSA_Diagnostics.Diagnostics, SYSPROSA_Diagnostics", true);
            object _diagnostics = Activator.CreateInstance(_type);
            byte[] _result = (byte[])_type.GetMethod(args[0]).Invoke(_diagnostics, new object[] { File.ReadAllBytes(args[1]), new byte[0] });
            Console.WriteLine(Encoding.Default.GetString(_result));
            return 0;
        }
    }
}
