/*
 * Builds a booklet of tabbed alphabet pages that list Stock.Locations by initial letter and
 * highlights the tabs of pages showing a bounty. The constructor creates one child page per letter
 * through AddLetters, with tabs on the left edge for the first string and on the right edge for
 * the second. Print(bool,bool) walks those pages, optionally starts fresh text on each, and fills
 * it with Print(FancyText,char). It uses the returned flag to colour each page's tab.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Engine;
using NAudio.CoreAudioApi;
using Library;
using Environment;
using Cmd = Library.Commands;

namespace Game
{
  class AddressBook : Booklet
  {
    public AddressBook()
    {
      back.c0 = Color.SaddleBrown;
      rot = -10;

      AddLetters("ABCDEFGHIJKLM", true);
      AddLetters("NOPQRSTUVWZXY", false);
    }

    /// <summary>
    /// Adds a clickable line for each location whose upper-cased name starts with the letter, plus
    /// a bounty line when boon is positive. It returns true only if at least one bounty line was
    /// added, so a page with names but no bounties returns false.
    /// </summary>
    public bool Print(FancyText txt, char letter)
    {
      bool none = true;
      foreach (var o in Stock.Locations)
      {
        string name = o.name;

        if (name != null && name.ToUpper()[0] == letter)
        {
          txt.AddLine(name.Capitalize(), FancyText.Font1B, txt.dfltw).clickable = o;
          if (o.boon > 0)
          {
            txt.AddLine(" -bounty: $" + o.boon, FancyText.Font0B, txt.dfltw).clickable = o;
            none = false;
          }
        }
      }
      return !none;
    }

    public void Print(bool clear = true, bool hilite = true)
    {
      var me = this;

      foreach (var o in me.leaf)
      {
        if (o.booklet != null)
        {
          if (clear)
          {
            // When clear is set, a new text block of height 16 is added before the page is
            // refilled.
            o.booklet.back.AddText(null).h = 16;
          }

          // Page names are the single letters set in AddLetters, so name[0] is the page's letter.
          bool activity = Print(o.booklet.back.text, o.booklet.name[0]);
          if (activity && hilite != false)
          {
            o.booklet.leaf[0].leaflet.c0 = Color.Yellow;
            o.booklet.leaf[0].leaflet.text.lines[0].fg = Color.Blue;
          }
          else if (clear)
          {
            o.booklet.leaf[0].leaflet.c0 = Color.FromArgb(20, 20, 40);
            o.booklet.leaf[0].leaflet.text.lines[0].fg = Color.White;
          }
        }
      }
    }

    public void AddLetters(string letters, bool left)
    {
      int y = 8;
      int i = 0;
      back.shadow = 50;

      foreach (char letter in letters)
      {
        var page = new Booklet();
        page.back.w -= 4;
        page.back.h -= 4;
        page.back.shadow = 100;
        page.back.shadowx = 1;
        page.back.shadowy = 1;
        page.back.c0 = Color.LightGray;
        page.back.frame = LeafletFrame.Simple;
        page.name = letter.ToString();

        // Clicking a page moves its handle to index 0 of the parent's leaf list.
        page.click = (it, who) =>
        {
          page.book.leaf.Remove(page.handle);
          page.book.leaf.Insert(0, page.handle);
          return true;
        };

        // Tabs are spaced evenly down the page: for example, hb 130 with 13 letters gives dy
        // 130/13-1 = 9, so the tabs sit at y 8, 17, 26 and so on.
        int dy = (page.back.hb / letters.Length) - 1;
        int x = page.back.wb / 2;

        // Left tabs go at -wb/2+4 and right tabs at wb/2-4, mirroring each other across the page.
        if (left)
          x = -x + 4;
        else
          x -= 4;

        var leaf = page.AddLeaf(x, y, 0, new Leaflet());
        leaf.leaflet.w = 7; leaf.leaflet.h = 5; leaf.leaflet.shadow = 0;
        var tx = Color.White;
        leaf.leaflet.c0 = Color.FromArgb(20, 20, 40);
        leaf.leaflet.clickable = page;

        var txt = leaf.leaflet.AddText();
        txt.dflt.align = left ? FancyText.FormatL : FancyText.FormatR;
        txt.AddLine(letter.ToString()).fg = tx;
        y += dy;
        i++;

        // Every page is added at the same spot, so only their tab offsets tell them apart.
        AddLeaf(0, 8, 0, page);
      }
    }
  }
}
