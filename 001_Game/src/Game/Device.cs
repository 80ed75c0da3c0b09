/*
 * Draws the game's devices and builds its evidence objects. Clock and AstralClock draw clock hands
 * from World.time. AudioAnalyzer is a three-slider tuning puzzle: the shown wave is osc minus flt
 * plus org, and the scrolling voice text only clears once the sliders bring flt back in line with
 * osc, at which point the hidden evidence text is revealed. Dossier breaks its paragraphs into
 * pages of 27 lines and makes actor names clickable. Every Marker sways with a gust that the
 * static UpdateWind advances. Phenomenon turns a pattern string into a typed description.
 * AudioAnalyzer.Init must run before its Draw can reach the voice text, because evidence is only
 * set there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Engine;
using Drama;


namespace Game {
    class Device : Visual {
    }

    class Clock : Device {

        /// <summary>
        /// The angle is in degrees and is turned into radians here. Angle 0 points straight down
        /// (y2 = y + r1), so callers add 180 to put zero at twelve o'clock; the angle then grows
        /// clockwise. For example, 180+90 gives x2 = x + r1, which is three o'clock.
        /// </summary>
        public static void DrawPointer( Graphics g, int x, int y, double r1, double deg, Color col, int w ) {
            deg	*= (float)Math.PI;
            deg	/= 180;

            int	x2, y2;

            // The end point is truncated to whole pixels.
            x2	= x - (int)(r1*Math.Sin(deg));
            y2	= y + (int)(r1*Math.Cos(deg));

            g.DrawLine (new Pen(col, w), x, y, x2, y2);
        }

        public override void Draw(Graphics g) {
            int x = -45;
            int y = -45;
            int w = 90;
            int h = 90;

            // Passes the clock's 90x90 bounds to Core.Surface under GUI.Clock, using the same box
            // as the image drawn next.
            Core.Surface.AddRectangle(g, GUI.Clock, x, y, w, h);
            g.DrawImageMask(Sprites.Clock, x, y, Color.Magenta);
            g.DrawEllipse (Pens.White, x, y+1, w-1, h-1);

            // Insetting by 3 on each side leaves x = -42 and w = 84, so the hands pivot at (0,0).
            x	+= 3;
            y	+= 3;
            w	-= 6;
            h	-= 6;

            int xm = x+w/2;
            int ym = y+h/2;

            // The minute hand turns 6° per minute. The hour hand turns 30° per hour plus 0.5° per
            // minute, so at 3:30 s = 90 + 15 = 105 and m = 180.
            double m = World.time.Minute;
            double s = World.time.Hour % 12; s *= 30; 
            s += m*0.5f;
            m *= 6;

            DrawPointer(g, xm, ym, 32, 180+m, Color.Black, 1);
            DrawPointer(g, xm, ym, 25, 180.0+s, Color.Black, 2);
        }
    }

    class AstralClock: Device {
        /// <summary>
        /// Loaded once and shared by every AstralClock.
        /// </summary>
        static Bitmap img = Sprites.LoadResource("antqclock");

        public override string ToString () {
            return "The Astral Clock.";
        }

        public override void Draw(Graphics g) {
            int x = -88;
            int y = -121;
            int w = 180;
            int h = 228;

            Core.Surface.AddRectangle(g, GUI.Clock, x, y, w, h);
            g.DrawImageMask(img, x, y, Color.Magenta);

            // The hands pivot at the origin, with the same lengths and hand angles as Clock.
            int xm = 0;
            int ym = 0;

            double m = World.time.Minute;
            double s = World.time.Hour % 12; s *= 30; 
            s += m*0.5f;
            m *= 6;

            Clock.DrawPointer(g, xm, ym, 32, 180+m, Color.Black, 1);
            Clock.DrawPointer(g, xm, ym, 25, 180.0+s, Color.Black, 2);
        }
    }

    /// <summary>
    /// Samples a sum of sine waves at integer positions and draws the result as a polyline.
    /// </summary>
    class Oscillator {
        /// <summary>
        /// These are parallel lists of frequency, amplitude and phase per component, and index o
        /// refers to the same component in all three. Sample loops over oscfq.Count, so the other
        /// two lists need at least that many entries.
        /// </summary>
        public List<float>	oscfq = new List<float>{0,0,0},
                            oscam = new List<float>{0,0,0},
                            oscph = new List<float>{0,0,0};
        public float scale = 1f;
        public float[] points;

        /// <summary>
        /// Added to every sample position; raising it by 1 per frame scrolls the wave left by one
        /// point.
        /// </summary>
        public double offset;

        public Oscillator( int pts ) {
            points = new float[pts];
        }

        /// <summary>
        /// Point i = Σ sin((offset+i)·fq·scale + ph)·am. For example, one component with ph = π/2,
        /// am = 2 and offset 0 gives points[0] = 2.
        /// </summary>
        public void Sample() {
            for ( int i=0; i<points.Length; i++ ) {
                double x = offset+i;
                double val = 0;

                for ( int o=0; o<oscfq.Count; o++ ) {
                    val	+= Math.Sin (x*oscfq[o]*scale + oscph[o])*oscam[o];
                }

                points[i]	= (float)val;
            }
        }

        /// <summary>
        /// Each point is a vertical pixel offset from y, truncated to int. The points are joined
        /// step pixels apart, which gives Length-1 segments.
        /// </summary>
        public void Draw(Graphics g, Pen pen, int x, int y, int step) {
            for ( int i=1; i<points.Length; i++ ) {
                g.DrawLine(pen, x, y+(int)points[i-1],x+step,y+(int)points[i]);
                x += step;
            }
        }
    }

    class AudioAnalyzer: Device {
        /// <summary>
        /// org is a small, fast ripple, osc is the main wave, and flt is a copy of osc shifted by
        /// the sliders. When every enabled slider is 0, flt equals osc and only org's ripple is
        /// left on screen.
        /// </summary>
        public Oscillator org = new Oscillator(160),
                          osc = new Oscillator(160),
                          flt = new Oscillator(160);

        /// <summary>
        /// sliders holds each channel's distance from the solution, in the range [-10, 9]. osliders
        /// is set to minus the starting value, so every knob starts drawn at position 0. For
        /// example, a start of 4 puts the solution at knob position 16, reached after 16 clicks to
        /// the right through the wrap 9 → -10.
        /// </summary>
        List<int>	sliders = new List<int>{0,0,0},
                    osliders = new List<int>{0,0,0};

        /// <summary>
        /// Off-screen buffers shared by all analyzers: buf holds the wave and rib holds the text
        /// ribbon.
        /// </summary>
        static Bitmap
            buf = new Bitmap(156, 110),
            rib = new Bitmap(170, 20);

        class Handler: Core.ClickHandler {
            public int osc;
            public int dir;
            public AudioAnalyzer ana;

            public Handler( AudioAnalyzer a, int o, int d ) {
                ana = a;
                osc = o;
                dir = d;
            }

            /// <summary>
            /// Moves this handler's channel one step in dir and returns true.
            /// </summary>
            public override bool Click( int x, int y, int b ) {
                ana.ShiftSlider(osc, dir);
                return true;
            }
        }

        /// <summary>
        /// Static, so it is shared by every analyzer. A disabled channel is neither drawn nor
        /// clickable, and Init sets its slider to 0, so it adds nothing to the mismatch.
        /// </summary>
        public static List<bool> disabled = new List<bool>{false, false, false};
        /// <summary>
        /// voice is the looping spoken text. noice1 carries noise characters and noice2 carries the
        /// letters that get through. The two are drawn on top of each other, each holding a space
        /// where the other has a character. noicez is the pool of noise characters.
        /// </summary>
        string voice, noice1, noice2, noicez;

        /// <summary>
        /// Counts frames from 0 to 8. Each time it passes 7, the ribbon moves on one character, and
        /// in between it shifts the text by one pixel.
        /// </summary>
        int rotto;

        Environment.Forensic evidence;

        public override string ToString () {
            return "The Audio Analyzer. We use it to clean noisy recordings of supernatural phenomena and similar.";
        }

        public override void Draw(Graphics g) {
            int x = 0;
            int y = 0;
            
            g.DrawImageMask(Sprites.Tvset, x, y, Color.Magenta);
            g.DrawImageMask(Sprites.Pad, x+10, y+175, Color.Magenta);
            g.DrawImageMask(Sprites.Osci, x+3, y+195, Color.Magenta);

            for ( int i=0; i<3; i++ ) {
                if ( !disabled[i] ) {
                    // Knob position is (20 + osliders + sliders) mod 20, in the range 0 to 19, and
                    // it moves in step with the slider. t1 keeps that position, while st becomes
                    // its pixel x (2 px per step from the track start xx).
                    int st = 20 + osliders[i] + sliders[i];
                    st %= 20;

                    int t1 = st;
                    st *= 2;

                    int xx = i*65 + 25;

                    st += xx;

                    g.DrawRectangle (Pens.Black, xx-1, 232, 47, 11);
                    g.FillRectangle (new SolidBrush(Color.FromArgb(90, 0, 0, 0)), xx, 233, 46, 10);
                    g.DrawImageMask (Sprites.DevButton0, x+st, y+233, Color.Magenta);

                    // Click areas only exist while the evidence still has hidden text. The left
                    // area runs from the track start to the knob and the right area from the knob
                    // to the track end, and each is left out at its end stop (t1 = 0 or 19).
                    if ( evidence != null && evidence.hidden != null ) {
                        if ( t1 > 0 ) {
                            g.SurfaceRectangle (new Handler(this, i, -1), x+xx, y+233, st-xx, 10);
                        }
                        if ( t1 < 19 ) {
                            g.SurfaceRectangle (new Handler(this, i, +1), x+st+10, y+233, 35-(st-xx), 10);
                        }
                    }
                }
            }

            osc.Sample();
            org.Sample();
            flt.Sample();

            // The total mismatch ranges from 0 (solved) to 30 when every slider sits at -10.
            int all = Math.Abs(sliders[0]) + Math.Abs(sliders[1]) + Math.Abs(sliders[2]);

            // osc is resampled every frame, so subtracting flt and adding org in place does not
            // build up across frames.
            for ( int i=0; i<osc.points.Length; i++ ) {
                osc.points[i] -= flt.points[i];
                osc.points[i] += org.points[i];
            }

            g.FillRectangle (Brushes.Black, x+23, y+205, 180, 20);

            // During a blackout, or with no evidence, the offsets are not advanced, so the wave
            // does not scroll.
            if ( RoomBase.blackout || evidence == null ) {
                return ;
            }

            using ( Graphics gb = Graphics.FromImage(buf) ) {
                gb.Clear (Color.Black);
                osc.Draw (gb, Pens.Green, x-2, y+89-35, 1);
            }

            g.DrawImage (buf, x+34, y+35, 156, 110);

            org.offset	+= 1;
            osc.offset	+= 1;
            flt.offset	+= 1;

            if ( voice == null )
                return ;

            rotto++;

            // voice rotates left one character so it loops. Each noise line drops its first
            // character and appends one, which keeps both at 28 characters. Dots always become
            // noise. Otherwise the letter gets through when Rand.Rnd(0,60) exceeds all*2, so lower
            // mismatch lets more letters through.
            if ( rotto > 7 ) {
                voice = voice.Substring(1)+voice.Substring(0,1);
                noice1 = noice1.Substring(1);
                noice2 = noice2.Substring(1);

                if ( voice[0] != '.' && Rand.Rnd(0,60) > all*2 ) {
                    noice1 += " ";
                    noice2 += voice[0];
                } else {
                    noice1 += Rand.Rnd(noicez);
                    noice2 += " ";
                }

                rotto = 0;
            }

            // Drawing k pixels further left smooths the scroll between character shifts.
            int k = rotto;

            using ( Graphics gg = Graphics.FromImage(rib) ) {
                gg.Clear (Color.Black);

                gg.DrawTextL( FancyText.Font01, x-1-k,y+5, noice1, Color.Green );
                // The letters are drawn green above a mismatch of 3 and yellow at 3 or below.
                gg.DrawTextL( FancyText.Font01, x-1-k,y+5, noice2, all > 3 ? Color.FromArgb(30,255,20) : Color.Yellow );                    
            }

            g.DrawImage (rib, x+28, y+205, 170, 20);

            // Solving the puzzle moves the hidden text into content, marks its fact as known,
            // reports it, returns to the main room and resets the sliders. After that, hidden is
            // null, so neither click areas nor a second reveal happen.
            if ( all <= 3 && evidence.hidden != null ) {
                evidence.content = evidence.hidden;
                evidence.hidden = null;
                if ( evidence.fact != null )
                    evidence.fact.Known = true;
                World.Message ("The tape revealed that \""+evidence.content+".\"");
                World.room	= RoomId.Main;
                sliders[0] = 0;
                sliders[1] = 0;
                sliders[2] = 0;
            }
        }

        /// <summary>
        /// Builds the voice from the uppercased hidden text. A space becomes at least 3 dots. Each
        /// of A, E, I, O, U, S, Z, R, N and M is repeated at least 3 times, with some copies in
        /// lowercase. Other characters are kept once. With no hidden text, a fixed voice is used.
        /// </summary>
        public void Init(Environment.Forensic evd) {
            voice = "";
            evidence = evd;

            if ( evd == null || evd.hidden == null ) {
                voice = "....YOOOUUU.............ARRRRRREEEEEEEE........ALLL....GGGGGooooOOOOiinng...TOOOooo....DIIiiiiEEEEE...................";
            } else {
                string s = evd.hidden.ToUpper ();
                for ( int i=0; i<s.Length; i++ ) {
                    char c = s[i];

                    if ( c == ' ' ) {
                        for ( int j=0; j<Math.Max(3, Rand.Rnd(-6, 10)); j++ )
                            voice += ".";
                    } else if ( "AEIOUSZRNM".Contains(c) ) {
                        for ( int j=0; j<Math.Max(3, Rand.Rnd(-3, 6)); j++ )
                            if ( Rand.Chance(1) )
                                voice += c.ToString().ToLower();
                            else
                                voice += c;
                    } else
                        voice += c;
                }
            }

            noicez = "ZzSs";
            noice1 = noice2 = "";

            // Starts the ribbon as 28 noise characters over 28 blanks.
            for ( int i=0; i<28; i++ ) {
                noice1 += Rand.Rnd(noicez);
                noice2 += " ";
            }

            float maxphase = 20;

            // Each channel gets random wave settings, and flt starts as an exact copy of osc. The
            // slider offset is then applied to flt by ShiftSlider(i, 0), which moves nothing
            // itself.
            for ( int i=0; i<3; i++ ) {
                org.oscfq[i]	= Rand.Rnd(10.01f, 15.1f);
                org.oscam[i]	= Rand.Rnd(1, 2);
                org.oscph[i]	= Rand.Rnd(0.1f, maxphase);

                osc.oscfq[i]	= Rand.Rnd(1.01f, 3.1f);
                osc.oscam[i]	= Rand.Rnd(20, 30);
                osc.oscph[i]	= Rand.Rnd(0.1f, maxphase);

                flt.oscfq[i]	= osc.oscfq[i];
                flt.oscam[i]	= osc.oscam[i];
                flt.oscph[i]	= osc.oscph[i];

                sliders[i]		= Rand.Rnd(0,20) - 10;
                osliders[i]		= -sliders[i];

                if ( disabled[i] )
                    sliders[i] = 0;

                ShiftSlider ( i, 0 );
            }

            flt.scale = 1;
            osc.scale = flt.scale;
        }

        /// <summary>
        /// Wraps the slider within [-10, 9]: 9 + 1 becomes -10, and -10 - 1 becomes 9. Channels 0
        /// and 2 move flt's phase by 0.05 per step, and channel 1 moves its frequency by 0.001 per
        /// step. Because flt otherwise copies osc, the waves only cancel at 0. A chn of 3 or more
        /// is ignored.
        /// </summary>
        public void ShiftSlider ( int chn, int dir ) {
            int		step	= 20;
            int		maxv	= step/2;

            if ( chn >= 3 ) return ;

            sliders[chn] += dir;
            if ( sliders[chn] < -maxv ) sliders [chn] = maxv-1;
            if ( sliders[chn] >= maxv ) sliders [chn] = -maxv;

            if ( chn != 1 ) 
                flt.oscph[chn] = osc.oscph[chn] + 0.05f*sliders[chn];
            else
                flt.oscfq[chn] = osc.oscfq[chn] - 0.001f*sliders[chn];
        }
    }

    /// <summary>
    /// A booklet whose small back leaflet shows the paragraphs as fixed-width text, one 27-line
    /// page at a time.
    /// </summary>
    class Dossier: Booklet {
        /// <summary>
        /// Passed to LineBreak as the line width.
        /// </summary>
        public int linebreak = 49;

        public int pgnum;
        public int linespace = 0;

        public List<string> paragraphs = new List<string>();
        public List<List<string>> pages = new List<List<string>>();

        public Dossier () {
            rot = Rand.Rnd(-7f, 7f);
            back = new Leaflet(LeafletStyle.PureEvidence, LeafletFrame.Small);
            back.w = 70; back.h = 100;
            back.c0 = Rand.Rnd(Leaflet.ColPaper);
            back.clickable = this;

            ClearText ();
        }

        /// <summary>
        /// Swaps in a fresh text block 300 high, set to a 12-point bold monospace font.
        /// </summary>
        protected virtual void ClearText () {
            back.text = null;
            back.AddText (null).h = 300;

            back.text.faketext = true;
            back.text.dfltw = 480;
            back.text.dflt.font = new Font( FontFamily.GenericMonospace, 12, FontStyle.Bold );
        }

        /// <summary>
        /// Rewrites the leaflet with one page. An empty line is 10 high and any other line is 18,
        /// and each line adds linespace to the block height.
        /// </summary>
        void PrintPage( List<string> page ) {
            ClearText ();

            foreach ( string s in page ) {
                FancyText.Line l = back.text.AddLine( s, s.Length == 0 ? 10 : 18 );

                l.split	= false;

                back.text.h += linespace;

                // A line containing "*)" links to an actor. The name is the text from three
                // characters after "*)" up to the next comma, trimmed. For example, "*) Name,
                // role" looks up "Name", and the line becomes clickable only if the roster finds
                // that actor.
                int k = s.IndexOf("*)");
                if ( k >= 0 ) {
                    string c	= s.Substring(k+3);

                    k = c.IndexOf(',');
                    if ( k >= 0 )
                        c	= c.Substring(0, k);
                    c = c.Trim();

                    Environment.Actor a	= World.Roster.FindActor(c);

                    if ( a != null )
                        l.clickable	= a;
                }
            }
        }

        /// <summary>
        /// Steps to the next page, wrapping to 0, and prints only if a page exists.
        /// </summary>
        public void CyclePage() {
            pgnum++;
            if ( pgnum >= pages.Count )
                pgnum = 0;
            if ( pages.Count > pgnum )
                PrintPage( pages[pgnum] );
        }

        public Booklet.Leaf AddLeaf( int x, float rot, Leaflet lf, bool clip = true ) {
            // The base overload's second argument is passed as 0, and clip is set on the leaf it
            // returns.
            Booklet.Leaf lff = base.AddLeaf( x, 0, rot, lf );
            lff.clip = clip;
            return lff;
        }

        public Booklet.Leaf AddLeaf( int x, Marker ev ) {
            // Uses the marker's own tilt and leaflet, with clip left at its default.
            return AddLeaf(x, ev.rot, ev.leaflet);
        }


        public virtual void Print() {
            string p = "";

            // Each paragraph ends with '#', and four spaces go after the last one before the text
            // is broken into lines.
            foreach ( string r in paragraphs ) {
                p += r + "#";
            }

            p += "    ";

            List<string> lines = p.LineBreak(linebreak);
            pages = new List<List<string>>();

            List<string> cp = new List<string>();
            // Groups the lines into pages of 27, and a shorter final page keeps whatever lines
            // remain.
            while ( lines.Count > 0 ) {
                cp.Add( lines[0] );
                lines.RemoveAt(0);
                if ( cp.Count >= 27 ) {
                    pages.Add ( cp );
                    cp = new List<string>();
                }
            }

            if ( cp.Count > 0 )
                pages.Add ( cp );

            // Keeps the current page within the new page count, in case the text got shorter.
            pgnum = Math.Min(pgnum, pages.Count-1);


            PrintPage( pages[pgnum] );
        }
    }

    /// <summary>
    /// A pinned leaflet that tilts by its own rot, shifted by windpow and a shared gust.
    /// </summary>
    public class Marker {
        /// <summary>
        /// The static wind fields are shared by every marker. UpdateWind changes them, and Draw
        /// reads globalwind and wind.
        /// </summary>
        static float	globalwind = 0;
        static float	windpower = 0;
        static float	winddur	= 0;
        static float	windspd = 0;
        static int		nextwindto = 20;

        static float	wind = 0;

        static bool		inwind = false;

        public string name;
        public Leaflet leaflet;
        public float rot, rot2, windpow;
        public int x, y;

        public Color defcolor = Color.White;
        virtual public Color pincolor {
            get {
                return defcolor;
            }
        }

        public override string ToString() {
            string text = name;
            if ( text == null )
                text = "Abandon Hope All Ye Who Enter!";

            return text.Capitalize();
        }

        public Marker () {
            leaflet = new Leaflet(LeafletStyle.PureEvidence, LeafletFrame.A4);
            rot = Rand.Rnd (-7f, 7f);
            rot2 = Rand.Rnd (5f, 12f);
            windpow = Rand.Rnd(3f, 12f);
            leaflet.clickable = this;
        }

        public Marker(Leaflet lf) {
            leaflet = lf;
            rot = Rand.Rnd(-7f, 7f);
            rot2 = Rand.Rnd(5f, 12f);
            windpow = Rand.Rnd(3f, 12f);
        }

        /// <summary>
        /// Meant to be called once per tick. Between gusts it counts nextwindto down. A gust then
        /// picks a power and the next countdown, and globalwind = power·(1 − cos winddur) rises
        /// from 0 to 2·power and back. At 0.02 rad per call, a gust lasts about 2π/0.02 ≈ 314
        /// calls.
        /// </summary>
        public static void UpdateWind () {
            if ( !inwind ) {
                nextwindto--;
                if ( nextwindto <= 0 ) {
                    inwind		= true;
                    windspd		= 0.02f;
                    windpower	= Rand.Rnd(0.05f, 0.7f);
                    nextwindto	= Rand.Rnd(20, 400);
                }
            } else {
                globalwind		= windpower*(float)(1 - Math.Cos(winddur));
                winddur			+= windspd;
                if ( winddur > 2*Math.PI ) {
                    inwind		= false;
                    winddur		= 0;
                    globalwind	= 0;
                    windspd		= 0;
                }
            }

            // wind keeps growing and serves as the phase of the sway in Draw.
            wind			+= 0.2f;
        }

        public void Draw ( Graphics g, int x, int y, int fac = 0, bool nowind = false ) {
            bool has2nd	= leaflet.style == LeafletStyle.HandWriting;

            // Three sines at different rates give a value between -3 and 3 that is scaled by the
            // gust. It is 0 between gusts, which still leaves a steady tilt of -windpow.
            double m =
                Math.Sin(wind*0.05f) + Math.Sin(wind*0.33f) + Math.Sin(wind);
            m			*= globalwind;

            // A focused marker drawn with fac = 0 keeps its pin but its leaflet is not drawn.
            if ( fac != 0 || this != GUI.screen.focEvent ) {
                System.Drawing.Drawing2D.GraphicsState st = g.Save();
                // The wind term is multiplied by windpow/12 for handwriting. With nowind, the tilt
                // is just rot.
                if ( leaflet.style == LeafletStyle.HandWriting )
                    g.RotateAround ( x, y, nowind ? rot : ( rot - windpow) - (float)(windpow*m*windpow/12) );
                else
                    g.RotateAround ( x, y, nowind ? rot : ( rot - windpow) - (float)(windpow*m ) );

                leaflet.DrawPinned( g, x, y, has2nd, fac );

                g.Restore ( st );

                // A handwritten leaflet is drawn a second time, turned a further rot2.
                if ( leaflet.style == LeafletStyle.HandWriting ) {
                    st = g.Save();
                    g.RotateAround ( x, y, nowind ? rot+rot2 : ( rot+rot2 - windpow) - (float)(windpow*m ) );

                    leaflet.DrawPinned( g, x, y, has2nd, fac );

                    g.Restore ( st );
                }
            }

            if ( fac == 0 ) {
                // A white pin colour uses the DrawPin overload without a colour.
                if ( pincolor == Color.White )
                    Drawing.DrawPin ( g, x, y );
                else
                    Drawing.DrawPin ( g, x, y, pincolor );
            }
        }
    }


    /// <summary>
    /// Takes its position from the location and reads its pin colour from at.
    /// </summary>
    public class LocMarker: Marker {
        public Environment.Location at;

        public override Color pincolor {
            get {
                return at.pincolor;
            }
        }

        public LocMarker(Environment.Location loc) {
            at = loc;
            x = loc.x;
            y = loc.y;
        }
        public LocMarker() { }
    }

    public class Phenomenon {
        public string 		pattern;
        public string 		type;
        public string		text;
        public Mystery		about;

        public int			horror;

        public bool			exterior;

        /// <summary>
        /// Every phenomenon built with a non-null pattern is added here.
        /// </summary>
        public static List<Phenomenon> Index = new List<Phenomenon>();

        /// <summary>
        /// Each brace group handed to the callback is split on '/', and part chn is kept. For
        /// example, "{saw/seen}" gives "seen" when chn is 1.
        /// </summary>
        public static string Parse( string str, int chn = 0 ) {
            return Stringer.Parse(str, '{', '}', delegate(string si) {
                return si.Split('/')[chn];
            });
        }
        public Phenomenon() {
        }

        /// <summary>
        /// After the sentence is parsed, '*' becomes the location name. '$' marks a sight and '%' a
        /// sound, with '$' winning if both appear. Both marks are then removed, and type stays null
        /// if neither was present.
        /// </summary>
        public Phenomenon( Mystery ab, string pat ) {
            pattern = pat;
            about	= ab;

            if ( pat == null ) return ;

            Index.Add (this);
            string s = Drama.Sentence.Parse(pat);

            s	= s.Replace("*", about.at.name);

            bool sh	= s.Contains("$");
            bool so	= s.Contains("%");

            if ( sh )
                type = "sight";
            else if ( so )
                type = "sound";

            s		= s.Replace ("$", "");
            s		= s.Replace ("%", "");

            text = s;
        }

        public Phenomenon( Mystery ab, List<string> cnd ) : this(ab, Rand.RndSafe(cnd)) {
        }

        public Phenomenon( Mystery ab, Drama.TypeElement thing, string super = "phenomena") :
                           this(ab, thing.DetailAsStrings(super)) {			
		}

        /// <summary>
        /// The chosen pattern is removed from the caller's list, and another random option is
        /// joined to it with "and", shorter text first. The result is then prefixed with the type
        /// name, and with a random adjective if the type has one.
        /// </summary>
        public Phenomenon( Mystery ab, Drama.TypeElement t, List<string> op ) : this (ab, op) {
            if ( text != null ) {
                op.Remove(pattern);
                string s = op.Rnd();

                if ( s != null ) {
                    s		= Drama.Sentence.Parse(s).Replace ("%", "").Replace ("$", "");
                    if ( s.Length < text.Length )
                        text	= s + " and " + text;
                    else
                        text	= text + " and " + s;

                }

                text = t.type + " " + text;

                s	= t.DetailAsStrings("adjectives").Rnd();
                if ( s != null )
                    text = Drama.Sentence.Parse(s) + " " + text;
            }
        }

        public override string ToString() {
            return text;
        }

        public string report {
            get {
                // report removes every '>' and takes option 1 of each brace group. personal takes
                // only the text before the first '>'.
                return Parse(text.Replace(">", ""), 1);
            }
        }
        public string personal {
            get {
                return Parse(text.Split('>')[0], 1);
            }
        }
    }
}
