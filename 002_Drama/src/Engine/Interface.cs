/*
 * Shows a modal WinForms prompt with a label, a text box and three buttons, then returns the
 * button pressed and hands the edited text back through the ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Engine;

namespace Engine
{
    public static class Interface
    {
        /// <summary>
        /// Returns Yes for Showcase, OK for OK or Cancel for Cancel. The caller's value is used as
        /// the starting text.
        /// </summary>
        public static DialogResult InputBox(string title, string promptText, ref string value)
        {
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();
            Button buttonAccept = new Button();

            form.Text = title;
            label.Text = promptText;
            textBox.Text = value;
            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";
            buttonAccept.Text = "Showcase";

            buttonOk.DialogResult = DialogResult.OK;
            buttonAccept.DialogResult = DialogResult.Yes;
            buttonCancel.DialogResult = DialogResult.Cancel;
            // The buttons sit in a right-aligned row along the bottom of the initial 396-wide
            // layout.
            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(12, 36, 372, 20);
            buttonAccept.SetBounds(147, 72, 75, 23);
            buttonOk.SetBounds(228, 72, 75, 23);
            buttonCancel.SetBounds(309, 72, 75, 23);

            label.AutoSize = true;
            textBox.Anchor |= AnchorStyles.Right;
            buttonAccept.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            
            form.ClientSize = new System.Drawing.Size(396, 107);
            form.Controls.AddRange(new Control[] { label, textBox, buttonAccept, buttonOk, buttonCancel });
            // The width follows the auto-sized label but never drops below 300. For example, a
            // label ending at 200 gives a width of 300; the bottom-right anchors then move the
            // buttons left, and the right anchor shrinks the text box to match.
            form.ClientSize = new System.Drawing.Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            // Enter presses Showcase (Yes), not OK, and Escape presses Cancel.
            form.AcceptButton = buttonAccept;
            form.CancelButton = buttonCancel;
            form.TopMost = true;

            DialogResult dialogResult = form.ShowDialog();
            // The text is copied back whatever the result, so a cancelled prompt still overwrites
            // value with what was typed.
            value = textBox.Text;
            return dialogResult;
        }
    }
}
