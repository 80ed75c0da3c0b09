/*
 * Holds shared engine state and helpers. Sat recolours every colour according to the active
 * Scheme, and the drawing helpers send their colours through it. It also provides click-handler
 * types, embedded sound playback, opening the first MIDI output, the shared ClickableSurface used
 * for hit testing, and a table of named colours built by reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Media;
using System.Reflection;
using Midi;

namespace Engine
{
    public static class Core
    {
        public delegate bool FClick(int b);
        public delegate bool FClickHandler(int x, int y, int b);
        public delegate bool room(object obj, int button = 0);

        /// <summary>
        /// Default scheme 3 matches no branch in Sat, so colours pass through unchanged.
        /// </summary>
        public static int Filter = 3;
        public static Func<bool> Darkness = null;

        public static int Scheme
        {
            get
            {
                // A Darkness callback that returns true overrides Filter and forces the grey
                // scheme.
                if (Darkness != null && Darkness.Invoke())
                {
                    return 1;
                }
                return Filter;
            }
        }

        /// <summary>
        /// Pins and bubbles both go through the same Sat filter.
        /// </summary>
        public static Color SatPin(Color c)
        {
            return Sat(c);
        }

        public static Color SatBubble(Color c)
        {
            return Sat(c);
        }

        /// <summary>
        /// Alpha is kept in every scheme; only the RGB channels change.
        /// </summary>
        public static Color Sat(this Color c)
        {
            int scheme = Scheme;
            if (scheme == 1)
            {
                // Grey: each channel becomes the plain average, e.g. (200,100,0) becomes
                // (100,100,100).
                int a = c.R + c.G + c.B;
                a /= 3;
                return Color.FromArgb(c.A, a, a, a);
            }
            else if (scheme == 2)
            {
                int r = c.R;
                int g = c.G;
                int b = c.B;
                // Weights of 128/256 blend each channel halfway toward the average. Example:
                // (200,100,0) has p=100 and becomes (150,100,50).
                int R = 128;
                int G = 128;
                int B = 128;
                int p = (r + g + b) / 3;
                r *= R;
                g *= G;
                b *= B;
                r += p * (256 - R);
                g += p * (256 - G);
                b += p * (256 - B);
                return Color.FromArgb(c.A, r / 256, g / 256, b / 256);
            }
            else if (scheme == 0)
            {
                // Sepia-style weighting; the sums can exceed 255 for bright input, so each channel
                // is clamped.
                double r = c.R * 0.393 + c.G * 0.769 + c.B * 0.189;
                double g = c.R * 0.349 + c.G * 0.686 + c.B * 0.168;
                double b = c.R * 0.272 + c.G * 0.534 + c.B * 0.131;
                return Color.FromArgb(c.A, Math.Min(255, (int)r), Math.Min(255, (int)g), Math.Min(255, (int)b));
            }
            return c;
        }

        public class ClickHandler : IClickHandler
        {
            /// <summary>
            /// The default handler reports the click as not handled.
            /// </summary>
            public virtual bool Click(int x, int y, int b)
            {
                return false;
            }
        }

        public static ClickAction NewClickAction(this object o, ClickAction.HandleClick act)
        {
            return new ClickAction(o, act);
        }

        public static ClickAction NewClickAction(ClickAction.HandleClick act = null)
        {
            return new ClickAction(act);
        }

        public class ClickAction : ClickHandler
        {
            public delegate bool HandleClick(ClickAction from);
            public HandleClick action;
            public int btn;
            public object obj;

            public ClickAction(object o, HandleClick act)
            {
                obj = o;
                action = act;
            }

            public ClickAction(HandleClick act = null)
                : this(null, act)
            {

            }

            public override bool Click(int x, int y, int b)
            {
                // The button is stored before the callback runs, so the action can read btn from
                // the object it receives.
                btn = b;
                // A missing action counts as handled.
                return action == null || action(this);
            }
        }

        public static SoundPlayer PlaySound(string sound)
        {
            SoundPlayer sp = new SoundPlayer();
            // Sounds are embedded resources of the entry assembly named Core.Sounds.<sound>.wav.
            sp.Stream = Assembly.GetEntryAssembly().GetManifestResourceStream("Core.Sounds." + sound + ".wav");
            sp.Play();
            // The player is returned so the caller keeps hold of it and can stop it.
            return sp;
        }

        public static OutputDevice MidiOut;

        public static void InitMidi()
        {
            // With no installed output device, MidiOut stays null, so callers must check it before
            // use.
            if (Midi.OutputDevice.InstalledDevices.Count > 0)
            {
                MidiOut = Midi.OutputDevice.InstalledDevices[0];
                MidiOut.Open();
            }
        }

        /// <summary>
        /// Hit-test surface shared with Drawing, which registers bubble and option areas on it.
        /// </summary>
        public static ClickableSurface Surface;

        public static Dictionary<string, Color> InitColors()
        {
            Dictionary<string, Color> c = new Dictionary<string, Color>();
            // Every public static Color property of Color, meaning its named colours, is collected
            // by name.
            foreach (PropertyInfo pi in typeof(Color).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (pi.PropertyType == typeof(Color))
                {
                    Color col = (Color)pi.GetValue(null, null);
                    string n = pi.Name;
                    if (n == "Black")
                    {
                        // Black is stored as a very dark grey (10,10,10) rather than pure black.
                        col = Color.FromArgb(10, 10, 10);
                    }
                    // Transparent is left out, and ContainsKey keeps the first colour seen under
                    // each name.
                    if (n != "Transparent" && !c.ContainsKey(n))
                    {
                        c.Add(n, col);
                    }
                }
            }
            return c;
        }
    }
}
