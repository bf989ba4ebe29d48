using System;
using System.IO;
using UnityEngine;

namespace Host
{
    // The start: stands in for the Unity player. Usage: Host [COMMAND_FILE]; commands from the file or standard input.
    // The data folder (PlayerPrefs, saves) is $BVV_DATA, else a folder of the user's.
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = HostSetup.DefaultDataPath();
            Console.WriteLine("host: data folder " + data);
            HostSetup.Install(data);
            Engine.LoadScene(0);
            Engine.Frame(HostSetup.Step);
            if (args.Length > 0)
            {
                using (StreamReader reader = new StreamReader(args[0]))
                    Commands.RunAll(reader, Console.Out);
            }
            else
            {
                Commands.RunAll(Console.In, Console.Out);
            }
            if (Engine.QuitRequested) Console.WriteLine("host: the game quit");
            PlayerPrefs.Save();
            return 0;
        }
    }
}
