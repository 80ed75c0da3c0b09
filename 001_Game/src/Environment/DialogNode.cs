/*
 * One step of a conversation owned by an IDialog: a text, an optional script run by Execute, and
 * numbered choices whose handlers return the next node. Choice handlers and the script share the
 * Script signature, so Select, Execute and Terminate all call a handler with this node and an
 * index. PhoneLine moves through these nodes by replacing the owner's Active node with whatever
 * each handler returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography;
using Engine;
using Game;
using Library;

namespace Environment
{
  public class DialogNode: IDialogNode
  {
    /// <summary>
    /// Receives the node and the chosen index, or -1 when called from Execute, and returns the node
    /// to show next; PhoneLine treats a null return as the end of the call.
    /// </summary>
    public delegate DialogNode Script(DialogNode r, int choice);

    public IDialog reporter;
    public string text;
    public Script script;
    public bool office;
    public bool req_actor;
    public List<Script> choices;
    public List<string> choicetext;
    public int time_spend;

    public string auto;

    public Actor actor
    {
      get { return reporter as Actor; }
    }

    public Avatar avatar
    {
      get { return reporter as Avatar; }
    }

    public Color color = Color.White;
    public Color pen = Color.Black;
    /// <summary>
    /// Index into choices that Terminate runs; the default of -1 means no default choice.
    /// </summary>
    public int defchoice = -1;

    public DialogNode(IDialog who)
    {
      reporter = who;
      time_spend = Rand.Rnd(3, 5);
    }

    public DialogNode Auto(string a)
    {
      auto = a;
      return this;
    }

    /// <summary>
    /// The first choice starts both lists and separates any existing text with "##". Each choice
    /// then appends its 1-based number, so text "Hello" plus choices "Yes" and "No" becomes
    /// "Hello##1) Yes#2) No#".
    /// </summary>
    public void AddChoice(string name, Script choice)
    {
      if (choices == null)
      {
        choices = new List<Script>();
        choicetext = new List<string>();

        if (text.Length > 0)
          text += "##";
      }

      choices.Add(choice);

      choicetext.Add(name);

      text += choices.Count;
      text += ") ";
      text += name;
      text += "#";
    }

    public int Duration
    {
      get { return time_spend; }
    }

    public IEnumerable<string> Choices
    {
      get { return choicetext; }
    }

    public string Topic
    {
      get { return auto; }
    }

    public IDialog Who
    {
      get { return reporter; }
    }

    public IDialogNode Select(int i)
    {
      return choices[i](this, i);
    }

    public IDialogNode Execute()
    {
      if (script != null) return script(this, -1);
      else return null;
    }

    public void Terminate()
    {
      if (defchoice >= 0)
        choices[defchoice](this, 0);
    }
  }
}
