namespace Drama
{
	// The hash of a reality's contents, which the Lexicon keeps for hashing paragraphs of text.
	public class RealityHash {
	}
}
