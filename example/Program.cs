// The start: a console host that does what Unity and the fight scene would. It loads the battle
// scene's stand-in, sets up a fight, makes the plays given on the command line and runs the battle
// tick by tick until a main tower falls or three minutes of battle time have passed.
//
// Usage: Example [--log] PLAY...
//   PLAY is me:TICK:CARD:X:Z (own play, made with the mouse) or op:TICK:CARD:X:Z (the opponent's,
//   in its own frame). --log writes the battle log to clash.log in the working folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Game;
using UnityEngine;

static class Program
{
    const uint MaxTicks = (uint)(180 / 0.033f);

    static int Main(string[] args)
    {
        List<string[]> plays = new List<string[]>();
        bool log = false;
        foreach (string arg in args)
        {
            if (arg == "--log")
            {
                log = true;
            }
            else
            {
                string[] play = arg.Split(':');
                if (play.Length != 5 || (play[0] != "me" && play[0] != "op"))
                {
                    Console.Error.WriteLine("Usage: Example [--log] me|op:TICK:CARD:X:Z ...");
                    return 2;
                }
                plays.Add(play);
            }
        }

        BattleScene.Load();
        CrashManager crash = CrashManager.Instance;
        crash.bEnableFileLog = log;
        crash.Start(1, 1, 1, 0, true);
        crash.LoadMesh(Path.Combine(AppContext.BaseDirectory, "Data", "ClashMesh.json"));
        crash.OnSceneLoaded();
        crash.StartFight();

        bool running = true;
        while (running && crash.GetTimeTick() < MaxTicks)
        {
            foreach (string[] play in plays)
            {
                uint tick = uint.Parse(play[1], CultureInfo.InvariantCulture);
                if (tick != crash.GetTimeTick())
                {
                    continue;
                }
                uint card = uint.Parse(play[2], CultureInfo.InvariantCulture);
                float x = float.Parse(play[3], CultureInfo.InvariantCulture);
                float z = float.Parse(play[4], CultureInfo.InvariantCulture);
                if (play[0] == "op")
                {
                    crash.OnUseCard(card, 1, x, z, true, tick + 1, tick + 31);
                }
                else
                {
                    Input.mousePosition = new Vector3(x, z, 0);
                    if (!crash.OnClashUse(card, true))
                    {
                        Console.WriteLine("tick " + tick + ": card " + card + " at (" + x + ", " + z + ") refused: off the mesh or too soon after the last play");
                    }
                }
            }
            running = crash.Update();
        }

        int result = crash.mainTower.Hp == 0 ? 1 : 2;
        foreach (ClashFighter tower in crash.lTower)
        {
            Console.WriteLine((tower.Mirrored ? "opponent " : "own      ") + (tower.bMainTower ? "main tower " : "side tower ") + "at (" + tower.transformPos.x + ", " + tower.transformPos.z + "): HP " + tower.Hp + " of " + tower.BaseHp);
            if (tower.Mirrored && tower.bMainTower && tower.Hp == 0)
            {
                result = 0;
            }
        }
        Console.WriteLine("tick " + crash.GetTimeTick() + ": " + (result == 0 ? "you win" : result == 1 ? "the opponent wins" : "time is up, no main tower fell"));
        crash.End(result);
        return 0;
    }
}
