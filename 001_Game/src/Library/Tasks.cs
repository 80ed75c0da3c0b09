using Engine;
using System.Collections.Generic;
using System.Linq;

namespace Library
{
  public partial class Task
  {
    /// <summary>
    /// The tasks named in a ',' list; names not in Index are skipped.
    /// </summary>
    public static List<Task> Fetch(string tsks)
    {
      return tsks.MakeFlags(',').Select(t => Index.Get(t)).Where(t => t != null).ToList();
    }
  }

  public partial class Parade
  {
    /// <summary>
    /// Adds one group of alternative tasks, named in a ',' list.
    /// </summary>
    public void AddTasks(string tsks)
    {
      tasks.Add(Task.Fetch(tsks));
    }
  }
}
