/*
 * ShouldStartAReplayInstead prints a message for each command-line argument ending in .rep and
 * returns true whatever the arguments are, while Start and Update do nothing.
 */
using System;
using UnityEngine;

public class LoadReplayOnCommandLine : MonoBehaviour
{
    private void Start()
    {
    }

    public static bool ShouldStartAReplayInstead()
    {
        string[] commandLineArgs = Environment.GetCommandLineArgs();
        foreach (string text in commandLineArgs)
        {
            if (text.EndsWith(".rep"))
            {
                MonoBehaviour.print("commandLineArugmentReplayUsed!");
            }
        }
        return true;
    }

    private void Update()
    {
    }
}
