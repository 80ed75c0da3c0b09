/*
 * Unit tests that call the Drama and Engine code straight in the test process, without starting
 * the game. Each test builds its input in place and checks one result, and the parser test also
 * sets the static Global.NewType hook that it depends on.
 */
using System.Collections.Generic;
using System.IO;
using Drama;
using Engine;
using Xunit;

public class DramaTests
{
    [Fact]
    public void ParserReadsScriptIntoTypes()
    {
        // Each type the parser declares is made as a plain TypeElement, and the hook ignores its
        // third argument.
        Global.NewType = (t, s, nopub) => TypeElement.NewType<TypeElement>(t, s);
        var parser = new Parser();
        parser.Parse("A test_thing is a word. test_thing is abstract. A test_ghoul is a test_thing.");
        parser.Parse("A test night thing is a word. A test_ghoul is a test night thing.");
        parser.Parse("\"grey\" is test_ghoul's colour.");
        parser.Compile(new Lexicon());

        var ghoul = TypeElement.Types["test_ghoul"];
        Assert.True(ghoul.IsKind("test_thing") && ghoul.IsKind("test night thing"));
        Assert.Equal("grey", ghoul.Detail("colour"));
        // test_thing is declared abstract, so once AbstractFilter has run only test_ghoul is
        // expected among the types collected under it.
        Assert.Equal(new[] { ghoul }, TypeElement.AbstractFilter(TypeElement.CollectTypes("test_thing")));
    }

    class Box
    {
        public string name;
        public Box next;
        public List<int> numbers;
    }

    [Fact]
    public void PersistorRoundTripsAnObjectGraph()
    {
        var gate = new Persistor();
        gate.AddNew<Box>("name,next,numbers");
        gate.AddList<int>();
        var first = new Box { name = "first", numbers = new List<int> { 3, 5 } };
        // first and second point at each other, and the last assertion checks that the loaded
        // graph keeps this cycle as the same two objects rather than copies.
        first.next = new Box { name = "second", next = first };
        var mem = new MemoryStream();
        var root = new Box();
        gate.Lock(root);
        root.next = first;
        gate.Save(gate.Begin(new BinaryWriter(mem)));

        // root.next is cleared before loading, so the values checked afterwards must come from the
        // stream, read back into the same locked root.
        root.next = null;
        mem.Position = 0;
        gate.Load(gate.Begin(new BinaryReader(mem)));

        Assert.Equal("first", root.next.name);
        Assert.Equal(new List<int> { 3, 5 }, root.next.numbers);
        Assert.Same(root.next, root.next.next.next);
    }

    [Fact]
    public void ParagraphForgetsPronounsAtABreak()
    {
        var none = new List<Role>();
        var paragraph = new Paragraph(new Sentence("They {was} here.", none));
        paragraph.AddSentence(new Sentence("It {was} late.", none) { break_before = true });
        var grammar = new Grammar();
        grammar.they.Add(new Element());
        grammar.they.Add(new Element());

        Assert.Equal("They were here. It was late.", paragraph.Render(grammar));
        Assert.Equal("", Sentence.Parse(""));
    }

    [Fact]
    public void UnwrapReadsBreakMarks()
    {
        bool before, after, noSubject;
        // Unwrap checks '!' before the leading '|', so "!|" sets both flags, and the trailing '|'
        // is cut last, leaving "[x] runs.".
        Assert.Equal("[x] runs.", Paragraph.Unwrap("!|[x] runs.|", out before, out after, out noSubject));
        Assert.True(before && after && noSubject);
    }

    [Fact]
    public void LineBreakCutsAWordLongerThanALineWithoutLosingALetter()
    {
        // Ten letters at four per line give pieces of 4, 4 and 2, which join back into the whole
        // word.
        Assert.Equal(new[] { "abcd", "efgh", "ij" }, "abcdefghij".LineBreak(4));
    }
}
