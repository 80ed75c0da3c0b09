/*
 * Holds one journal entry: its text lines, closed and written flags, an optional encounter and
 * mystery, and a solution. Story entries are challenges or entries that have a solution.
 */
using System;
using System.Collections.Generic;
using Engine;
using Library;

namespace Environment
{
public class LogEntry
{
    public IEncounter encounter;
    public string name;
    public List<string> text = new List<string>();
    public bool closed;
    public bool written;
    public Game.Mystery about;
    public string solution;

    public string title{ get{ return name + (encounter==null?"":" "+encounter.title);}}
    public bool story{ get{ return encounter is Challenge || solution != null; } }

}

}
