/*
 * Contracts linking a dialog owner, which keeps its current node in Active, to the nodes PhoneLine
 * advances.
 */
using System;
using System.Collections.Generic;

namespace Environment
{
  public interface IDialog
  {
    IDialogNode Active { get; set; }
  }

  public interface IDialogNode
  {
    IEnumerable<string> Choices { get; }
    int Duration { get; }
    string Topic { get; }
    IDialog Who { get; }

    IDialogNode Execute();
    IDialogNode Select(int ch);
  }
}
