/*
 * Lays out the challenge behind the focused event's marker: a title whose close box clears the
 * focus, the normal history, the evidence and actor details, the wiped history and the magnifier.
 */
using System.Drawing;
using Game;
using Engine;
using Library;

namespace Environment
{
	public class ChallengeScreen : IconScreen
	{
		public Challenge challenge => GUI.screen.focEvent.at.marker.challenge;
		public ChallengeScreen()
		{
			xwidth = 170; height = 2340;
		}

		public override void Draw(Graphics g)
		{
			g.TranslateTransform(0, yo);
			base.Draw(g);

			DrawEncounter(challenge, false, b => {
				GUI.screen.focEvent = null;
				return true;
			});
			DrawHistory(challenge, false);
			content = position;

			DrawEvidence(challenge);
			DrawActor(challenge);
			var fg = position;
			DrawHistory(challenge, true);
			content = position;
			// The print extent stops before the wiped history, while the scroll extent set just
			// above includes it.
			print_content = fg;
			DrawMagnifier(challenge);
		}

	}

}
