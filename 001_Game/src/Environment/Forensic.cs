/*
 * Represents a forensic clue whose revealed content stays locked until it equals the hidden text.
 * The two-argument constructor registers the clue with the episode, and Analyze loads it into the
 * audio analyzer before switching to the lab device room.
 */
using System;
using Engine;
using Drama;
using Game;
using Library;
using System.Collections.Generic;

namespace Environment 
{
public class Forensic 
{
    public static List<Forensic> Index = new List<Forensic>();
    public string name;
    public string type;
    public string content;
    public string hidden;
    public Sentence fact;
    /// <summary>
    /// Two nulls also compare equal, so the clue counts as unlocked.
    /// </summary>
    public bool unlocked{ get{ return content == hidden;} }
    public Forensic()
    {
    }
    public Forensic(string t,string n)
    {
        this.type = t;
        this.name = n;
        Episode.Forensics.Add(this);
    }
    public void Analyze()
    {
        Rooms.audio_analyzer.Init(this);
        Game.World.room = RoomId.LabDevice;
    }
}
}
