/*
 * Checks that KeyForm trims the key it is given, even down to empty, and that Ui.Save creates the
 * missing folder and writes a PNG of the bitmap's size.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Xunit;

namespace JalvoRo;

public class UiTests
{
    [Theory]
    [InlineData("  sk-123 \n", "sk-123")]
    [InlineData(" \r\n ", "")]
    public void KeyFormGivesTheKeyTrimmed(string current, string key)
    {
        using var form = new KeyForm(current);

        Assert.Equal(key, form.Key);
        Assert.NotNull(Ui.AppIcon);
    }

    [Fact]
    public void SaveWritesAPngIntoANewFolder()
    {
        var folder = Path.Combine(Paths.AppData, "shots");
        using var bitmap = new Bitmap(4, 3);

        // Save is given the name without an extension and adds .png itself.
        Ui.Save(bitmap, folder, "shot");

        using var saved = Image.FromFile(Path.Combine(folder, "shot.png"));
        Assert.Equal(ImageFormat.Png, saved.RawFormat);
        Assert.Equal(new Size(4, 3), saved.Size);
    }
}
