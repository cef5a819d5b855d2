// Example of RenraFen.Manitou.FepClasses: connects an FepXmlDriver to the front-end processor given on the command
// line and prints each parsed message with its fields, until standard input ends.
using System;
using System.Linq;
using RenraFen.Manitou.FepClasses;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: FepXmlDriverExample.exe HOST PORT");
            return 1;
        }
        FepXmlDriver driver = new FepXmlDriver(args[0], args[1], true);
        driver.XmlMessageProcessed += (sender, e) =>
        {
            XmlMessage m = e.XmlMessage;
            var fields = typeof(XmlMessage).GetProperties().Where(p => p.Name != "Type")
                .Select(p => new { p.Name, Value = p.GetValue(m) is char[] chars ? new string(chars) : p.GetValue(m) })
                .Where(f => f.Value != null && !f.Value.Equals("") && !f.Value.Equals(0) && !f.Value.Equals('\0') && !f.Value.Equals(default(DateTime)));
            Console.WriteLine(m.Type + string.Concat(fields.Select(f => " " + f.Name + "=" + f.Value)));
        };
        while (Console.ReadLine() != null) { }
        driver.Close();
        return 0;
    }
}
