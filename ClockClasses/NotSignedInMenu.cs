/*
 * Shows a warning whose three lines ask the player to sign in, and sets that text in PostLoad
 * after the base menu has loaded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class NotSignedInMenu : WarningBaseMenu
{
    public override void PostLoad()
    {
        base.PostLoad();

        this.warningStr = notSignedInStr;
    }

    private static string[] notSignedInStr = { "Please sign in",
                                                       "with an authorized",
                                                       "account." };
}
