/*
 * Keeps registries of tasks, quests and parades, each built once from the Mythos role templates
 * for its kind and keyed by template type. A quest's "tasks" detail lists groups separated by '|',
 * and Sequence picks one task from each group. Task.Start stacks barrier and task challenges onto
 * a location's marker and marks each new challenge with the task. StartChallenge picks a random
 * template for a role and starts it as a quest, a task, a barrier or a gang, in that order of
 * preference. Each new barrier or gang protects the challenge it replaced. Parade reads its
 * clients, monsters, breaks and task groups from its template and reports whether the current
 * episode can run it.
 */
using Drama;
using Engine;
using Environment;
using Game;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Library
{
  public partial class Task : Encounter
  {
    /// <summary>
    /// Filled by Init. Dictionary.Add throws on a repeated key, so a second Init call throws.
    /// </summary>
    public static Dictionary<string, Task> Index = new Dictionary<string, Task>();

    /// <summary>
    /// This does not override Encounter.name, so code holding an Encounter reference still gets
    /// tmpl.name ?? tmpl.type.
    /// </summary>
    public string name
    {
      get { return tmpl.type; }
    }

    /// <summary>
    /// Each call builds a fresh list from the template detail, so the position properties below
    /// never share state.
    /// </summary>
    private List<SuperPower> powers (string str)
    {
      List<SuperPower> ls = new List<SuperPower>();
      SuperPower.Powers(tmpl.Detail(str), ls);
      return ls;

    }

    public IList<SuperPower> front => powers("front");
    public IList<SuperPower> outside => powers("outside");
    public IList<SuperPower> enter => powers("enter");
    public IList<SuperPower> inside => powers("inside");
    public IList<SuperPower> exit => powers("exit");
    public IList<SuperPower> back => powers("back");
    public IList<SuperPower> behind => powers("behind");

    public Task()
    {
    }

    private Task(TypeElement t)
    {
      tmpl = t;
    }

    /// <summary>
    /// Layers are added from the innermost, behind, to the outermost, front, so front ends up on
    /// top of the marker. The loop then follows protects down from the new top to the challenge
    /// that was there before and tags each new layer with this task. It returns null when no layer
    /// was added.
    /// </summary>
    public Challenge Start(Location l)
    {
      Challenge from = l.marker.challenge;

      SuperPower.Barrier(l.marker, behind);
      SuperPower.Task(l.marker, back);
      SuperPower.Barrier(l.marker, exit);
      SuperPower.Task(l.marker, inside);
      SuperPower.Barrier(l.marker, enter);
      SuperPower.Task(l.marker, outside);
      SuperPower.Barrier(l.marker, front);

      Challenge c = l.marker.challenge;
      while (c != from)
      {
        c.task = this;
        c = c.protects;
      }
      
      c = l.marker.challenge;
      if (c == from) return null;

      return c;
    }


    public static void Init()
    {
      foreach (TypeElement t in Mythos.Roles("task"))
      {
        Index.Add(t.type, new Task(t));
      }
    }

    /// <summary>
    /// Each '|' group becomes a list of alternative tasks.
    /// </summary>
    public static List<List<Task>> Tasks(string tsks)
    {
      return tsks.MakeFlags('|').Select(Fetch).ToList();
    }
  }

  public class Quest : Encounter
  {
    public static Dictionary<string, Quest> Index = new Dictionary<string, Quest>();
    public IList<List<Task>> tasks => Task.Tasks(tmpl.Detail("tasks"));

    public IList<Location> locations
    {
      get
      {
        string locs = tmpl.Detail("locations");
        if (locs != null)
        {
          // Keeps only the free locations whose type matches the "locations" detail.
          IList<Location> all = Game.World.FreeLocations.Where(m => m.IsTypeAnyKind(locs)).ToList();
          return all;
        }
        return Game.World.FreeLocations;
      }
    }

    public string name
    {
      get { return tmpl.type; }
    }

    public Quest()
    {
    }

    private Quest(TypeElement t)
    {
      tmpl = t;
    }

    public List<Task> Sequence()
    {
      // One task is drawn from each group, and nulls are dropped, so the sequence can be shorter
      // than the number of groups.
      return tasks.Select(Rand.RndSafe).NotNull().ToList();
    }

    public static void Init()
    {
      foreach (TypeElement t in Mythos.Roles("quest"))
      {
        Index.Add(t.type, new Quest(t));
      }
    }

    public static Location Start(string q, Location l = null)
    {
      if (q != null) return Start(Index.Get(q), l);
      return null;
    }

    public static Location Start(Quest q, Location l = null)
    {
      if (q != null)
      {
        // Uses the given location, or else any free location. When neither exists, it returns null
        // and starts nothing.
        Location m = (l ?? World.FreeLocation());
        if (m != null) m.StartQuest(q);
        return m;
      }
      return null;
    }

    public static Location StartChallenge(string q, Location l = null)
    {
      if (string.IsNullOrEmpty(q)) return null;

      l = l ?? World.FreeLocation();
      if (l != null)
      {
        // Tries a quest first, then a task, then a barrier, then a gang. A template of any other
        // kind returns null.
        TypeElement tmpl = Mythos.Roles(q).Rnd();
        if (tmpl == null) return null;

        Quest quest = Index.GetSafe(tmpl.type);
        if (quest != null)
        {
          l.StartQuest(quest);
          return l;
        }
        Task task = Task.Index.GetSafe(tmpl.type);

        if (task != null)
        {
          task.Start(l);
          return l;
        }

        Challenge from = l.marker.challenge;
        if (tmpl.IsAlsoKind("barrier"))
        {
          l.marker.challenge = Barrier.New(l, tmpl);
          if (l.marker.challenge != null)
          {
            // The new challenge wraps the previous one, so clearing it exposes what was there
            // before.
            l.marker.challenge.protects = from;
          }
          // Returns the location even when Barrier.New gave no challenge.
          return l;
        }
        if (tmpl.IsAlsoKind("gang"))
        {
          l.marker.challenge = Challenge.NewGang(l, null, tmpl);
          if (l.marker.challenge != null)
          {
            l.marker.challenge.protects = from;
          }
          return l;
        }
      }
      return null;
    }

    public static List<Quest> Quests(string q)
    {
      if (q != null)
      {
        // Filters every registered quest by testing its template's "kinds" against the query; a
        // null query gives an empty list.
        List<Quest> all = Index.Values.Where(p => Drama.ElementExtensions.Test(p.tmpl, q, "kinds")).ToList();
        return all;
      }
      return new List<Quest>();
    }
  }


  public partial class Parade : Encounter
  {
    public static Dictionary<string, Parade> Index = new Dictionary<string, Parade>();

    public string leaflet => tmpl.Detail("leaflet") ?? "ticket";
    public Color color => World.ColorByName(tmpl.Detail("color"));

    public Color ink => World.ColorByName(tmpl.Detail("ink"));
    public string clientelle => tmpl.Detail("clientelle");
    public string monster_type => tmpl.Detail("monster type");
    public string monster_plot => tmpl.Detail("monster plot");

    public List<SuperPower> breaks = new List<SuperPower>();
    public List<List<Task>> tasks = new List<List<Task>>();

    public string name => tmpl.type;
    /// <summary>
    /// Example: "circus parade" becomes "Circus".
    /// </summary>
    public string caption => name.Replace(" parade", "").CapitalizeAll();

    public IList<Actor> clients => World.Clients(clientelle);
    public IList<Creature> monsters => Creature.Monsters(monster_type, monster_plot);

    /// <summary>
    /// Clients already in the episode are used only when there are more than two. Example: 5
    /// clients with 2 in the episode returns all 5.
    /// </summary>
    public IList<Actor> active_clients => (from c in clients where Episode.Actors.Contains(c) select c).ToList() is
      var l && l.Count > 2 ? l : clients;
    /// <summary>
    /// Only monsters whose actor is not yet in the episode count as available.
    /// </summary>
    public List<Creature> active_monsters => (
      from m in monsters where !Episode.Actors.Contains(m.actor) select m).ToList();

    /// <summary>
    /// A parade that names monsters needs at least one available monster. A parade that names
    /// clients needs at least two clients.
    /// </summary>
    public bool valid
    {
      get
      {
        if ((monster_type != null || monster_plot != null) && !active_monsters.Any())
          return false;
        if (clientelle != null && active_clients.Count < 2) return false;
        return true;
      }
    }

    public IList<TypeElement> gangs => ((from b in breaks where b.gang != null select b.gang).ToList());
    public Parade()
    {
    }

    private Parade(TypeElement t)
    {
      tmpl = t;

      // Each '|' group of the "tasks" detail is handed to AddTasks, and the "breaks" detail fills
      // breaks, whose gangs feed the gangs property.
      tmpl.Detail("tasks").MakeFlags('|').Run(AddTasks);
      SuperPower.Powers(tmpl.Detail("breaks"), breaks);
    }


    public static void Init()
    {
      foreach (TypeElement t in Mythos.Roles("parade"))
      {
        Index.Add(t.type, new Parade(t));
      }
    }
  }
}
