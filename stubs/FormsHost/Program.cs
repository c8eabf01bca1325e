// FormsHost's console: starts the app as the tablet does and reads one command a line (see Host.Execute).
using System;

namespace FormsHost
{
    public static class Program
    {
        public static void Main()
        {
            Host.Output = Console.Out;
            Host.Launch();
            Console.WriteLine("PrileFen on FormsHost; type show, tap NAME, type NAME TEXT, pick NAME ROW, back, scan CODE, scaninfo DEVICE MESSAGE, battery N, wait SECONDS or quit");
            string strLine;
            while ((strLine = Console.ReadLine()) != null && strLine.Trim() != "quit")
            {
                try
                {
                    string strAnswer = Host.Execute(strLine);
                    if (strAnswer != "")
                    {
                        Console.WriteLine(strAnswer.TrimEnd('\n'));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + (ex.InnerException ?? ex).Message);
                }
            }
        }
    }
}
