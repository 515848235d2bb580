// Base of the tests: resets the static state, then builds and drives the example's scene as the example does.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest
{
    protected BeachScene scene;

    protected SceneTest()
    {
        foreach (Type type in typeof(Game).Assembly.GetTypes())
        {
            if (type.IsSubclassOf(typeof(MonoBehaviour)) && type.Namespace == null)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.FieldType == type)
                    {
                        field.SetValue(null, null);
                    }
                }
            }
        }
        PlayerPrefs.DeleteAll();
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
    }

    /// <summary>
    /// Builds the scene with a fixed seed and runs its first second.
    /// </summary>
    protected BeachScene Start(SystemLanguage language = SystemLanguage.English, int seed = 1)
    {
        scene = BeachScene.Build(language);
        UnityEngine.Random.InitState(seed);
        scene.Wait(1);
        return scene;
    }

    protected string Run(string command)
    {
        return scene.Run(command);
    }

    protected void Wait(float seconds)
    {
        scene.Wait(seconds);
    }

    protected static bool Logged(string text)
    {
        return Debug.messages.Any(m => m.Contains(text));
    }

    /// <summary>
    /// The text of the active Text whose object has that name, or null where none is active.
    /// </summary>
    protected string TextOf(string name)
    {
        Text text = scene.root.GetComponentsInChildren<Text>().FirstOrDefault(t => t.name == name);
        return text == null ? null : text.text;
    }

    protected static void NoScriptErrors()
    {
        Assert.DoesNotContain(Debug.messages, m => m.StartsWith("Error: ") && m.Contains("Exception"));
    }
}
