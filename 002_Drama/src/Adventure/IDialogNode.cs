/*
 * Declares a dialog node with choices, a topic, a duration and a link back to an IDialog, leading
 * onward through Next or through Select with an integer choice.
 */
using System.Collections.Generic;
namespace Adventure
{
    public interface IDialogNode
    {
        IEnumerable<string> Choices { get; }
        IDialogNode Next { get; }
        int Duration { get; }
        string Topic { get; }
        IDialog Who { get; }
        void Execute();
        IDialogNode Select(int ch);
    }
}
