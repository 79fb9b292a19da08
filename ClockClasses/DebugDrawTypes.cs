/// <summary>
/// Holds SCREENTYPE, an enum whose two values are POS (1) and ZOOM (2).
/// </summary>
public class DebugDrawTypes {
    #region ENUMS

    public enum SCREENTYPE {
        POS = 1,
        ZOOM = 2
    }

    #endregion
}
