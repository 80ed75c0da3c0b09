/*
 * Holds one phone call as shared static state: the dialog owner on the line, whether the receiver
 * is on the hook, and a countdown, phone_cnt. Each Progress call decrements the countdown. When it
 * runs out, Progress either advances the active node, if the receiver is off the hook, or runs an
 * unanswered node and its default choice and drops the call. DialOut starts an outgoing call and
 * AvatarCalls rings an incoming one. UsePhone toggles the hook, or toggles the upgrade panel when
 * no call is on or a choice is pending.
 */
using System;
using System.Windows.Forms;
using Engine;
using Cmd = Library.Commands;

using Environment;

namespace Game
{
  static class PhoneLine
  {
    public static IDialog on_phone = null;
    public static bool hook = true;
    public static int phone_cnt;
    /// <summary>
    /// After a call ends, phone_cnt is set to a random delay, so the line counts as busy until that
    /// delay runs down.
    /// </summary>
    public static bool phone_busy { get { return on_phone != null || phone_cnt > 0; } }
    public static bool phone_speaking { get { return on_phone != null && !hook; } }
    /// <summary>
    /// True while off the hook with an active node that offers choices, meaning a pick is pending.
    /// </summary>
    public static bool blocking { get { return !hook && on_phone != null && on_phone.Active != null && on_phone.Active.Choices != null; } }
    public static bool last_on_phone { get { return on_phone != null && on_phone.Active != null; } }

    public static bool DialOut(IDialog r)
    {
      if (on_phone == null && r.Active != null)
      {
        hook = false;
        on_phone = r;
        r.Active.Execute();
        // The countdown starts only after the first node's script has run.
        phone_cnt = r.Active.Duration;
        return true;
      }
      else return false;
    }

    public static void UsePhone()
    {
      if (on_phone != null && !blocking)
      {
        if (hook)
        {
          hook = false;

          // Picking up restarts the countdown from the active node's duration.
          if (on_phone != null)
            phone_cnt = on_phone.Active.Duration;
        }
        else
        {
          hook = true;

          if (on_phone != null)
          {
            var r = on_phone;

            if (r.Active != null)
            {
              // Hanging up mid-call runs the node's script and then its default choice, as an
              // unanswered call does in Progress.
              r.Active.Execute();
              var r0 = r.Active as DialogNode;
              r0.Terminate();
            }

            r.Active = null;
          }

          on_phone = null;
          // A random pause before the next call; phone_busy stays true until it expires.
          phone_cnt = Rand.Rnd(5, 10);
        }
      }
      else
      {
        if (GUI.Upgrade.hide)
        {
          bool ok = GUI.Upgrade.Open();
          if (!World.Skirmishing && !ok && Episode.Level < 1)
          {
            World.Message("No funds raised in any district yet, can't purchase any services...##Try again after the first Special Edition has been issued!");
            return;
          }

          GUI.Upgrade.hide = false;
        }
        else
        {
          GUI.Upgrade.hide = true;
        }
      }
    }

    public static void Progress()
    {
      if (!Player.away && phone_busy)//when busy, call the auto node/node choice
      {
        // Returning before the decrement keeps phone_cnt at zero, so a pending choice waits
        // instead of the counter going negative.
        if (hook == false && !World.fasttime && phone_cnt == 0)//show choice waiting to be picked or put on fasttime
        {
          return;
        }

        phone_cnt--;

        if (on_phone != null && phone_cnt <= 0)
        {
          if (hook == false)
          {
            // Each expiry replaces Active with what its script returns, and a null result ends the
            // call.
            IDialogNode d = on_phone.Active = on_phone.Active.Execute();

            if (d == null)
            {
              on_phone = null;
              phone_cnt = Rand.Rnd(5, 10);

              if (GUI.skip)
              {
                GUI.skip = false;
                World.fasttime = false;
              }
            }
            else
            {
              World.fasttime = false;
              phone_cnt = on_phone.Active.Duration;
            }
          }
          else
          {
            var d = on_phone.Active as DialogNode;
            d.Execute();
            d.Terminate();//execute default choice
            on_phone.Active = null;
            on_phone = null;
            phone_cnt = Rand.Rnd(5, 10);
          }
        }
      }
    }

    public static void AvatarCalls(IDialog r)
    {
      on_phone = r;
      hook = true;
      // A short ring countdown. Because hook stays true, Progress will end the call through the
      // default choice unless UsePhone picks up first.
      phone_cnt = Rand.Rnd(2, 3);
      Player.CheckSnooze(true);
    }
  }
}
