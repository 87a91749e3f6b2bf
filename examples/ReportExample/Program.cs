// Example: fills the template order.rtf from order.json with the report engine as the program
// joins it (meo.PrintHelper: the standard and meo functions, PrintDate) and prints the path of
// the .rtf written into the current folder.
using System;
using System.IO;

namespace ReportExample
{
    static class Program
    {
        static void Main()
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            meo.PrintHelper.PathToTemplates = here;
            meo.PrintHelper.PathToGeneratedFiles = Environment.CurrentDirectory;
            string json = File.ReadAllText(Path.Combine(here, "order.json"));
            Console.WriteLine(meo.PrintHelper.GenerateDocument("order.rtf", "order", json));
        }
    }
}
