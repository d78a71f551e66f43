using System.Drawing;
using System.Drawing.Imaging;

namespace JalvoRo;

/// <summary>
/// <para>The shared look of the app's small windows: a <see cref="TableLayoutPanel"/>
/// with one column that sizes itself, common fonts, white background.</para>
/// <para>It holds the fonts, the one-column layout, the label and button factories
/// and a few helpers: the icon, the window front-and-centre, changing a label's
/// text only when it really changed and saving a bitmap as a <c>.png</c>.</para>
/// </summary>
public static class Ui
{
    public static readonly Font Body = new("Segoe UI", 9.75f);

    public static readonly Font Title = new("Segoe UI Semibold", 9.75f);

    public static readonly Font Note = new("Segoe UI", 9f);

    public static readonly Font Heading = new("Segoe UI Semibold", 15f);

    public static readonly Font Mono = new("Consolas", 10.5f);

    public static readonly Font Marks = new("Segoe MDL2 Assets", 13f);

    public static readonly Color Muted = Color.FromArgb(96, 96, 96);

    public static readonly Color Faint = Color.FromArgb(140, 140, 140);

    public static readonly Color Error = Color.FromArgb(196, 43, 28);

    // Glyphs of the Segoe MDL2 Assets font, shown with the Marks font.
    public const string Done = "\uE930";

    public const string Busy = "\uE896";

    public const string Todo = "\uEA3A";

    public const string Keyboard = "\uE765";

    public static Icon? AppIcon { get; } = LoadIcon();

    // Read from the embedded resource; null when the resource is missing.
    private static Icon? LoadIcon()
    {
        // The resource name must match exactly, including case.
        using var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("AppIcon.ico");

        return stream is null ? null : new(stream);
    }

    /// <summary>
    /// Common setup of a small window: title, icon, font, white background
    /// and automatic sizing. The content is laid out with <see cref="Column"/>.
    /// </summary>
    public static void Prepare(Form form, string title, int width)
    {
        form.Text = title;
        form.Icon = AppIcon;
        form.Font = Body;
        form.BackColor = Color.White;

        // Layout sizes are meant for 96 DPI and scaled by the screen's DPI ratio; at 144 DPI a
        // width of 400 becomes 600.
        form.AutoScaleDimensions = new(96, 96);
        form.AutoScaleMode = AutoScaleMode.Dpi;
        form.StartPosition = FormStartPosition.CenterScreen;
        form.FormBorderStyle = FormBorderStyle.FixedSingle;
        form.MaximizeBox = false;
        form.MinimizeBox = false;
        form.ShowInTaskbar = true;

        form.AutoSize = true;
        form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

        form.Padding = new(0);
    }

    /// <summary>
    /// A single column that grows and shrinks with what is put into it.
    /// </summary>
    public static TableLayoutPanel Column(int width, Padding padding)
    {
        var table = new TableLayoutPanel
        {
            ColumnCount = 1,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Padding = padding,
            Margin = new(0),
            Location = new(0, 0),
            Width = width
        };

        // The single column takes the full width, so children laid into it all line up on the same
        // edge.
        table.ColumnStyles.Add(new(SizeType.Percent, 100f));

        return table;
    }

    public static Label Text(
        string text, Font font, Color? color = null, int width = 0, Padding? margin = null)
    {
        // A width of 0 leaves the label unbounded, so text only wraps when a width is given.
        // Mnemonics are off so an "&" in the text shows as itself.
        return new Label
        {
            Text = text,
            Font = font,
            ForeColor = color ?? Color.FromArgb(26, 26, 26),
            AutoSize = true,
            MaximumSize = new(width, 0),
            Margin = margin ?? new(0, 0, 0, 4),
            UseMnemonic = false
        };
    }

    public static Button Button(
        string text, EventHandler click)
    {
        Button button = new()
        {
            Text = text,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Padding = new(10, 2, 10, 2),
            Margin = new(8, 0, 0, 0),
            UseVisualStyleBackColor = true,
            Anchor = AnchorStyles.Top | AnchorStyles.Right
        };

        button.Click += click;

        return button;
    }

    /// <summary>
    /// AutoSize stays off so the label keeps its 1-pixel height and the background colour draws the
    /// line.
    /// </summary>
    public static Control Separator(
        int width) => new Label
            {
                AutoSize = false,
                Height = 1,
                Width = width,
                BackColor = Color.FromArgb(225, 225, 225),
                Margin = new(0, 10, 0, 12)
            };

    /// <summary>
    /// Writes the text only when it has really changed, so that the layout
    /// is not recalculated for no reason.
    /// </summary>
    public static void Change(Control control, string text)
    {
        // The comparison is ordinal, so a change only in letter case is still written.
        if (control.Text != text)
        {
            control.Text = text;
        }
    }

    /// <summary>
    /// Brings a window to the front for sure: a TopMost
    /// step and then back again, since <c>Activate()</c> alone does
    /// not always pull the foreground.
    /// </summary>
    public static void Front(Form form)
    {
        if (!form.Visible)
        {
            // A hidden window cannot be activated, so it is shown before restoring and raising it.
            form.Show();
        }

        if (form.WindowState == FormWindowState.Minimized)
        {
            form.WindowState = FormWindowState.Normal;
        }

        // The order matters: TopMost lifts the window above others, Activate gives it focus, and
        // clearing TopMost again keeps it from staying pinned above every other window.
        form.TopMost = true;
        form.Activate();
        form.TopMost = false;
    }

    /// <summary>
    /// A bitmap as a <c>.png</c> into a folder.
    /// </summary>
    public static void Save(Bitmap bitmap, string folder, string name)
    {
        // Does nothing when the folder already exists. The ".png" is appended, so "shot" becomes
        // folder\shot.png.
        Directory.CreateDirectory(folder);

        bitmap.Save(Path.Combine(folder, name + ".png"), ImageFormat.Png);
    }
}

// The key the trigger is tied to.
public enum TriggerKey
{
    RightCtrl,
    RightAlt
}
