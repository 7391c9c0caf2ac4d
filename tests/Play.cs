using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's state is static, as in a running game: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a fresh install: no PlayerPrefs, normal time and sound, and a log to read.
/// </summary>
public abstract class Play
{
    protected readonly StringWriter log = new StringWriter();

    protected Play()
    {
        PlayerPrefs.DeleteAll();
        Time.timeScale = 1;
        AudioListener.volume = 1;
        Console.SetOut(log);
    }

    protected static void Trigger(GameObject target, string tag) =>
        target.SendMessage("OnTriggerEnter", GameObject.FindGameObjectWithTag(tag).GetComponent<Collider>());
}
