/*
 * Declares an actor that lists its actions, reacts to an action, and reports its role in an
 * activity.
 */
using System;
using System.Collections.Generic;
using Drama;

namespace Drama
{
    /// <summary>
    /// A character with actions.
    /// </summary>
    public interface IActor
    {
        IEnumerable<object> Actions(Predicate<object> cnd = null);
        IAction React(IAction action);
        object Role(IActivity act);
    }
}
