/*
 * A hand clock that shows one city's local time and name, chosen by zoneIndex. It replaces the
 * base time update with a conversion of the current UTC time through the system time-zone
 * database. It draws the city name near its skeleton's start joint, after the hands.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

public class SubInternationalClock : HandClock
{
    /// <summary>
    /// Must lie between 0 and 4, within the city-name and zone-id arrays. InternationalClock sets
    /// it right after spawning.
    /// </summary>
    public int zoneIndex = 0;

    private string[] zoneNames = { "Pacific", "Atlantic", "London", "Paris", "Tokyo" };
    private string[] cityNames = { "Los Angeles", "New York", "London", "Paris", "Tokyo" };
    // The time zone database's names for the cities above.
    private string[] zoneIds = { "America/Los_Angeles", "America/New_York", "Europe/London", "Europe/Paris", "Asia/Tokyo" };

    private static Vector3 textTint = Vector3.One;
    private static float nameOffset = -100.0f;

    public override void Initialize(Level newLevel, Vector2 startPos, string objName)
    {
        base.Initialize(newLevel, startPos, objName);
        drawNodeName = "clocks\\subintclock";
        handlesSeconds = false;
        // Spawned outside the level's list, so PostLoad finds no monitor to ask about low res.
        allowLowResShrink = false;
    }

    private void ZoneConvert()
    {
        // UtcNow is converted by zone id, so daylight saving follows the system's rules for that
        // zone. An id the system does not know makes the call throw.
        currTime = System.TimeZoneInfo.ConvertTimeBySystemTimeZoneId(System.DateTime.UtcNow, zoneIds[zoneIndex]);
    }

    /// <summary>
    /// Replaces the base time update with the city's local time.
    /// </summary>
    public override void UpdateCurrTime()
    {
        ZoneConvert();
    }

    public override void Update(FrameTime frameTime, int newThreadIndex)
    {
        base.Update(frameTime, newThreadIndex);
    }

    private void DrawTimeZone(GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        BitmapFont font = LowGame.fonts[(int)(MidGame.Treb14Index)];
        Vector2 fontPos = this.DrawNode.Skel.JointStart.DrawPos;
        // The name sits nameOffset (-100) away in y from the start joint, and the offset is
        // applied before conversion to screen space.
        fontPos.Y += nameOffset;
        fontPos = TBox.PosToScreen(graphics, fontPos, camInfo.Pos, LowGame.fontResMult * LowGame.resHeightMult);
        Vector4 fontTint3D = new Vector4(textTint, alpha);
        Color fontTint = new Color(fontTint3D);
        Quad.SetEffectPassOff(graphics);
        font.DrawStringShadowed(cityNames[zoneIndex], fontPos, fontTint);
        Quad.PostDrawStringReset(graphics);
    }

    public override void Draw(GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
    {
        base.Draw(graphics, ddraw, camInfo);
        DrawTimeZone(graphics, ddraw, camInfo);
    }
}
