/*
 * Declares a reality holding relations between objects that can be added, removed and listed.
 * Queries return a PrologSolution that either checks a given triple or solves for one missing
 * part. IRelation offers the same queries against a supplied reality.
 */
using System;
using System.Collections.Generic;
using Engine;

namespace Drama
{
    /// <summary>
    /// A resource that you can verify a world with.
    /// </summary>
    public interface IReality
    {
        void Relate(object a, object b, object r);
        void Unrelate(object a, object b, object r);
        List<object> AllRelations(Predicate<object> filter = null);
        List<object> AllObjects(Predicate<object> filter = null);

        PrologSolution Related(object a, object b, object r);
        /// <summary>
        /// SolveA, SolveB and SolveR each solve for the named slot from the other two, with an
        /// optional condition on that slot.
        /// </summary>
        PrologSolution SolveA(object b, object r, Predicate<object> conda = null);
        PrologSolution SolveB(object a, object r, Predicate<object> condb = null);
        PrologSolution SolveR(object a, object b, Predicate<object> condr = null);
    }

    /// <summary>
    /// A thing to relate two objects to.
    /// </summary>
    public interface IRelation
    {
        PrologSolution Related(IReality frm, object a, object b);
        PrologSolution SolveA(IReality frm, object b, Predicate<object> conda = null);
        PrologSolution SolveB(IReality frm, object a, Predicate<object> condb = null);
    }
    
}
