/*
 * Shows a masked text box prefilled with the current key and closes when Save or Cancel sets
 * DialogResult. The caller then reads Key; Enter and Escape press the same buttons through
 * AcceptButton and CancelButton.
 */
namespace JalvoRo;

/// <summary>Modal window to read or set the DeepSeek API key.</summary>
public sealed class KeyForm : Form
{
    readonly TextBox input = new() { Width = 420, UseSystemPasswordChar = true };

    /// <summary>
    /// Trimmed on every read, so a box holding only spaces yields an empty string.
    /// </summary>
    public string Key => input.Text.Trim();

    public KeyForm(string? current)
    {
        Ui.Prepare(this, "Ключ DeepSeek", 480);
        ShowInTaskbar = false;
        SuspendLayout();

        var layout = Ui.Column(480, padding: new Padding(24, 20, 24, 16));
        layout.Controls.Add(Ui.Text("Ключ DeepSeek", Ui.Title, null, margin: new Padding(0, 0, 0, 4)));
        layout.Controls.Add(Ui.Text("Нужен для исправления оговорок, стилей и перевода. Хранится зашифрованным в вашей учетной записи Windows. Пустое поле удаляет ключ.",
            Ui.Note, Ui.Muted, width: 432, margin: new Padding(0, 0, 0, 10)));
        // A null current key shows an empty box.
        input.Text = current ?? "";
        input.Margin = new Padding(0, 0, 0, 16);
        layout.Controls.Add(input);

        var save = Ui.Button("Сохранить", (_, _) => DialogResult = DialogResult.OK);
        var cancel = Ui.Button("Отмена", (_, _) => DialogResult = DialogResult.Cancel);
        var row = new FlowLayoutPanel
        {
            FlowDirection = FlowDirection.RightToLeft,
            AutoSize = true,
            Margin = new Padding(0),
            Anchor = AnchorStyles.Right
        };
        // With RightToLeft flow, the first control added sits at the right edge, so Save ends up
        // rightmost and Cancel to its left.
        row.Controls.Add(save);
        row.Controls.Add(cancel);
        layout.Controls.Add(row);
        Controls.Add(layout);
        AcceptButton = save;
        CancelButton = cancel;
        ResumeLayout(true);
        // Focus is requested once the form is visible, so typing goes straight into the key box.
        Shown += (_, _) => input.Focus();
    }
}
