// The start: loads the scene, then plays each typed line: the keys held and a frame count
// ("Right 50", "Space 1", "- 100" for none), or "restart" / "quit" for the end screen's buttons.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        Level.Load();
        Console.WriteLine(Level.Current.Status());
        for (string line; !quit && (line = Console.ReadLine()) != null;)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "restart" || words[0] == "quit")
                Level.Current.Click(words[0] == "restart");
            else if (words.Length > 1 && int.TryParse(words[^1], out int frames) && words[..^1].All(w => w == "-" || Key(w) != KeyCode.None))
                Level.Current.Play(frames, words[..^1].Where(w => w != "-").Select(Key).ToArray());
            else
            {
                Console.WriteLine("type the keys held and a frame count (Right 50, Space 1, - 100), restart or quit");
                continue;
            }
            if (!quit) Console.WriteLine(Level.Current.Status());
        }
    }

    private static KeyCode Key(string word) =>
        Enum.TryParse(word, true, out KeyCode k) || Enum.TryParse(word + "Arrow", true, out k) ? k : KeyCode.None;
}
