/*
 * Holds the rooms in static fields and builds them: Init creates the main office, a map room, the
 * labs and an adventure room, in that order. Every InitMain call starts a fresh current Issue and
 * furnishes the office with a clock, city map and desk.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using NAudio;
using NAudio.Dsp;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Point = System.Drawing.Point;
using Engine;
using static Engine.Core;
using Environment;

namespace Game
{
	static class Rooms
	{
		public static MainOffice MainOffice,MainOfficeLeft;
		public static List<Room> rooms=new List<Room>();
		public static AudioAnalyzer audio_analyzer;
		public static void InitLabs()
		{ audio_analyzer=new AudioAnalyzer();
			for(int i=0;i<6;i++) apothecary2.AddFlask(new Flask());
		}
		public static Room InitMain(RoomId id)
		{ Issue.CurrentIssue=new Issue();
			MainOffice n=new MainOffice(id);
			Desk d=new Desk();
			n.Add(new Clock(),250,27,0.9f,true);
			n.Add(new CityMap(),3,50,0.6f,true);
			n.Add(d,-20,160,1f,true);
			// A nonzero id makes a side view whose right neighbour is Main and whose drawing is
			// shifted 310 pixels.
			if(id.GetType()==typeof(RoomId)&&(int)id!=0)
			{ n.right=RoomId.Main;
				n.xoffset=310;
			}
			return n;
		}
		public static void Init()
		{ MainOffice=InitMain(RoomId.Main) as MainOffice;
			new MapRoom(RoomId.Map);
			InitLabs();
			new Tale(RoomId.Adventure);
		}
		public static Apothecary apothecary1=new Apothecary(),apothecary2=new Apothecary();
	}
}
