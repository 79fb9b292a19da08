/*
 * Draws a clock's name as shadowed text pinned to a joint of this menu's animation, except while
 * the menu is INACTIVE. Each state change restarts the state timer and plays the matching
 * animation. PostLoad sets INIT, which plays OFF with no blend, so the menu starts hidden. TurnOn
 * and TurnOff switch between ACTIVE and INACTIVE.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class ClockNameMenu : MenuBase
{
	enum ANIMS
	{
		OFF,
		ON,
	};
	
	protected enum STATES
	{
		INIT = 0,
		INACTIVE,
		ACTIVE,
	}
	
	protected STATES currentState = STATES.INACTIVE;
	
	static Vector3 textTint = Vector3.One;
	static float textScale = 1f;
	static float blendTime = 400;
	static float playSpeed = 1f;
	static float menuScale = 0.6f;
	static int nameJointId = 0x148;
	
	protected float currentStateTime;
	
	protected STATES CurrentState
	{
		get
		{
			return currentState;
		}
		
		set
		{
			currentStateTime = 0f;
			currentState = value;
			switch (currentState)
			{
				case STATES.ACTIVE :
					PlayAnim((int)ANIMS.ON, blendTime, playSpeed);
					break;
				
				case STATES.INACTIVE :
					PlayAnim((int)ANIMS.OFF, blendTime, playSpeed);
					break;
					
				case STATES.INIT :
					// Zero blend time snaps straight to the off pose instead of fading into it.
					PlayAnim((int)ANIMS.OFF, 0f, playSpeed);
					break;
			}
		}
	}
	
	public ClockNameMenu() : base()
	{
	}
	
	public override void Initialize(Level newLevel, Vector2 startPos, string objName)
	{
		base.Initialize(newLevel, startPos, objName);
	}
	
	public override void PostLoad()
	{
		base.PostLoad();
		
		//Don't show at the start.
		CurrentState = STATES.INIT;
	}
	
	public void Draw(ClockObj clockObj, GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
	{
		Pos = -camInfo.Pos;
		float camMult = (1.0f/camInfo.Zoom) * menuScale;
		ForceAnimRefresh(updateThreadIndex);
		
		base.Draw(graphics, ddraw, camInfo);

		// The effect pass is turned off for font drawing, and PostDrawStringReset restores state
		// afterward.
		Quad.SetEffectPassOff(graphics);
		DrawName(clockObj, graphics, ddraw, camInfo);
		Quad.PostDrawStringReset(graphics);
	}
	
	public void DrawName(ClockObj clockObj, GraphicsDeviceManager graphics, DebugDraw ddraw, CamInfo camInfo)
	{
		// INIT is not excluded here, so the name is drawn after PostLoad until TurnOff sets
		// INACTIVE.
		if ((clockObj != null) && (currentState != STATES.INACTIVE))
		{
			BitmapFont font = LowGame.fonts[(int)MidGame.FontNames.HOMESPUN];
			Vector2 pos = GetJoint(nameJointId).drawInfo.pos;
			// Converts the joint's position to screen space, scaled by the font and height
			// resolution multipliers.
			Vector2 screenPos = TBox.PosToScreen(graphics, pos, camInfo.Pos, LowGame.fontResMult * LowGame.resHeightMult);
			Vector4 tint = new Vector4(textTint, alpha);
			Color fontTint = new Color(tint);
			font.DrawStringShadowed(clockObj.ClockName, screenPos, fontTint, 0f, textScale);
		}
	}
	
	//Trigger a take over.
	public override void TurnOn()
	{
		CurrentState = STATES.ACTIVE;
	}
	
	//Go back to auto update mode
	public override void TurnOff()
	{
		CurrentState = STATES.INACTIVE;
	}
}
