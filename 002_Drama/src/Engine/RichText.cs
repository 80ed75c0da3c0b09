/*
 * Defines an empty class whose only content is a nested word type pairing a text with a font.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;

namespace Engine
{
	public class RichText
	{
		public class Word
		{
			public string text;
			public Font font;
		}

		public RichText ()
		{
			
		}
	}
}
