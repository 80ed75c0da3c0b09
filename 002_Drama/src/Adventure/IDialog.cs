/*
 * Declares a dialog holding a settable active node and a report it can clear.
 */
namespace Adventure
{
    public interface IDialog
    {
        IDialogNode Active { get; set; }
        void ClearReport();
    }
}
