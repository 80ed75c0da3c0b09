/*
 * Holds one deferred game action as a command string plus two object arguments and a string, and
 * performs it when Execute is called. Execute switches on cmd, and each case casts obj and par to
 * the type that command expects, so whoever creates the entry must pair the command with matching
 * arguments. An unknown command does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adventure;
using Engine;
using Environment;

namespace Game
{
    public class Delayed
    {
        /// <summary>
        /// obj is the subject (actor, avatar, script or mystery, by command), par is the second
        /// argument and str is a text argument.
        /// </summary>
        public Object obj;
        public Object par;
        public string str;
        public string cmd;
        public int to;
        public Delayed()
        {
        }

        /// <summary>
        /// c goes to cmd, o to obj, p to par and s to str.
        /// </summary>
        public Delayed(string c, Object o = null, Object p = null, string s = null)
        {
            cmd = c;
            obj = o;
            par = p;
            str = s;
        }

        public void Execute()
        {
            switch (cmd)
            {
                // Takes the message's name and power from the actor in obj.
                case "storm":
                    Actor a = obj as Actor;
                    Tale.SendBeyond(true, "It appears like " + a.name + " is sending us a message from beyond!", a.power);
                    break;
                // Passes str through together with par cast to Forensic.
                case "recording_made":
                    Environment.Avatar av1 = obj as Environment.Avatar;
                    av1.RecordingMade(str, par as Forensic);
                    break;
                case "study_tome":
                    Environment.Avatar av2 = obj as Environment.Avatar;
                    av2.StudyTome(par as Equipment);
                    break;
                case "study_magic":
                    Environment.Avatar av3 = obj as Environment.Avatar;
                    av3.StudyMagic();
                    break;
                case "wake_up":
                    Environment.Avatar av = obj as Environment.Avatar;
                    av.WakeUp();
                    break;
                                    
                case "end_hospital":
                    Environment.Avatar av5 = obj as Environment.Avatar;
                    av5.EndHospital();
                    break;
                case "end_therapy":
                    Environment.Avatar av4 = obj as Environment.Avatar;
                    av4.EndTherapy();
                    break;
                case "end_turn": {
                        Environment.Avatar av6 = obj as Environment.Avatar;
                        av6.EndTurn();
                    } break;
                case "follow_monster":
                    Tale.FollowMonster(obj as Avatar, par as Library.Challenge);
                    break;
                case "end_laboratory":
                    Tale.EndLaboratory(obj as Avatar, par as List<Flask>);
                    break;
                case "stop_script":
                    Library.Script.StopScript(obj as Library.Script);
                    break;
                case "print_issue":
                    Episode.PrintIssue();
                    break;
                // Clears the parade field on the mystery directly instead of calling a method on
                // it.
                case "end_parade":
                    Mystery my = obj as Mystery;
                    my.parade = null;
                    break;
                // Passes null and ignores obj, par and str.
                case "occult":
                    World.OccultReward(null);
                    break;
                // str becomes a flag: only the exact text "OK" gives true.
                case "triplet":
                    World.VerifyTriplet(str == "OK", obj as Actor, par as Flask);
                    break;
            }


        }
    }
}
