/*
 * Builds scripted screens on Game.Cutscene: each method calls Begin with the continuation to run
 * afterwards, then queues stages with Cutscene.Add, each stage being a frame count plus a drawing
 * delegate that receives the graphics and an offset o.
 */
using System;
using System.Drawing;

using Game;

using Drama;
using Engine;
using Environment;

namespace Library
{
  public static class Cutscenes
  {
    public static void Win(Action cont = null)
    {
      Audio.Play("music", false); // stop now...
      // Win also sets global end state (room blackout, World.GameOver) before queuing its single
      // stage.
      RoomBase.blackout = true;
      World.GameOver = "win";
      Sprites.GameOver();

      Game.Cutscene.Begin(cont, true);
      // In this 4096-frame stage the splash rises one pixel per unit of o above a black strip
      // along the bottom.
      Cutscene.Add(4096, delegate(Graphics g, int o)
      {
        g.FillRectangle(Brushes.Black, 0, 275, 512, 11);
        g.DrawImageMask(Sprites.Splash, 68, 225 - o, Color.Magenta);
      });
    }

    public static void Load(Action cont = null, int c = 0, string exp = null, int pause = 0)
    {
      Game.Cutscene.Begin(cont);
      var bmp = Sprites.Bitmap("load" + c);

      // pause lengthens the base 10 frames, so pause = 20 keeps the picture up for 30.
      Cutscene.Add(10+pause, delegate(Graphics g, int o)
      {
        g.DrawImage(bmp, 0, 0, 514, 276);
        g.FillRectangle(Brushes.Black, 0, 275, 512, 11);
        if (exp != null)
          g.DrawText(Screen.ClockFont1, 0, 276, exp, Color.LightGray, FancyText.FormatL);
      });
    }

    public static void Intro(Action cont = null)
    {
      Game.Cutscene.Begin(cont);

      Cutscene.Add(50, delegate(Graphics g, int o)
      {
        g.DrawImage(Sprites.Intro, 0, -400, 514, 696);
        g.FillRectangle(Drawing.Brush(250 - o * 5, 0, 0, 0), 0, 0, 514, 300);
      });
      Cutscene.Add(200, delegate(Graphics g, int o)
      {
        g.DrawImage(Sprites.Intro, 0, -400 + o, 514, 696);
      });
      Cutscene.Add(50, delegate(Graphics g, int o)
      {
        // Stages chain: this one starts at -200, where the 200-frame scroll ended (-400 + 200),
        // and ends at -150, where the next starts; its brush value o * 2 reaches 100, the next
        // stage's 100 + o start.
        g.DrawImage(Sprites.Intro, 0, -200 + o, 514, 696);
        g.FillRectangle(Drawing.Brush(o * 2, 0, 0, 0), 0, 0, 514, 300);
        g.DrawImageMask(Sprites.Logo, 68, -40, Color.Magenta);
      });
      Cutscene.Add(150, delegate(Graphics g, int o)
      {
        g.DrawImage(Sprites.Intro, 0, -150 + o, 514, 696);
        g.FillRectangle(Drawing.Brush(100 + o, 0, 0, 0), 0, 0, 514, 300);
        g.DrawImageMask(Sprites.Logo, 68, -40, Color.Magenta);
      });
      Cutscene.Add(150, delegate(Graphics g, int o)
      {
        g.FillRectangle(Brushes.Black, 0, 0, 514, 300);
        g.DrawImageMask(Sprites.Logo, 68, -40, Color.Magenta);
      });
    }
  }
}
