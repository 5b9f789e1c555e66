/*
 * Checks smaller game pieces one at a time: an EventQueue whose events push more events, MoveEvent
 * handling against a fighter's MoveAction, an SFightActionList round trip through BinaryArchive,
 * Ranking's sort order and a UI object list. Move pushes one event and runs the queue at once, and
 * MoveOf reads the move action back, so each assert sees the state left by the latest event.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.UI.UICommon;
using UnityEngine;
using Xunit;

public class OtherTests
{
    /// <summary>Records its run, and pushes a follower the first time.</summary>
    class RecordingEvent : Game.Event
    {
        public List<string> Log;
        public string Name;
        public EventQueue Queue;

        public override void Apply()
        {
            Log.Add(Name);
            // Only the first event gets Queue, and its follower has none, so the chain stops after
            // one step.
            if (Queue != null)
            {
                Queue.Push(new RecordingEvent { Log = Log, Name = Name + "+" });
            }
        }
    }

    class UIObject : IXUIObject
    {
    }

    static MoveAction MoveOf(Fighter fighter)
    {
        // The as cast gives null if the action under Move is not a MoveAction.
        return fighter.a2606[ActionKind.Move] as MoveAction;
    }

    static void Move(EventQueue queue, Fighter fighter, MoveType type, float x)
    {
        // x serves as both the target x and the speed, so either value tells which event the move
        // took.
        queue.Push(new MoveEvent { Fighter = fighter, Type = type, TargetPosition = new Vector3(x, 0, 0), Speed = x });
        queue.Update();
    }

    [Fact]
    public void QueueRunsEveryEventOnceInOrderThenEmpties()
    {
        EventQueue queue = new EventQueue();
        List<string> log = new List<string>();
        queue.Push(new RecordingEvent { Log = log, Name = "a", Queue = queue });
        queue.Push(new RecordingEvent { Log = log, Name = "b" });
        Assert.Equal(2, queue.Count);
        Assert.Equal(new[] { "a", "b" }, queue.Select(e => ((RecordingEvent)e).Name));
        queue.Update();
        // a+ was pushed while a ran, and it still ran in the same Update, after b.
        Assert.Equal(new[] { "a", "b", "a+" }, log);
        Assert.Equal(0, queue.Count);
        queue.Push(new RecordingEvent { Log = log, Name = "c" });
        // Clear drops c, so the log stays at three entries.
        queue.Clear();
        queue.Update();
        Assert.Equal(3, log.Count);
    }

    [Fact]
    public void MoveEventStartsOrRetargetsTheMoveAndFastMoveWins()
    {
        EventQueue queue = new EventQueue();
        Fighter fighter = FighterFactory.Instance.CreateEntity(3000000, FighterKind.eFighter) as Fighter;
        Assert.True(MoveOf(fighter).Finished);
        Move(queue, fighter, MoveType.Normal, 1);
        Assert.False(MoveOf(fighter).Finished);
        Move(queue, fighter, MoveType.Normal, 2);
        Assert.Equal(2f, MoveOf(fighter).Target.x);
        Assert.Equal(2f, MoveOf(fighter).Speed);

        // A normal move after a fast one leaves target 3 and FastMove, while a second fast move
        // retargets to 5.
        Move(queue, fighter, MoveType.FastMove, 3);
        Move(queue, fighter, MoveType.Normal, 4);
        Assert.Equal(3f, MoveOf(fighter).Target.x);
        Assert.Equal(MoveType.FastMove, MoveOf(fighter).Type);
        Move(queue, fighter, MoveType.FastMove, 5);
        Assert.Equal(5f, MoveOf(fighter).Target.x);

        // Once the dash has finished, a plain move starts again.
        MoveOf(fighter).Finished = true;
        Move(queue, fighter, MoveType.Normal, 6);
        Assert.Equal(MoveType.Normal, MoveOf(fighter).Type);
        Assert.False(MoveOf(fighter).Finished);
    }

    [Fact]
    public void ActionListReadsBackWhatWasWritten()
    {
        SFightActionList list = new SFightActionList();
        list.data.Add(new FightAction { FighterID = 7, SkillID = 1001 });
        list.data.Add(new FightAction { FighterID = 9, SkillID = 1002 });
        BinaryArchive writer = new BinaryArchive();
        list.Serialize(writer);
        SFightActionList read = new SFightActionList();
        read.Deserialize(new BinaryArchive(writer.ToArray()));
        // Each action's fighter id and skill id come back in the order they were written.
        Assert.Equal(new[] { 7u, 1001u, 9u, 1002u }, read.data.SelectMany(a => new[] { a.FighterID, a.SkillID }));
    }

    [Fact]
    public void RankingsSortByRank()
    {
        List<Ranking> list = new List<Ranking> { new Ranking(1, 3), new Ranking(2, 1), new Ranking(3, 2) };
        // The list sorts by the second constructor argument: ranks 1, 2 and 3 belong to IDs 2, 3
        // and 1.
        list.Sort();
        Assert.Equal(new[] { 2, 3, 1 }, list.Select(r => r.ID));
    }

    [Fact]
    public void UiListHoldsItsObjects()
    {
        ListIXUIObjectStruct list = new ListIXUIObjectStruct();
        UIObject item = new UIObject();
        list.Data.Add(item);
        // The list keeps the same instance, not a copy.
        Assert.Same(item, list.Data.Single());
    }
}
