/*
 * A warning menu that shows a three-line notice that the console's Auto-Off feature may stop the
 * alarm from sounding. It only picks its draw node and its lines, and leaves the display to
 * WarningBaseMenu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

public class AutoOffMenu : WarningBaseMenu
{
    private static string[] autoOffStr = { "If this Xbox 360's Auto-Off", "feature is enabled,", "the alarm may not sound." };

    public override void Initialize(Level newLevel, Vector2 startPos, string objName)
    {
        base.Initialize(newLevel, startPos, objName);
        drawNodeName = "menus\\autoOff";
    }

    public override void PostLoad()
    {
        base.PostLoad();
        // This is assigned after base.PostLoad, so any value the base sets there is replaced by
        // these lines.
        warningStr = autoOffStr;
    }
}
