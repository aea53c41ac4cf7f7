using System;
using System.IO;
using UnityEngine;
using Xunit;

public class HostTests
{
    // The README's example: the host boots the menu scene, plays a Time Attack game to its results and goes back.
    [Fact]
    public void TheExampleInputPlaysAGameToItsResultsAndBackToTheMenu()
    {
        Engine.Reset();
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        int exit;
        try
        {
            string data = Path.Combine(Path.GetTempPath(), "sdk-host-" + Guid.NewGuid().ToString("N"));
            exit = Program.Main(new[] { "--data", data, Path.Combine(AppContext.BaseDirectory, "example.txt") });
        }
        finally
        {
            Console.SetOut(console);
        }
        string text = output.ToString();
        Assert.Equal(0, exit);
        Assert.Contains("[tap_to_continue] TAP TO CONTINUE", text);
        Assert.Contains("[score_title] Total Score", text);
        Assert.EndsWith("[btn_modeselect_back] BACK", text.TrimEnd());
    }
}
