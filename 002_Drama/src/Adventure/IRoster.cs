using System;
using System.Collections.Generic;
using Drama;

namespace Adventure
{
    /// <summary>
    /// Represents a list of Adventure.Node
    /// </summary>
    public interface IRoster
    {
        IEnumerable<INode> Nodes { get; }
        /// <summary>
        /// Wraps the given meta object in a node and returns that node.
        /// </summary>
        INode AddNode(Object meta);
        INode FindNode(string id);
    }
}
