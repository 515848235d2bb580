// The start: builds the scene, then plays it from commands typed one a line until the input ends.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        SystemLanguage language = SystemLanguage.English;
        if (args.Length > 0)
        {
            Enum.TryParse(args[0], true, out language);
        }
        BeachScene scene = BeachScene.Build(language);
        // The same seed at each start, so that a typed session plays the same way again.
        UnityEngine.Random.InitState(1);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0)
            {
                Console.Write(scene.Run(line));
            }
        }
    }
}
