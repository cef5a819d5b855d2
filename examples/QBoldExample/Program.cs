// Example of QBold: downloads a time range of one recorder channel into an AVI through BoldDownload.exe and prints
// the result ("OK" or the error).
// Usage: QBoldExample AVI IP PORT CHANNEL ACCOUNT PASSWORD "yyyy/MM/dd HH:mm:ss" "yyyy/MM/dd HH:mm:ss"
using System;
using System.Globalization;

class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine(new QBold.QBold().Downlad(args[0], args[1], int.Parse(args[2]), int.Parse(args[3]), args[4], args[5],
            DateTime.Parse(args[6], CultureInfo.InvariantCulture), DateTime.Parse(args[7], CultureInfo.InvariantCulture)));
    }
}
