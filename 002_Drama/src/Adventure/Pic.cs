/*
 * Holds an optional bitmap, either created blank at a given size or left null.
 */
using System.Drawing;
using Engine;

namespace Adventure
{
public class Pic
 {
   public Bitmap bitmap;
   public Pic(int x, int y)
     { bitmap=new Bitmap(x,y); }
   public Pic()
     {}
 }
}
