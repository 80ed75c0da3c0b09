using System.Collections.Generic;
using Adventure;

namespace Drama
{
	// A paragraph of a story: sentences rendered one after another in the grammar of their stage.
	public class Paragraph {
		public List<Sentence> sentences = new List<Sentence>();

		public Stage context;

		public Paragraph() {}

		public Paragraph(string text) {
			AddSentence(new Sentence(text));
		}

		public Paragraph(Sentence s) {
			AddSentence(s);
		}

		public Paragraph AddSentence(Sentence s) {
			sentences.Add(s);
			return this;
		}

		/// <summary>
		/// Strips the break marks of a clue: a leading '|' breaks before the sentence, a trailing
		/// '|' breaks after it, and a leading '!' leaves it without the subject it is about.
		/// </summary>
		public static string Unwrap(string clue, out bool break_before, out bool break_after, out bool no_subject) {
			no_subject = Sentence.Mode(ref clue, '!');
			break_before = Sentence.Mode(ref clue, '|');
			break_after = clue.EndsWith("|");
			return break_after ? clue.Substring(0, clue.Length - 1) : clue;
		}

		/// <summary>
		/// Where a break falls between two sentences, the grammar forgets its pronouns, so the next
		/// sentence names its subject again.
		/// </summary>
		public string Render(Grammar gmx) {
			string text = "";
			Sentence prev = null;
			foreach (var s in sentences) {
				if (prev != null) {
					if (gmx != null && prev.BreakBefore(s)) gmx.Reset();
					text += " ";
				}
				text += s.Render(gmx);
				prev = s;
			}
			return text;
		}

		public void PushContext() {
			if (context != null) context.Push();
		}

		public void PopContext() {
			if (context != null) context.Pop();
		}

		public override string ToString() {
			return Render(context);
		}
	}
}
