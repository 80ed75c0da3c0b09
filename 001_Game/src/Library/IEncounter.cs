/*
 * Read-only text, picture and banner colour describing one encounter.
 */
using System.Drawing;

using Engine;
using Game;

namespace Library
{
	public interface IEncounter {
		string subtitle { get; }
		string title { get; }
		string desc { get; }
		Bitmap image { get; }
		Color banner { get; }
	}
}
